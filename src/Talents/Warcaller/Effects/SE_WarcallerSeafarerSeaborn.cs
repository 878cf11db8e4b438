/*
 * Seaborn: copies the ttl of the game's Wet effect and keeps only its resistant or immune damage
 * modifiers. It adds a speed bonus from skillLevel and runs its own timer faster near a campfire
 * or while burning. If Wet cannot be found, it lasts 120s with no modifiers.
 */
using System.Collections.Generic;
using System.Linq;
using Integration;
using Talents.Shared;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerSeafarerSeaborn : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_SeafarerSeaborn";

        public static int Hash => EffectName.GetStableHashCode();

        private const float FallbackTtl = 120f;

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_seafarer_seaborn_se_name";
            m_tooltip = "$tt_warcaller_seafarer_seaborn_se_desc";
            m_icon = IconRegistry.Get("warcaller.seafarer");

            var wet = ObjectDB.instance?.GetStatusEffect(SEMan.s_statusEffectWet) as SE_Stats;
            m_ttl = wet != null ? wet.m_ttl : FallbackTtl;
            // Only SlightlyResistant, Resistant, VeryResistant and Immune entries survive the
            // filter, so Wet's weaknesses and neutral mods are dropped. ToList builds a new list
            // for this effect.
            m_mods = wet?.m_mods.Where(IsUpside).ToList() ?? new List<HitData.DamageModPair>();

            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            m_speedModifier = skillLevel;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // Dries off faster near a campfire or while burning.
            SEMan seMan = m_character.GetSEMan();
            // The base adds dt, so the timer runs 11 times as fast at a campfire and 51 times as
            // fast while burning. With both, it runs 61 times as fast.
            if (seMan.HaveStatusEffect(SEMan.s_statusEffectCampFire))
                m_time += dt * 10f;
            if (seMan.HaveStatusEffect(SEMan.s_statusEffectBurning))
                m_time += dt * 50f;
        }

        private static bool IsUpside(HitData.DamageModPair mod)
        {
            return mod.m_modifier == HitData.DamageModifier.SlightlyResistant
                || mod.m_modifier == HitData.DamageModifier.Resistant
                || mod.m_modifier == HitData.DamageModifier.VeryResistant
                || mod.m_modifier == HitData.DamageModifier.Immune;
        }
    }
}
