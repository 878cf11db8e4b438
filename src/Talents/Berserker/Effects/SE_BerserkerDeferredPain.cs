using Core;
using UnityEngine;

namespace Talents.Berserker.Effects;

// Holds damage deferred by Deferred Pain and drains it back as unblockable damage
// over DrainDuration seconds, one tick per TickInterval. Each new deposit resets the
// effect's lifetime, which is kept longer than the drain duration.
public class SE_BerserkerDeferredPain : SE_Stats
{
    public const string EffectName = "TT_Berserker_DeferredPain";
    public const float DrainDuration = 5f;

    public float DeferredPool { get; private set; }
    private float _rate;
    private const float TickInterval = 1f;
    private float _sinceTick;
    /// <summary>
    /// For example, 200 max health caps the pool at 100.
    /// </summary>
    public const float PoolCap = 0.5f; // 50% of max health
    private const float PoolDust = 0.01f; // absorb float residue on the final tick
    public static bool IsDraining { get; private set; }

    public override void Setup(Character character)
    {
        m_name = "$tt_berserker_deferred_pain_name";
        m_tooltip = "$tt_berserker_deferred_pain_desc";
        // The 6-second lifetime outlasts the 5-second drain, and each deposit resets it.
        m_ttl = 6f;
        ClearPool();
        base.Setup(character);
    }

    public float AddDamage(float amount)
    {
        // Pool is capped at 50% of max health.
        var maxHealth = m_character != null ? m_character.GetMaxHealth() * PoolCap : float.MaxValue;
        var toAdd = Mathf.Min(amount, Mathf.Max(maxHealth - DeferredPool, 0f));
        // Returns only the amount accepted. It returns 0 when the pool is full, and the caller
        // then leaves the hit unchanged.
        if (toAdd <= 0f)
            return 0f;

        DeferredPool += toAdd;
        // The rate comes from the whole pool, so a deposit restarts a 5-second drain of the total.
        // 30 left plus 20 new drains at 10 per second.
        _rate = DeferredPool / DrainDuration;
        ResetTime();
        return toAdd;
    }

    public void DiscardPool()
    {
        ClearPool();
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);

        if (DeferredPool <= 0f)
            return;

        _sinceTick += dt;
        if (_sinceTick < TickInterval) return;

        // Drains for the real elapsed time but never more than the pool holds. A 1.2-second gap at
        // 10 per second takes 12.
        var drainAmount = Mathf.Min(_rate * _sinceTick, DeferredPool);
        // Snap a negligible residue into the final drain.
        if (DeferredPool - drainAmount < PoolDust)
            drainAmount = DeferredPool;
        _sinceTick = 0f;

        DeferredPool -= drainAmount;
        if (DeferredPool <= 0f)
            ClearPool();

        ApplyDrain(drainAmount);
    }

    // When the effect ends, the remaining pool is drained at once, so deferred damage
    // is never lost.
    public override void Stop()
    {
        var remaining = DeferredPool;
        // The pool is emptied before the drain lands, and the finally block runs base.Stop even if
        // the drain throws.
        ClearPool();

        try
        {
            if (remaining > 0f && m_character != null)
                ApplyDrain(remaining);
        }
        finally
        {
            base.Stop();
        }
    }

    private void ClearPool()
    {
        DeferredPool = 0f;
        _rate = 0f;
        _sinceTick = 0f;
    }

    // The drain is internal damage settling a debt, not a fresh incoming hit:
    // unblockable, undodgeable, and it bypasses the Deferred Pain gate.
    private void ApplyDrain(float damage)
    {
        var drainHit = new HitData();
        drainHit.m_damage.m_damage = damage;
        drainHit.m_point = m_character.GetCenterPoint();
        drainHit.m_hitType = HitData.HitType.Undefined;
        drainHit.m_blockable = false;
        drainHit.m_dodgeable = false;

        // This flag is static. While it is set, the Deferred Pain prefix skips every hit, not only
        // this one.
        IsDraining = true;
        try { m_character.ApplyDamage(drainHit, true, false, HitData.DamageModifier.Normal); }
        finally { IsDraining = false; }
    }
}
