/*
 * Two Harmony postfixes on DamageText. One restyles each newly added bonus-type number; the other
 * raises the distance at which damage text is drawn. The bonus patch reaches private fields
 * through Traverse and returns quietly whenever the list, the entry or its text field is missing.
 */
using System.Collections;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using TMPro;
using UnityEngine;

namespace Talents.Shared
{
    // Restyles the newest bonus damage number: warmer colour, larger font and
    // a longer lifetime.
    [HarmonyPatch]
    public static class DamageTextBonusStylePatch
    {
        private const float DuelSeriesBonusFontScale = 1.15f;
        private const float DuelSeriesBonusDuration = 0.9f;

        private static readonly Color DuelSeriesBonusColor = new Color(0.96f, 0.82f, 0.42f, 1f);

        private static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(DamageText), "AddInworldText");

        private static void Postfix(DamageText __instance, DamageText.TextType type, float distance)
        {
            if (type != DamageText.TextType.Bonus)
            {
                return;
            }

            // Relies on AddInworldText appending, so the last element of m_worldTexts is the one
            // just added.
            IList worldTexts = Traverse.Create(__instance).Field("m_worldTexts").GetValue() as IList;
            if (worldTexts == null || worldTexts.Count == 0)
            {
                return;
            }

            object latest = worldTexts[worldTexts.Count - 1];
            if (latest == null)
            {
                return;
            }

            TMP_Text textField = Traverse.Create(latest).Field("m_textField").GetValue<TMP_Text>();
            if (textField == null)
            {
                return;
            }

            // Keeps the game's size choice: at or within m_smallFontDistance the large size is
            // used, else the small one. A large size of 20 becomes 23 after scaling.
            int baseSize = distance <= __instance.m_smallFontDistance
                ? __instance.m_largeFontSize
                : __instance.m_smallFontSize;
            textField.color = DuelSeriesBonusColor;
            textField.fontSize = baseSize * DuelSeriesBonusFontScale;
            Traverse.Create(latest).Field("m_duration").SetValue(DuelSeriesBonusDuration);
        }
    }

    [HarmonyPatch(typeof(DamageText), "Awake")]
    public static class DamageTextVisibilityPatch
    {
        /// <summary>
        /// Set on every DamageText in Awake, replacing its previous value.
        /// </summary>
        public const float MaxTextDistance = 100f;

        private static void Postfix(DamageText __instance)
        {
            __instance.m_maxTextDistance = MaxTextDistance;
        }
    }
}
