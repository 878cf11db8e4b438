// Stand-in for the game Valheim (StatusEffect, SEMan and the game's own effects): lets the plug-in run here; not the game.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Status effects are cloned from a template onto a character by SEMan, which keeps the running
/// copies in a list. Each frame, SEMan.Update advances every copy and removes those whose IsDone is
/// true. The Modify calls pass one value through every running effect in turn. SE_Stats,
/// SE_Burning, SE_Poison and SE_Shield override these hooks to heal, deal damage in ticks, change
/// stats or soak up damage.
/// </summary>
public class StatusEffect : ScriptableObject
{
    [System.Flags]
    public enum StatusAttribute { None = 0, ColdResistance = 1, DoubleImpactDamage = 2, SailingPower = 4 }

    public string m_name = "";
    public string m_category = "";
    public Sprite m_icon;
    public bool m_cooldownIcon;
    public string m_tooltip = "";
    public StatusAttribute m_attributes;
    public MessageHud.MessageType m_startMessageType = MessageHud.MessageType.TopLeft;
    public string m_startMessage = "";
    public MessageHud.MessageType m_stopMessageType = MessageHud.MessageType.TopLeft;
    public string m_stopMessage = "";
    public EffectList m_startEffects = new EffectList();
    public EffectList m_stopEffects = new EffectList();
    public float m_cooldown;
    public string m_activationAnimation = "";
    public float m_ttl;
    public float m_time;
    public Character m_character;
    public GameObject[] m_startEffectInstances;

    public int NameHash() => name.GetStableHashCode();

    public virtual bool CanAdd(Character character) => true;

    public virtual void Setup(Character character)
    {
        m_character = character;
        StartupEffects();
    }

    public virtual void SetLevel(int itemLevel, float skillLevel) { }

    public virtual void StartupEffects()
    {
        TriggerStartEffects();
        if (!string.IsNullOrEmpty(m_startMessage)) m_character.Message(m_startMessageType, m_startMessage);
    }

    public void TriggerStartEffects()
    {
        RemoveStartEffects();
        if (m_character == null) return;
        m_startEffectInstances = m_startEffects.Create(m_character.GetCenterPoint(), m_character.transform.rotation, m_character.transform, m_character.GetRadius() * 2f);
    }

    private void RemoveStartEffects()
    {
        if (m_startEffectInstances == null) return;
        foreach (GameObject instance in m_startEffectInstances)
            if (instance != null) Destroy(instance);
        m_startEffectInstances = null;
    }

    public virtual void UpdateStatusEffect(float dt) => m_time += dt;

    public virtual bool IsDone() => m_ttl > 0f && m_time > m_ttl;

    public virtual void ResetTime() => m_time = 0f;

    public float GetRemaningTime() => m_ttl - m_time;

    public virtual void Stop()
    {
        RemoveStartEffects();
        if (m_character == null) return;
        m_stopEffects.Create(m_character.transform.position, m_character.transform.rotation);
        if (!string.IsNullOrEmpty(m_stopMessage)) m_character.Message(m_stopMessageType, m_stopMessage);
    }

    public virtual void OnDestroy() => RemoveStartEffects();

    public virtual string GetIconText() => m_ttl > 0f ? Mathf.CeilToInt(Mathf.Max(0f, GetRemaningTime())) + "s" : "";

    public virtual string GetTooltipString() => m_tooltip;

    public virtual void OnDamaged(HitData hit, Character attacker) { }

    // Hooks the game's own rules call through SEMan; the plain effect changes nothing.
    public virtual void ModifyAttack(Skills.SkillType skill, ref HitData hitData) { }
    public virtual void ModifySpeed(float baseSpeed, ref float speed) { }
    public virtual void ModifyHealthRegen(ref float regenMultiplier) { }
    public virtual void ModifyStaminaRegen(ref float staminaRegen) { }
    public virtual void ModifyEitrRegen(ref float eitrRegen) { }
    public virtual void ModifyDamageMods(ref HitData.DamageModifiers modifiers) { }
    public virtual void ModifyRaiseSkill(Skills.SkillType skill, ref float value) { }
    public virtual void ModifyTimedBlockBonus(ref float timedBlockBonus) { }
    public virtual void ModifyStagger(float baseValue, ref float use) { }
    public virtual void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse) { }
    public virtual void ModifyRunStaminaDrain(float baseDrain, ref float drain) { }
    public virtual void ModifyArmor(float baseArmor, ref float armor) { }
    public virtual void ModifyMaxCarryWeight(float baseLimit, ref float limit) { }
    public virtual void ModifyStealth(float baseStealth, ref float stealth) { }
    public virtual void ModifyAdrenaline(float baseValue, ref float use) { }
}

