/*
 * Defines the Hit and Run status effect, which lasts 2.5 seconds and restarts its timer on
 * refresh; at setup its movement-speed modifier is read from the player's talent cache.
 */
using UnityEngine;
using Core;
using Integration;
using Talents.Shared;

namespace Talents.Hunter;

public class SE_HunterHitAndRun : SE_HealthBarStats
{
    public const string EffectName = "TT_Hunter_HitAndRun";
    public const float Duration = 2.5f;

    /// <summary>
    /// Recomputed from the effect name on each access rather than stored.
    /// </summary>
    public static int Hash => EffectName.GetStableHashCode();

    /// Refreshing restarts the timer.
    protected override bool RestartOnRefresh => true;

    public override void Setup(Character character)
    {
        m_name = "$tt_hunter_hit_and_run_name";
        m_tooltip = "$tt_hunter_hit_and_run_desc";
        m_ttl = Duration;
        m_icon = IconRegistry.Get("hunter.hit_and_run");
        m_startEffects = StatusEffectVfx.StartEffects("vfx_hunter_hit_and_run");
        m_startMessage = "";
        m_stopMessage = "";
        m_startMessageType = MessageHud.MessageType.TopLeft;
        m_stopMessageType = MessageHud.MessageType.TopLeft;
        if (character is Player player)
        {
            var runtime = TalentRuntimeService.Get(player);
            // For a non-player or a player with no runtime, m_speedModifier keeps whatever value
            // it already had; a missing cache key gives 0.
            if (runtime != null) m_speedModifier = runtime.Cache.GetFloat("hunter_after_attack_move_speed_pct", 0f);
        }
        base.Setup(character);
    }
}
