// Stand-in for the game Valheim (Character): lets the plug-in run here; not the game.
using System.Collections.Generic;
using UnityEngine;

public interface IDestructible
{
    void Damage(HitData hit);
}

// A living thing: health, the damage chain, stagger, status effects and plain walking.
public class Character : MonoBehaviour, IDestructible
{
    public enum Faction { Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss, MistlandsMonsters, Dverger, PlayerSpawned }

    public static List<Character> s_characters = new List<Character>();
    public static int s_characterLayerMask = 1 << 9;
    public static int s_groundRayMask = 1 << 0 | 1 << 11;

    public string m_name = "";
    public Faction m_faction = Faction.ForestMonsters;
    public bool m_boss;
    public float m_health = 100f;
    public int m_level = 1;
    public HitData.DamageModifiers m_damageModifiers;
    public float m_staggerDamageFactor = 0.5f;
    public float m_staggerDuration = 1f;
    public float m_crouchSpeed = 2f;
    public float m_walkSpeed = 1.6f;
    public float m_speed = 4f;
    public float m_runSpeed = 7f;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_deathEffects = new EffectList();
    public Transform m_eye;
    public Transform m_head;

    public ZNetView m_nview;
    public Rigidbody m_body;
    public CapsuleCollider m_collider;
    public Animator m_animator;
    public ZSyncAnimation m_zanim;
    public BaseAI m_baseAI;
    public SEMan m_seman;
    public HitData m_lastHit;
    public Vector3 m_moveDir;
    public Vector3 m_lookDir = Vector3.forward;
    public Quaternion m_lookYaw = Quaternion.identity;
    public Vector3 m_rootMotion;
    public Vector3 m_pushForce;
    public Vector3 m_currentVel;
    public bool m_run, m_walk, m_running, m_crouchToggled, m_blocking;
    public bool m_attack, m_attackHold, m_secondaryAttack, m_secondaryAttackHold;
    public bool m_dead;
    public float m_staggerDamage;
    public float m_staggerTimer;
    public float m_freezeTimer;
    public float m_maxAirAltitude;
    public float m_noiseRange;

    public virtual void Awake()
    {
        s_characters.Add(this);
        m_nview = GetComponent<ZNetView>() ?? gameObject.AddComponent<ZNetView>();
        m_body = GetComponent<Rigidbody>();
        m_collider = GetComponent<CapsuleCollider>() ?? gameObject.AddComponent<CapsuleCollider>();
        m_animator = GetComponentInChildren<Animator>();
        m_zanim = GetComponent<ZSyncAnimation>();
        m_baseAI = GetComponent<BaseAI>();
        if (m_baseAI != null) m_baseAI.m_character = this;
        m_seman = new SEMan(this, m_nview);
        if (m_eye == null) m_eye = transform;
        if (m_head == null) m_head = transform;
        m_maxAirAltitude = transform.position.y;
        if (m_nview.IsValid()) ResetHealth();
    }

    // Health and facing taken once more at the first frame, so what the spawner sets after AddComponent counts.
    public virtual void Start()
    {
        m_lookDir = transform.forward;
        Vector3 flat = new Vector3(m_lookDir.x, 0f, m_lookDir.z);
        if (flat.sqrMagnitude > 0f) m_lookYaw = Quaternion.LookRotation(flat);
        if (m_nview.IsValid() && GetHealth() >= GetMaxHealth()) ResetHealth();
    }

    private void ResetHealth()
    {
        SetupMaxHealth();
        SetHealth(GetMaxHealth());
    }

    public virtual void OnDestroy() => s_characters.Remove(this);

    // Only the owner simulates a character; another peer's player is run on that peer.
    public void FixedUpdate()
    {
        if (m_nview != null && m_nview.IsValid() && !m_nview.IsOwner()) return;
        CustomFixedUpdate(Time.deltaTime);
    }

    // One simulation step: the animation speed first, then effects, stagger and movement.
    public virtual void CustomFixedUpdate(float dt)
    {
        if (m_animator != null) m_animator.speed = 1f;
        if (m_freezeTimer > 0f)
        {
            m_freezeTimer -= dt;
            if (m_animator != null) m_animator.speed = 0f;
        }
        if (m_nview == null || !m_nview.IsValid() || IsDead()) return;
        m_seman.Update(dt);
        UpdateStagger(dt);
        UpdateWalking(dt);
    }