public class SEMan
{
    public static readonly int s_statusEffectBurning = "Burning".GetStableHashCode();
    public static readonly int s_statusEffectPoison = "Poison".GetStableHashCode();
    public static readonly int s_statusEffectWet = "Wet".GetStableHashCode();
    public static readonly int s_statusEffectFrost = "Frost".GetStableHashCode();
    public static readonly int s_statusEffectLightning = "Lightning".GetStableHashCode();
    public static readonly int s_statusEffectTared = "Tared".GetStableHashCode();
    public static readonly int s_statusEffectCampFire = "CampFire".GetStableHashCode();

    public Character m_character;
    public ZNetView m_nview;
    public List<StatusEffect> m_statusEffects = new List<StatusEffect>();

    public SEMan(Character character, ZNetView nview)
    {
        m_character = character;
        m_nview = nview;
    }

    /// <summary>
    /// m_nview is stored but never used, so every add happens locally on this machine, unlike the
    /// game's SEMan, which adds only on the owning machine and sends a remote call from anyone
    /// else.
    /// </summary>
    public StatusEffect AddStatusEffect(int nameHash, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short itemQuality = -1)
    {
        if (nameHash == 0) return null;
        return Internal_AddStatusEffect(nameHash, resetTime, itemLevel, skillLevel);
    }

    public StatusEffect Internal_AddStatusEffect(int nameHash, bool resetTime, int itemLevel, float skillLevel)
    {
        StatusEffect template = ObjectDB.instance != null ? ObjectDB.instance.GetStatusEffect(nameHash) : null;
        return template != null ? AddStatusEffect(template, resetTime, itemLevel, skillLevel) : GetStatusEffect(nameHash);
    }

    // Clones the template onto this character, or refreshes the running copy.
    public StatusEffect AddStatusEffect(StatusEffect statusEffect, bool resetTime = false, int itemLevel = 0, float skillLevel = 0f, short itemQuality = -1)
    {
        StatusEffect existing = GetStatusEffect(statusEffect.NameHash());
        if (existing != null)
        {
            if (resetTime)
            {
                existing.ResetTime();
                existing.SetLevel(itemLevel, skillLevel);
            }
            return existing;
        }
        if (!statusEffect.CanAdd(m_character)) return null;
        StatusEffect clone = Object.Instantiate(statusEffect);
        clone.name = statusEffect.name;
        m_statusEffects.Add(clone);
        clone.Setup(m_character);
        clone.SetLevel(itemLevel, skillLevel);
        return clone;
    }

    public bool RemoveStatusEffect(int nameHash, bool quiet = false)
    {
        StatusEffect effect = GetStatusEffect(nameHash);
        if (effect == null) return false;
        m_statusEffects.Remove(effect);
        if (quiet) effect.m_stopMessage = "";
        effect.Stop();
        return true;
    }

