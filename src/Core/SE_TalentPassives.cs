/*
 * Status effect that turns talent cache values into SE_Stats modifiers and forwards game hooks to
 * static callback lists. SyncFromCache writes fixed fields from cache keys and then runs the sync
 * callbacks, so those callbacks can adjust or override what was just written. The callback lists
 * are static, so every instance shares them and one registration affects every character carrying
 * this effect. Each Register method ignores a delegate already present, judged by delegate
 * equality (same method and target).
 */
using System.Collections.Generic;

namespace Core;

/// <summary>
/// Passive-effect status effect. Each SyncFromCache call reads the passive
/// values from the TalentCache and writes them into the parent SE_Stats
/// fields, then runs every registered sync callback.
///
/// Additional hooks can be registered for status updates, attack
/// modification, attack stamina usage and eitr regeneration. Base behaviour
/// without any registered callback is a no-op.
/// </summary>
public class SE_TalentPassives : SE_Stats
{
    public const string EffectName = "TT_TalentPassives";

    // ---- Runtime hooks ----

    public delegate void SyncCallback(TalentCache cache);
    public delegate void UpdateEffect(Character character, float dt);
    public delegate void AttackModifier(Character character, Skills.SkillType skill, ref HitData hitData);
    public delegate void StaminaModifier(Character character, float baseStaminaUse, ref float staminaUse);
    public delegate void EitrRegenModifier(Character character, ref float eitrRegen);

    /// <summary>
    /// Static lists filled at setup and read by every instance; this class has no removal method,
    /// so a registered callback is never taken out again.
    /// </summary>
    private static readonly List<SyncCallback> _syncCallbacks = [];
    private static readonly List<UpdateEffect> _updateCallbacks = [];
    private static readonly List<AttackModifier> _attackCallbacks = [];
    private static readonly List<StaminaModifier> _staminaCallbacks = [];
    private static readonly List<EitrRegenModifier> _eitrRegenCallbacks = [];

    public static void RegisterSync(SyncCallback cb)
    {
        if (!_syncCallbacks.Contains(cb)) _syncCallbacks.Add(cb);
    }

    public static void RegisterUpdate(UpdateEffect cb)
    {
        if (!_updateCallbacks.Contains(cb)) _updateCallbacks.Add(cb);
    }

    public static void RegisterAttack(AttackModifier cb)
    {
        if (!_attackCallbacks.Contains(cb)) _attackCallbacks.Add(cb);
    }
    public static void RegisterStamina(StaminaModifier cb)
    {
        if (!_staminaCallbacks.Contains(cb)) _staminaCallbacks.Add(cb);
    }

    public static void RegisterEitrRegen(EitrRegenModifier cb)
    {
        if (!_eitrRegenCallbacks.Contains(cb)) _eitrRegenCallbacks.Add(cb);
    }

    /// <summary>
    /// A null cache leaves all fields untouched and runs no callbacks. Regen values are stored as
    /// bonuses, so 1 is added: a cached passive_health_regen of 0.25 gives m_healthRegenMultiplier
    /// 1.25, and a missing key gives 1.
    /// </summary>
    public void SyncFromCache(TalentCache cache)
    {
        if (cache == null) return;

        m_runStaminaDrainModifier = cache.GetFloat("passive_run_stamina_drain", 0f);
        m_healthRegenMultiplier = 1f + cache.GetFloat("passive_health_regen", 0f);
        m_dodgeStaminaUseModifier = cache.GetFloat("passive_dodge_stamina_use", 0f);
        m_staggerModifier = cache.GetFloat("passive_stagger_modifier", 0f);
        m_addMaxCarryWeight = cache.GetFloat("carry_weight_flat", 0f);
        // Unlike the regen fields, the armor multiplier is written without adding 1, so a missing
        // key yields 0.
        m_armorMultiplier = cache.GetFloat("passive_armor_multiplier", 0f);
        m_staminaRegenMultiplier = 1f + cache.GetFloat("passive_stamina_regen", 0f);
        m_eitrRegenMultiplier = 1f + cache.GetFloat("passive_eitr_regen", 0f);
        m_stealthModifier = cache.GetFloat("passive_stealth_modifier", 0f);

        foreach (var cb in _syncCallbacks)
            cb(cache);
    }

    /// <summary>
    /// Restores neutral values: 1 for the regen multipliers and 0 elsewhere. It also clears fields
    /// SyncFromCache never writes, such as m_speedModifier and m_fallDamageModifier.
    /// </summary>
    public void ResetToDefault()
    {
        m_runStaminaDrainModifier = 0f;
        m_speedModifier = 0f;
        m_jumpStaminaUseModifier = 0f;
        m_healthRegenMultiplier = 1f;
        m_dodgeStaminaUseModifier = 0f;
        m_staggerModifier = 0f;
        m_addMaxCarryWeight = 0f;
        m_addArmor = 0f;
        m_armorMultiplier = 0f;
        m_blockStaminaUseModifier = 0f;
        m_adrenalineModifier = 0f;
        m_sneakStaminaUseModifier = 0f;
        m_homeItemStaminaUseModifier = 0f;
        m_staminaRegenMultiplier = 1f;
        m_eitrRegenMultiplier = 1f;
        m_fallDamageModifier = 0f;
        m_stealthModifier = 0f;
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);

        // Callbacks are skipped without a character, since each one receives it as its first
        // argument.
        if (_updateCallbacks.Count == 0 || m_character == null) return;
        foreach (var cb in _updateCallbacks)
            cb(m_character, dt);
    }

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        // The base modifier runs first; callbacks then run in registration order, each seeing the
        // hitData as changed by the ones before.
        base.ModifyAttack(skill, ref hitData);

        if (_attackCallbacks.Count == 0) return;
        foreach (var cb in _attackCallbacks)
            cb(m_character, skill, ref hitData);
    }

    public override void ModifyEitrRegen(ref float eitrRegen)
    {
        base.ModifyEitrRegen(ref eitrRegen);

        if (_eitrRegenCallbacks.Count == 0 || m_character == null) return;
        foreach (var cb in _eitrRegenCallbacks)
            cb(m_character, ref eitrRegen);
    }

    public override void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        // Callbacks get the unmodified base cost alongside the running staminaUse, so they can
        // scale from the base while chaining onto earlier callbacks' changes.
        if (_staminaCallbacks.Count == 0) return;
        foreach (var cb in _staminaCallbacks)
            cb(m_character, baseStaminaUse, ref staminaUse);
    }
}
