using HarmonyLib;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Custom status attribute flags of the talent system, placed in the top bits
    /// (1 &lt;&lt; 28 and up) to stay clear of vanilla attribute flags.
    /// </summary>
    internal static class TalentStatusAttributes
    {
        /// <summary>Tag for the chain lightning mark effect.</summary>
        public const StatusEffect.StatusAttribute ChainLightningMark = (StatusEffect.StatusAttribute)(1 << 30);

        /// <summary>
        /// Set on vanilla Burning (SEMan.s_statusEffectBurning) post-load — see the Harmony
        /// patches at the bottom of this file.
        /// </summary>
        public const StatusEffect.StatusAttribute Burning = (StatusEffect.StatusAttribute)(1 << 29);

        /// <summary>Tag for the Lifeline heal-over-time effect.</summary>
        public const StatusEffect.StatusAttribute LifelineHeal = (StatusEffect.StatusAttribute)(1 << 28);

        /// <summary>
        /// True if the character has an active status effect carrying the attribute.
        /// </summary>
        public static bool Has(Character character, StatusEffect.StatusAttribute attribute)
        {
            // Null-safe. A character with no matching status effect gives false.
            return character != null && character.GetSEMan().HaveStatusAttribute(attribute);
        }

        private static void TagVanillaEffects(ObjectDB db)
        {
            // Tags vanilla Burning so talent code can find it by attribute.
            var burning = db.GetStatusEffect(SEMan.s_statusEffectBurning);
            if (burning != null)
                burning.m_attributes |= Burning;
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_Patch
        {
            private static void Postfix(ObjectDB __instance) => TagVanillaEffects(__instance);
        }

        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_Patch
        {
            private static void Postfix(ObjectDB __instance) => TagVanillaEffects(__instance);
        }
    }
}
