/*
 * A short timed status effect that raises a player's movement speed by the talent cache's
 * post-attack speed value. It shows its state on the health bar: active when set up, inactive when
 * stopped. Refreshing its timer also replays its start visuals.
 */
using Core;
using Integration;
using UnityEngine;

namespace Talents.Hunter
{
    public class SE_HunterHitAndRun : SE_Stats
    {
        public const string EffectName = "TT_Hunter_HitAndRun";
        public const float Duration = 2.5f;

        /// <summary>
        /// The hash is recomputed from EffectName on each access, so it always matches the name
        /// that HunterSetup registers the effect under.
        /// </summary>
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_hunter_hit_and_run_name";
            m_tooltip = "$tt_hunter_hit_and_run_desc";
            // The effect lasts 2.5 seconds unless ResetTime extends it.
            m_ttl = Duration;
            m_icon = IconRegistry.Get("hunter.hit_and_run");
            m_startEffects = StatusEffectVfx.StartEffects("vfx_hunter_hit_and_run");
            m_startMessage = "";
            m_stopMessage = "";
            m_startMessageType = MessageHud.MessageType.TopLeft;
            m_stopMessageType = MessageHud.MessageType.TopLeft;

            // Only players get the speed bonus. Any other character, or a player with no talent
            // runtime, keeps the inherited speed modifier.
            if (character is Player player)
            {
                TalentRuntime runtime = TalentRuntimeService.Get(player);
                if (runtime != null)
                    m_speedModifier = runtime.Cache.GetFloat("hunter_after_attack_move_speed_pct", 0f);
            }

            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, active: true);
        }

        public override void ResetTime()
        {
            base.ResetTime();
            // Reapplying the effect while it is already active resets its timer and plays the
            // start effects again, so each refresh is visible.
            TriggerStartEffects();
        }

        public override void Stop()
        {
            // The health-bar entry is cleared before the base stop logic runs.
            HealthBarStatusEffects.SyncActive(m_character, Hash, active: false);
            base.Stop();
        }
    }
}
