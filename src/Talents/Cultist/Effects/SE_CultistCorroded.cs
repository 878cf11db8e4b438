using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    /// <summary>
    /// Corroded Rush's stacking armor reduction. Each application adds a stack, up to MaxStacks, and
    /// restarts the duration; the published debuff is the skill level's share per stack of the full
    /// stack count.
    /// </summary>
    public class SE_CultistCorroded : SE_HealthBarStats
    {
        public const string EffectName = "TT_Cultist_Corroded";
        public const float Duration = 12f;
        public const int MaxStacks = 5;

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>The stack count, from SetLevel's itemLevel.</summary>
        public int Stacks { get; private set; }

        /// <summary>
        /// Each application restarts the full 12 s.
        /// </summary>
        protected override bool RestartOnRefresh => true;

        public override void Setup(Character character)
        {
            m_name = "$tt_cultist_corroded_name";
            m_tooltip = "$tt_cultist_corroded_desc";
            m_ttl = Duration;
            m_icon = Integration.IconRegistry.Get("se.cultist_corroded");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_cultist_corroded");
            base.Setup(character);
        }

        public override void Stop()
        {
            // The armor debuff is published as zero before base.Stop, so it is lifted when the
            // effect ends.
            Balance.CreatureArmor.PublishDebuff(m_character, Balance.CreatureArmor.CorrosionDebuffKey, 0f);
            base.Stop();
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The clamp keeps stacks between 1 and 5, so an itemLevel of 0 counts as one stack.
            Stacks = Mathf.Clamp(itemLevel, 1, MaxStacks);
            // For example, a skill level of 0.3 with 3 stacks publishes 0.3 * 3 / 5 = 0.18.
            Balance.CreatureArmor.PublishDebuff(m_character, Balance.CreatureArmor.CorrosionDebuffKey,
                skillLevel * Stacks / (float)MaxStacks);
        }
    }
}
