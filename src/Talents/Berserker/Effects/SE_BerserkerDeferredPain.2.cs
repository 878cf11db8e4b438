using Integration;
using UnityEngine;

namespace Talents.Berserker.Effects;

/// <summary>
/// Holds deferred hit damage in a pool and drains it back as damage over time.
/// </summary>
public class SE_BerserkerDeferredPain : SE_Stats {
    public const string EffectName = "TT_Berserker_DeferredPain";

    public const float DrainDuration = 5f;
    private const float TickInterval = 1f;
    private const float PoolCapPct = 0.5f;

    public float DeferredPool;
    private float _timer;
    private float _drainPerTick;

    public override void Setup(Character character) {
        m_name = "$tt_berserker_deferred_pain_name";
        m_tooltip = "$tt_berserker_deferred_pain_desc";
        // Each AddDamage refreshes the TTL; 6 seconds outlasts the 5-tick drain.
        m_ttl = 6f; // longer than the pool so the timer stays alive through the drain.
        DeferredPool = 0f;
        _timer = 0f;

        base.Setup(character);
    }

    public void AddDamage(float amount) {
        // The pool is capped at half of max health. Without a character there is no cap.
        float poolCap = m_character != null ? m_character.GetMaxHealth() * PoolCapPct : float.MaxValue;
        DeferredPool = Mathf.Min(DeferredPool + amount, poolCap);
        _drainPerTick = DeferredPool / DrainDuration;
        ResetTime(); // refill the 6s duration.
        _timer = 0f; // first tick releases on the very next UpdateStatusEffect.
    }

    /// <summary>
    /// The Character.ApplyDamage prefix deferral reads this flag to skip re-deferring the tick's own
    /// drain damage. See BerserkerDeferredPainPatch.
    /// </summary>
    public static bool IsDraining { get; private set; }

    public override void UpdateStatusEffect(float dt) {
        base.UpdateStatusEffect(dt);

        if (DeferredPool <= 0f) return;

        _timer -= dt;
        if (_timer > 0f) return;

        _timer = TickInterval;

        // Each tick pays one fifth of the pool as it stood at the last AddDamage, so it empties in five ticks.
        // Example: a pool of 50 drains 10 per tick.
        float drain = Mathf.Min(_drainPerTick, DeferredPool);

        DeferredPool -= drain;
        if (DeferredPool < 0.01f) DeferredPool = 0f; // snap thin-trickle float residue.

        // Pay the drain as plain damage that cannot be blocked or dodged.
        HitData hit = new();
        hit.m_damage.m_damage = drain;
        hit.m_point = m_character.GetCenterPoint();
        hit.m_hitType = HitData.HitType.Undefined;
        hit.m_blockable = false;
        hit.m_dodgeable = false;

        // The flag is raised only around this call, so deferral in the ApplyDamage prefix skips
        // drain damage instead of deferring it again.
        IsDraining = true;
        m_character.ApplyDamage(hit, showDamageText: true, triggerEffects: false, HitData.DamageModifier.Normal);
        IsDraining = false;
    }

    public override void Stop() {
        DeferredPool = 0f;
        base.Stop();
    }
}
