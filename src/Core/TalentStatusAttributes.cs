/*
 * Defines talent status attributes as single high bits of the game's StatusEffect.StatusAttribute
 * enum, and tags the game's burning and poison effects with two of them. Harmony postfixes on
 * ObjectDB Awake and CopyOtherDB apply these tags each time the database is set up or copied. Has
 * lets talent code test whether a character currently carries an effect with a given attribute.
 */
using HarmonyLib;

namespace Core
{
    /// <summary>
    /// Custom StatusEffect.StatusAttribute bits used by talents.
    /// </summary>
    internal static class TalentStatusAttributes
    {
        /// <summary>
        /// Each constant is a distinct single bit, so several can be ORed into one m_attributes
        /// value and tested independently.
        /// </summary>
        public const StatusEffect.StatusAttribute ChainLightningMark = (StatusEffect.StatusAttribute)(1 << 30);
        public const StatusEffect.StatusAttribute Burning = (StatusEffect.StatusAttribute)(1 << 29);
        public const StatusEffect.StatusAttribute LifelineHeal = (StatusEffect.StatusAttribute)(1 << 28);
        public const StatusEffect.StatusAttribute Poisoned = (StatusEffect.StatusAttribute)(1 << 27);
        public const StatusEffect.StatusAttribute Frozen = (StatusEffect.StatusAttribute)(1 << 26);
        public const StatusEffect.StatusAttribute Cleansing = (StatusEffect.StatusAttribute)(1 << 25);

        public static bool Has(Character character, StatusEffect.StatusAttribute attribute)
            => character != null && character.GetSEMan().HaveStatusAttribute(attribute);

        // ---- vanilla status effects tagged with talent attributes ----

        private static void TagVanillaEffects(ObjectDB db)
        {
            Tag(db, SEMan.s_statusEffectBurning, Burning);
            Tag(db, SEMan.s_statusEffectPoison, Poisoned);
        }

        private static void Tag(ObjectDB db, int effect, StatusEffect.StatusAttribute attribute)
        {
            var se = db.GetStatusEffect(effect);
            // An effect that is not in the database is skipped; the OR keeps any attributes the
            // effect already has.
            if (se != null)
                se.m_attributes |= attribute;
        }

        [HarmonyPatch(typeof(ObjectDB), "Awake")]
        private static class ObjectDB_Awake_Patch
        {
            private static void Postfix(ObjectDB __instance) => TagVanillaEffects(__instance);
        }

        /// <summary>Tag again after the database is copied from another one.</summary>
        [HarmonyPatch(typeof(ObjectDB), "CopyOtherDB")]
        private static class ObjectDB_CopyOtherDB_Patch
        {
            private static void Postfix(ObjectDB __instance) => TagVanillaEffects(__instance);
        }
    }
}
