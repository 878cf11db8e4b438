using Core;
using HarmonyLib;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter.Effects
{
    // Pack Leader's follower buff: a per-character SE on the followers that raises the
    // damage they deal.
    public class SE_HunterPackLeader : SE_Stats
    {
        public const string EffectName = "TT_Hunter_PackLeader";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_hunter_pack_leader_name";
            m_tooltip = "$tt_hunter_pack_leader_desc";
            // Short - refreshed every ~1s while a follower stands within Pack Leader's radius
            // of the hunter (HunterPackLeaderEffect).
            m_ttl = 1.5f;
            m_icon = Integration.IconRegistry.Get("hunter.pack_leader");
            // All means the damage modifier applies to every attack skill, not just one.
            m_modifyAttackSkill = Skills.SkillType.All;
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_hunter_pack_leader");
            base.Setup(character);
        }

        // The skill level carries the bonus; the damage modifier is 1 + bonus.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            if (skillLevel > 0f)
                m_damageModifier = 1f + skillLevel;
        }

        /// <summary>
        /// An empty string means no number is shown on the icon.
        /// </summary>
        public override string GetIconText() => "";
    }
}
