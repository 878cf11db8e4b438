using System.Collections;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Talents.Shared
{
    // Styles Duel Series' "+N%" max-damage readout (DamageTextHelper.ShowBonusPercent ->
    // DamageText.TextType.Bonus) so it stands apart from ordinary damage numbers.
    // DamageText.AddInworldText is private, so it is patched directly and the newest
    // world-text entry is reached via Traverse.
    //
    // Lives in Shared rather than Valkyrie because it is generic text-styling
    // infrastructure keyed off the enum value, not Valkyrie-specific combat logic.
    [HarmonyPatch]
    public static class DamageTextBonusStylePatch
    {
        /// <summary>
        /// The RGBA fraction makes a warm gold that stands out from ordinary damage colours.
        /// </summary>
        private static readonly Color DuelSeriesBonusColor = new Color(0.96f, 0.82f, 0.42f, 1f);
        private const float DuelSeriesBonusFontScale = 1.15f;

        // Longer display time so this readout stays visible long enough to register.
        private const float DuelSeriesBonusDuration = 0.9f;

        /// <summary>
        /// TargetMethod is resolved by name because the method is private. If the name does not
        /// match, AccessTools returns null.
        /// </summary>
        private static MethodBase TargetMethod() =>
            AccessTools.Method(typeof(DamageText), "AddInworldText");

        private static void Postfix(DamageText __instance, DamageText.TextType type, float distance)
        {
            // Only Bonus text is styled. Every other type keeps its default look.
            if (type != DamageText.TextType.Bonus) return;

            var texts = Traverse.Create(__instance).Field("m_worldTexts").GetValue() as IList;
            if (texts == null || texts.Count == 0) return;

            // Assumes AddInworldText appends, so the last entry is the one just added.
            var entry = texts[texts.Count - 1];
            if (entry == null) return;

            var textField = Traverse.Create(entry).Field<TMP_Text>("m_textField").Value;
            if (textField == null) return;

            // Mirrors AddInworldText's own choice between the two vanilla defaults
            // rather than assuming large was passed.
            int vanillaSize = distance <= __instance.m_smallFontDistance
                ? __instance.m_largeFontSize
                : __instance.m_smallFontSize;

            textField.color = DuelSeriesBonusColor;
            // Sizes are scaled from the default size. A small font at 12 becomes 13.8.
            textField.fontSize = vanillaSize * DuelSeriesBonusFontScale;
            // The duration is set through reflection because the field is private on the entry.
            Traverse.Create(entry).Field("m_duration").SetValue(DuelSeriesBonusDuration);
        }
    }
}