    public bool HaveStatusEffect(int nameHash) => GetStatusEffect(nameHash) != null;

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect effect in m_statusEffects)
            if (effect != null && effect.NameHash() == nameHash) return effect;
        return null;
    }

    public List<StatusEffect> GetStatusEffects() => m_statusEffects;

    public void GetHUDStatusEffects(List<StatusEffect> effects)
    {
        foreach (StatusEffect effect in m_statusEffects)
            if (effect != null && effect.m_icon != null) effects.Add(effect);
    }

    public bool HaveStatusAttribute(StatusEffect.StatusAttribute value)
    {
        foreach (StatusEffect effect in m_statusEffects)
            if (effect != null && (effect.m_attributes & value) != 0) return true;
        return false;
    }

    // Runs every effect for one frame and ends those that are done.
    public void Update(float dt)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray())
        {
            if (effect == null || !m_statusEffects.Contains(effect)) continue;
            effect.UpdateStatusEffect(dt);
            if (effect.IsDone() && m_statusEffects.Contains(effect)) RemoveStatusEffect(effect.NameHash());
        }
    }

    public void OnDamaged(HitData hit, Character attacker)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray()) effect.OnDamaged(hit, attacker);
    }

    public void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        foreach (StatusEffect effect in m_statusEffects.ToArray()) effect.ModifyAttack(skill, ref hitData);
    }

    public void ModifySpeed(float baseSpeed, ref float speed)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifySpeed(baseSpeed, ref speed);
        speed = Mathf.Max(0f, speed);
    }

    public void ModifyHealthRegen(ref float regenMultiplier)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyHealthRegen(ref regenMultiplier);
    }

    public void ModifyStaminaRegen(ref float staminaRegen)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyStaminaRegen(ref staminaRegen);
    }

    public void ModifyEitrRegen(ref float eitrRegen)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyEitrRegen(ref eitrRegen);
    }

    public void ModifyDamageMods(ref HitData.DamageModifiers modifiers)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyDamageMods(ref modifiers);
    }

    public void ModifyRaiseSkill(Skills.SkillType skill, ref float value)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyRaiseSkill(skill, ref value);
    }

    public void ModifyTimedBlockBonus(ref float timedBlockBonus)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyTimedBlockBonus(ref timedBlockBonus);
    }

    public void ModifyStagger(float baseValue, ref float use)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyStagger(baseValue, ref use);
    }

    public void ModifyAttackStaminaUsage(float baseStaminaUse, ref float staminaUse, bool minZero = true)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyAttackStaminaUsage(baseStaminaUse, ref staminaUse);
        if (minZero) staminaUse = Mathf.Max(0f, staminaUse);
    }

    public void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse, bool minZero = true)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyBlockStaminaUsage(baseStaminaUse, ref staminaUse);
        if (minZero) staminaUse = Mathf.Max(0f, staminaUse);
    }

    public void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyDodgeStaminaUsage(baseStaminaUse, ref staminaUse);
        staminaUse = Mathf.Max(0f, staminaUse);
    }

    public void ModifyRunStaminaDrain(float baseDrain, ref float drain)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyRunStaminaDrain(baseDrain, ref drain);
        drain = Mathf.Max(0f, drain);
    }

    public void ApplyArmorMods(ref float armor)
    {
        float baseArmor = armor;
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyArmor(baseArmor, ref armor);
        armor = Mathf.Max(0f, armor);
    }

    public void ModifyMaxCarryWeight(float baseLimit, ref float limit)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyMaxCarryWeight(baseLimit, ref limit);
    }

    public void ModifyStealth(float baseStealth, ref float stealth)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyStealth(baseStealth, ref stealth);
    }

    public void ModifyAdrenaline(float baseValue, ref float use)
    {
        foreach (StatusEffect effect in m_statusEffects) effect.ModifyAdrenaline(baseValue, ref use);
    }
}

// Stat changes and health, stamina and eitr given up front, over time or per tick.
public class SE_Stats : StatusEffect
{
    public float m_healthUpFront;
    public float m_healthOverTime;
    public float m_healthOverTimeDuration;
    public float m_healthOverTimeInterval = 5f;
    public float m_healthOverTimeTicks;
    public float m_healthOverTimeTickHP;
    public float m_healthOverTimeTimer;
    public float m_staminaUpFront;
    public float m_staminaOverTime;
    public float m_staminaOverTimeDuration;
    public float m_eitrUpFront;
    public float m_eitrOverTime;
    public float m_eitrOverTimeDuration;
    public float m_healthPerTick;
    public float m_healthPerTickMinHealthPercentage;
    public float m_tickInterval;
    public float m_tickTimer;
    public EffectList m_tickEffect = new EffectList();
    public float m_healthRegenMultiplier = 1f;
    public float m_staminaRegenMultiplier = 1f;
    public float m_eitrRegenMultiplier = 1f;
    public float m_speedModifier;
    public float m_addArmor;
    public float m_armorMultiplier;
    public Skills.SkillType m_modifyAttackSkill;
    public float m_damageModifier = 1f;
    public List<HitData.DamageModPair> m_mods = new List<HitData.DamageModPair>();
    public float m_runStaminaDrainModifier;
    public float m_dodgeStaminaUseModifier;
    public float m_blockStaminaUseModifier;
    /// <summary>
    /// The jump, sneak and home-item stamina modifiers, and m_fallDamageModifier, are stored but no
    /// hook here reads them, unlike the game's SE_Stats, which applies them through matching SEMan
    /// calls.
    /// </summary>
    public float m_jumpStaminaUseModifier;
    public float m_sneakStaminaUseModifier;
    public float m_homeItemStaminaUseModifier;
    public float m_staggerModifier;
    public float m_addMaxCarryWeight;
    public float m_stealthModifier;
    public float m_adrenalineModifier;
    public float m_fallDamageModifier;