    public static List<Character> GetAllCharacters() => s_characters;

    public static void GetCharactersInRange(Vector3 point, float radius, List<Character> characters)
    {
        foreach (Character character in s_characters)
            if (character != null && Vector3.Distance(character.transform.position, point) < radius) characters.Add(character);
    }

    public virtual bool IsPlayer() => false;
    public bool IsBoss() => m_boss;
    public int GetLevel() => m_level;
    public Faction GetFaction() => m_faction;
    public bool IsDead() => m_dead;
    public BaseAI GetBaseAI() => m_baseAI;
    public SEMan GetSEMan() => m_seman;
    public CapsuleCollider GetCollider() => m_collider;
    public ZDOID GetZDOID() => m_nview != null && m_nview.IsValid() ? m_nview.GetZDO().m_uid : ZDOID.None;
    public float GetRadius() => m_collider != null ? m_collider.radius : 0.5f;
    public float GetHeight() => m_collider != null ? m_collider.height : 1.8f;
    public Vector3 GetCenterPoint() => transform.position + Vector3.up * (GetHeight() * 0.5f);
    public Vector3 GetTopPoint() => transform.position + Vector3.up * GetHeight();
    /// <summary>
    /// This stub always returns true, so nothing here ever counts as airborne or falls. The game
    /// tracks real ground contact.
    /// </summary>
    public bool IsOnGround() => true;
    public bool IsCrouching() => m_crouchToggled;
    public bool IsStaggering() => m_staggerTimer > 0f;
    public bool IsTamed() => m_nview != null && m_nview.IsValid() && m_nview.GetZDO().GetBool(ZDOVars.s_tamed);
    public void SetTamed(bool tamed) => m_nview.GetZDO().Set(ZDOVars.s_tamed, tamed);
    public virtual bool InAttack() => false;
    public virtual bool InDodge() => false;
    public virtual bool IsBlocking() => false;
    public virtual bool IsAttached() => false;
    public virtual bool IsDodgeInvincible() => false;