    public override void Setup(Character character)
    {
        base.Setup(character);
        if (m_healthOverTime > 0f && m_healthOverTimeInterval > 0f)
        {
            if (m_healthOverTimeDuration <= 0f) m_healthOverTimeDuration = m_ttl;
            m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
            m_healthOverTimeTickHP = m_healthOverTime / m_healthOverTimeTicks;
        }
        if (m_staminaOverTime > 0f && m_staminaOverTimeDuration <= 0f) m_staminaOverTimeDuration = m_ttl;
        if (m_eitrOverTime > 0f && m_eitrOverTimeDuration <= 0f) m_eitrOverTimeDuration = m_ttl;
    }

    public override void StartupEffects()
    {
        base.StartupEffects();
        ApplyUpFront();
    }

    public override void ResetTime()
    {
        base.ResetTime();
        ApplyUpFront();
    }

    private void ApplyUpFront()
    {
        if (m_character == null) return;
        if (m_healthUpFront > 0f) m_character.Heal(m_healthUpFront, true);
        if (m_staminaUpFront > 0f) m_character.AddStamina(m_staminaUpFront);
        if (m_eitrUpFront > 0f) m_character.AddEitr(m_eitrUpFront);
    }

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        if (m_healthOverTimeTicks > 0f)
        {
            m_healthOverTimeTimer += dt;
            if (m_healthOverTimeTimer >= m_healthOverTimeInterval)
            {
                m_healthOverTimeTimer = 0f;
                m_healthOverTimeTicks -= 1f;
                m_character.Heal(m_healthOverTimeTickHP, true);
            }
        }
        if (m_staminaOverTime > 0f && m_staminaOverTimeDuration > 0f && m_time <= m_staminaOverTimeDuration)
            m_character.AddStamina(m_staminaOverTime / m_staminaOverTimeDuration * dt);
        if (m_eitrOverTime > 0f && m_eitrOverTimeDuration > 0f && m_time <= m_eitrOverTimeDuration)
            m_character.AddEitr(m_eitrOverTime / m_eitrOverTimeDuration * dt);
        if (m_healthPerTick != 0f && m_tickInterval > 0f)
        {
            m_tickTimer += dt;
            if (m_tickTimer >= m_tickInterval)
            {
                m_tickTimer = 0f;
                if (m_healthPerTick > 0f) m_character.Heal(m_healthPerTick, true);
                else if (m_character.GetHealthPercentage() >= m_healthPerTickMinHealthPercentage)
                {
                    var hit = new HitData { m_point = m_character.GetCenterPoint(), m_hitType = HitData.HitType.Self };
                    hit.m_damage.m_damage = -m_healthPerTick;
                    m_character.ApplyDamage(hit, true, false);
                }
                m_tickEffect.Create(m_character.GetCenterPoint(), m_character.transform.rotation, m_character.transform);
            }
        }
    }

    public override void ModifyAttack(Skills.SkillType skill, ref HitData hitData)
    {
        if (m_modifyAttackSkill == Skills.SkillType.All || (m_modifyAttackSkill != Skills.SkillType.None && skill == m_modifyAttackSkill))
            hitData.m_damage.Modify(m_damageModifier);
    }

    public override void ModifySpeed(float baseSpeed, ref float speed) => speed += baseSpeed * m_speedModifier;
    public override void ModifyHealthRegen(ref float regenMultiplier) => regenMultiplier *= m_healthRegenMultiplier;
    public override void ModifyStaminaRegen(ref float staminaRegen) => staminaRegen *= m_staminaRegenMultiplier;
    public override void ModifyEitrRegen(ref float eitrRegen) => eitrRegen *= m_eitrRegenMultiplier;
    public override void ModifyDamageMods(ref HitData.DamageModifiers modifiers) => modifiers.Apply(m_mods);
    public override void ModifyStagger(float baseValue, ref float use) => use += baseValue * m_staggerModifier;
    public override void ModifyBlockStaminaUsage(float baseStaminaUse, ref float staminaUse) => staminaUse += baseStaminaUse * m_blockStaminaUseModifier;
    public override void ModifyDodgeStaminaUsage(float baseStaminaUse, ref float staminaUse) => staminaUse += baseStaminaUse * m_dodgeStaminaUseModifier;
    public override void ModifyRunStaminaDrain(float baseDrain, ref float drain) => drain += baseDrain * m_runStaminaDrainModifier;
    public override void ModifyArmor(float baseArmor, ref float armor) => armor += m_addArmor + baseArmor * m_armorMultiplier;
    public override void ModifyMaxCarryWeight(float baseLimit, ref float limit) => limit += m_addMaxCarryWeight;
    public override void ModifyStealth(float baseStealth, ref float stealth) => stealth += baseStealth * m_stealthModifier;
    public override void ModifyAdrenaline(float baseValue, ref float use) => use += baseValue * m_adrenalineModifier;

    public static string GetDamageModifiersTooltipString(List<HitData.DamageModPair> mods)
    {
        var text = new System.Text.StringBuilder();
        if (mods != null)
            foreach (HitData.DamageModPair pair in mods)
                if (pair.m_modifier != HitData.DamageModifier.Normal && pair.m_modifier != HitData.DamageModifier.Ignore)
                    text.AppendFormat("\n$inventory_dmgmod: <color=orange>{0}</color> VS <color=orange>{1}</color>", pair.m_modifier, pair.m_type);
        return text.ToString();
    }
}

// Burning deals its fire and spirit damage in ticks over its lifetime.
public class SE_Burning : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_fireDamageLeft;
    public float m_spiritDamageLeft;
    public float m_timer;

    public void AddFireDamage(float damage) => m_fireDamageLeft += damage;
    public void AddSpiritDamage(float damage) => m_spiritDamageLeft += damage;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer += dt;
        if (m_timer < m_damageInterval) return;
        m_timer = 0f;
        float share = 1f / Mathf.Max(1f, Mathf.Ceil((m_ttl - m_time) / m_damageInterval));
        var hit = new HitData { m_point = m_character.GetCenterPoint(), m_hitType = HitData.HitType.Burning };
        hit.m_damage.m_fire = m_fireDamageLeft * share;
        hit.m_damage.m_spirit = m_spiritDamageLeft * share;
        m_fireDamageLeft -= hit.m_damage.m_fire;
        m_spiritDamageLeft -= hit.m_damage.m_spirit;
        m_character.ApplyDamage(hit, true, false);
    }

    public override bool IsDone() => base.IsDone() || m_fireDamageLeft + m_spiritDamageLeft <= 0.01f;
}

// Poison deals its damage in ticks over its lifetime.
public class SE_Poison : StatusEffect
{
    public float m_damageInterval = 1f;
    public float m_damageLeft;
    public float m_timer;

    public void AddDamage(float damage) => m_damageLeft += damage;

    public override void UpdateStatusEffect(float dt)
    {
        base.UpdateStatusEffect(dt);
        m_timer += dt;
        if (m_timer < m_damageInterval) return;
        m_timer = 0f;
        var hit = new HitData { m_point = m_character.GetCenterPoint(), m_hitType = HitData.HitType.Poisoned };
        hit.m_damage.m_poison = m_damageLeft / Mathf.Max(1f, Mathf.Ceil((m_ttl - m_time) / m_damageInterval));
        m_damageLeft -= hit.m_damage.m_poison;
        m_character.ApplyDamage(hit, true, false);
    }

    public override bool IsDone() => base.IsDone() || m_damageLeft <= 0.01f;
}

// A shield that soaks up damage until its total is spent.
public class SE_Shield : StatusEffect
{
    public float m_absorbDamage = 100f;
    public float m_totalAbsorbDamage;
    public float m_damage;

    public override void Setup(Character character)
    {
        base.Setup(character);
        if (m_totalAbsorbDamage <= 0f) m_totalAbsorbDamage = m_absorbDamage;
    }

    public override void OnDamaged(HitData hit, Character attacker)
    {
        float total = hit.GetTotalDamage();
        m_damage += total;
        float over = m_damage - m_totalAbsorbDamage;
        hit.ApplyModifier(over > 0f && total > 0f ? Mathf.Min(1f, over / total) : 0f);
    }

    public override bool IsDone() => base.IsDone() || m_damage >= m_totalAbsorbDamage;
}