    public virtual void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) { }

    public void AddNoise(float range) => m_noiseRange = Mathf.Max(m_noiseRange, range);

    // ---- health ----

    public float GetHealth() => m_nview.GetZDO().GetFloat(ZDOVars.s_health, GetMaxHealth());
    public float GetMaxHealth() => m_nview.GetZDO().GetFloat(ZDOVars.s_maxHealth, GetMaxHealthBase());
    public float GetHealthPercentage() => GetHealth() / GetMaxHealth();
    public float GetMaxHealthBase() => m_health;
    public void SetMaxHealth(float health) => m_nview.GetZDO().Set(ZDOVars.s_maxHealth, health);
    public virtual void SetupMaxHealth() => SetMaxHealth(GetMaxHealthBase() * m_level);

    public void SetHealth(float health)
    {
        m_nview.GetZDO().Set(ZDOVars.s_health, Mathf.Min(health, GetMaxHealth()));
    }

    public void UseHealth(float hp) => SetHealth(GetHealth() - hp);

    public void Heal(float hp, bool showText = true)
    {
        if (hp <= 0f || IsDead()) return;
        float before = GetHealth();
        SetHealth(Mathf.Min(before + hp, GetMaxHealth()));
        float healed = GetHealth() - before;
        if (showText && healed > 0f && DamageText.instance != null)
            DamageText.instance.ShowText(DamageText.TextType.Heal, GetTopPoint(), healed, IsPlayer());
    }

    // ---- stamina and eitr: only players keep them ----

    public virtual bool HaveStamina(float amount = 0f) => true;
    public virtual void UseStamina(float stamina) { }
    public virtual void AddStamina(float v) { }
    public virtual bool HaveEitr(float amount = 0f) => true;
    public virtual void UseEitr(float eitr) { }
    public virtual void AddEitr(float v) { }

    // ---- skills: creatures hit by their level and spawn factor ----

    public virtual float GetSkillFactor(Skills.SkillType skill) => 0f;
    public virtual void RaiseSkill(Skills.SkillType skill, float value = 1f) { }
    public virtual float GetRandomSkillFactor(Skills.SkillType skill) =>
        m_nview.GetZDO().GetFloat(ZDOVars.s_randomSkillFactor, 1f) * (1f + (m_level - 1) * 0.5f);

    // ---- the damage chain ----

    public virtual float GetBodyArmor() => 0f;

    public HitData.DamageModifiers GetDamageModifiers(Collider weakspot = null)
    {
        HitData.DamageModifiers modifiers = GetDamageModifiersBase();
        m_seman.ModifyDamageMods(ref modifiers);
        return modifiers;
    }

    public virtual HitData.DamageModifiers GetDamageModifiersBase() => m_damageModifiers;

    public void Damage(HitData hit)
    {
        if (m_nview == null || !m_nview.IsValid()) return;
        // In this stub the hit goes straight to RPC_Damage on this peer, with sender 0. The game
        // sends it as an RPC to the peer that owns the character.
        RPC_Damage(0L, hit.Clone());
    }

    public void RPC_Damage(long sender, HitData hit)
    {
        if (!m_nview.IsOwner() || GetHealth() <= 0f || IsDead()) return;
        if (hit.m_dodgeable && IsDodgeInvincible())
        {
            OnDodgedHit();
            return;
        }
        Character attacker = hit.GetAttacker();
        if (hit.HaveAttacker() && attacker == null) return;
        if (attacker != null && attacker.IsPlayer() && IsPlayer()) return;
        if (attacker != null && !attacker.IsPlayer() && IsPlayer()) hit.ApplyModifier(Game.m_localDamgeTakenRate);
        m_lastHit = hit;
        if (hit.m_blockable && IsBlocking()) BlockAttack(hit, attacker);

        float bodyArmor = GetBodyArmor();
        hit.m_damage.ApplyArmor(bodyArmor);
        DamageArmorDurability(hit);
        if (IsStaggering() && !IsPlayer()) hit.ApplyModifier(2f);
        hit.ApplyResistance(GetDamageModifiers(), out HitData.DamageModifier mod);
        m_seman.OnDamaged(hit, attacker);
        if (m_baseAI != null) m_baseAI.OnDamaged(attacker);

        float stagger = hit.m_damage.GetTotalStaggerDamage() * hit.m_staggerMultiplier;
        if (stagger > 0f) AddStaggerDamage(stagger, hit.m_dir, hit);
        if (hit.m_pushForce > 0f) ApplyPushback(hit.m_dir, hit.m_pushForce);

        // Fire and poison burn on as status effects instead of landing at once.
        if (hit.m_damage.m_fire > 0f && m_seman.AddStatusEffect(SEMan.s_statusEffectBurning, true) is SE_Burning burning)
        {
            burning.AddFireDamage(hit.m_damage.m_fire);
            hit.m_damage.m_fire = 0f;
        }
        if (hit.m_damage.m_poison > 0f && m_seman.AddStatusEffect(SEMan.s_statusEffectPoison, true) is SE_Poison poison)
        {
            poison.AddDamage(hit.m_damage.m_poison);
            hit.m_damage.m_poison = 0f;
        }
        ApplyDamage(hit, true, true, mod);
    }

    public virtual void OnDodgedHit() { }
    public virtual void DamageArmorDurability(HitData hit) { }

    public virtual bool BlockAttack(HitData hit, Character attacker) => false;

    public void ApplyDamage(HitData hit, bool showDamageText, bool triggerEffects, HitData.DamageModifier mod = HitData.DamageModifier.Normal)
    {
        if (IsDead()) return;
        if (IsPlayer()) hit.m_damage.m_nonPlayer = 0f;
        else hit.ApplyModifier(Game.instance != null ? Game.instance.GetDifficultyDamageScaleEnemy(transform.position) * Game.m_playerDamageRate : 1f);
        float damage = hit.GetTotalDamage();
        if (showDamageText && DamageText.instance != null) DamageText.instance.ShowText(mod, hit.m_point, damage, IsPlayer());
        if (damage <= 0f) return;
        SetHealth(GetHealth() - damage);
        if (triggerEffects && damage > 2f) m_hitEffects.Create(hit.m_point, Quaternion.identity, transform);
        CheckDeath();
    }

    public void CheckDeath()
    {
        if (IsDead() || GetHealth() > 0f) return;
        OnDeath();
    }

    public void OnDeath()
    {
        m_dead = true;
        m_deathEffects.Create(transform.position, transform.rotation, transform);
        Character killer = m_lastHit?.GetAttacker();
        if (!IsPlayer() && killer != null && killer == Player.m_localPlayer && Game.instance != null) Game.instance.RPC_RegisterKill(0L);
        if (!IsPlayer()) Destroy(gameObject);
    }

    // ---- stagger and push ----

    public float GetStaggerTreshold() => GetMaxHealth() * m_staggerDamageFactor;

    public bool AddStaggerDamage(float damage, Vector3 forceDirection, HitData hit)
    {
        if (m_staggerDamageFactor <= 0f) return false;
        m_seman.ModifyStagger(damage, ref damage);
        m_staggerDamage += damage;
        if (m_staggerDamage < GetStaggerTreshold()) return false;
        m_staggerDamage = 0f;
        Stagger(forceDirection);
        return true;
    }

    public virtual void Stagger(Vector3 forceDirection)
    {
        m_staggerTimer = m_staggerDuration;
        if (m_zanim != null) m_zanim.SetTrigger("stagger");
    }

    private void UpdateStagger(float dt)
    {
        if (m_staggerTimer > 0f) m_staggerTimer -= dt;
        m_staggerDamage = Mathf.Max(0f, m_staggerDamage - GetStaggerTreshold() * 0.2f * dt);
    }

    public void ApplyPushback(Vector3 dir, float pushForce)
    {
        if (pushForce <= 0f) return;
        dir.y = 0f;
        m_pushForce += dir.normalized * (pushForce * 0.1f);
    }

    public void FreezeFrame(float duration) => m_freezeTimer = duration;

    // ---- movement ----

    public void SetMoveDir(Vector3 dir) => m_moveDir = dir;
    public void SetLookDir(Vector3 dir) => m_lookDir = dir.normalized;
    public void AddRootMotion(Vector3 vel) => m_rootMotion += vel;

    public virtual float GetAttackSpeedFactorMovement() => 1f;
    public virtual float GetEquipmentMovementModifier() => 0f;

    public virtual bool CheckRun(Vector3 moveDir, float dt)
    {
        m_running = m_run && !IsCrouching() && moveDir.magnitude > 0.1f;
        return m_running;
    }

    public void UpdateWalking(float dt)
    {
        Vector3 dir = m_moveDir;
        dir.y = 0f;
        float speed = m_speed;
        if (CheckRun(dir, dt)) speed = m_runSpeed;
        else if (m_walk) speed = m_walkSpeed;
        if (IsCrouching()) speed = m_crouchSpeed;
        speed *= GetAttackSpeedFactorMovement() * (1f + GetEquipmentMovementModifier());
        float modified = speed;
        m_seman.ModifySpeed(speed, ref modified);
        Vector3 velocity = m_rootMotion.sqrMagnitude > 0f ? m_rootMotion : Vector3.ClampMagnitude(dir, 1f) * modified;
        m_rootMotion = Vector3.zero;
        m_currentVel = velocity + m_pushForce;
        m_pushForce = Vector3.Lerp(m_pushForce, Vector3.zero, Mathf.Clamp01(5f * dt));
        // This stub moves the transform directly and ignores the Rigidbody, so collisions and
        // gravity play no part. The game drives movement through the physics body.
        transform.position += m_currentVel * dt;
        Vector3 look = m_lookDir;
        look.y = 0f;
        if (look.sqrMagnitude > 0.001f) transform.rotation = Quaternion.LookRotation(look);
    }

    // A looping effect on a transform, started and stopped as `active` changes.
    public static void SetupContinuousEffect(Transform transform, Vector3 point, bool active, EffectList effects, ref GameObject[] instances)
    {
        if (active && instances == null) instances = effects.Create(point, transform.rotation, transform);
        else if (!active && instances != null)
        {
            foreach (GameObject instance in instances)
                if (instance != null) Destroy(instance);
            instances = null;
        }
    }
}
