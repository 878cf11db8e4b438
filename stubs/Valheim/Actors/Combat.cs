// Stand-in for the game Valheim (Attack, Projectile, Aoe, SpawnAbility): lets the plug-in run here; not the game.
using System.Collections.Generic;
using UnityEngine;

public interface IProjectile
{
    void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo);
}

// One swing or shot: costs paid at the start, the hit or launch at the trigger time of the animation.
public class Attack
{
    public enum AttackType { Horizontal, Vertical, Projectile, None, Area, TriggerProjectile }

    public AttackType m_attackType = AttackType.Horizontal;
    public string m_attackAnimation = "swing";
    public string m_drawAnimationState = "";
    public float m_attackStamina = 20f;
    public float m_attackEitr;
    public float m_attackHealth;
    public float m_attackHealthPercentage;
    public float m_speedFactor = 0.2f;
    public float m_triggerTime = 0.3f;
    public float m_attackDuration = 0.8f;
    public float m_damageMultiplier = 1f;
    public float m_forceMultiplier = 1f;
    public float m_staggerMultiplier = 1f;
    public float m_attackRange = 1.5f;
    public float m_attackAngle = 90f;
    public float m_attackHitNoise = 10f;
    public float m_freezeFrameDuration = 0.15f;
    public int m_attackChainLevels;
    public bool m_bowDraw;
    public float m_drawDurationMin;
    public float m_drawStaminaDrain;
    public float m_drawEitrDrain;
    public bool m_requiresReload;
    public float m_reloadTime = 2f;
    public float m_reloadStaminaDrain;
    public float m_reloadEitrDrain;
    public GameObject m_attackProjectile;
    public GameObject m_spawnOnHit;
    public float m_projectileVel = 10f;
    public float m_projectileVelMin = 2f;
    public float m_projectileAccuracy = 0.5f;
    public float m_projectileAccuracyMin = 20f;
    public int m_projectiles = 1;

    public Humanoid m_character;
    public ItemDrop.ItemData m_weapon;
    public ItemDrop.ItemData m_ammoItem;
    public float m_time;
    public bool m_triggered;
    public int m_currentAttackCainLevel;
    public int m_nextAttackChainLevel;
    public float m_attackDrawPercentage;

    public Attack Clone() => (Attack)MemberwiseClone();

    public ItemDrop.ItemData GetWeapon() => m_weapon;

    public bool Start(Humanoid character, ItemDrop.ItemData weapon, Attack previousAttack, float timeSinceLastAttack, float attackDrawPercentage)
    {
        m_character = character;
        m_weapon = weapon;
        m_attackDrawPercentage = attackDrawPercentage;
        if (m_attackChainLevels > 1)
        {
            bool chained = previousAttack != null && previousAttack.m_weapon == weapon && timeSinceLastAttack < m_attackDuration + 0.5f;
            m_currentAttackCainLevel = chained ? previousAttack.m_nextAttackChainLevel : 0;
            m_nextAttackChainLevel = (m_currentAttackCainLevel + 1) % m_attackChainLevels;
        }
        float stamina = GetAttackStamina();
        float eitr = GetAttackEitr(character, weapon);
        float health = GetAttackHealth();
        if (stamina > 0f && !character.HaveStamina(stamina + 0.1f))
        {
            character.Message(MessageHud.MessageType.Center, "$msg_stamina");
            return false;
        }
        if (eitr > 0f && !character.HaveEitr(eitr + 0.1f))
        {
            character.Message(MessageHud.MessageType.Center, "$hud_eitrrequired");
            return false;
        }
        if (health > 0f && character.GetHealth() <= health) return false;
        if (m_requiresReload && !character.IsWeaponLoaded()) return false;
        if (!UseAmmo(out ItemDrop.ItemData ammoItem)) return false;
        m_ammoItem = ammoItem;
        character.UseStamina(stamina);
        character.UseEitr(eitr);
        if (health > 0f) character.UseHealth(health);
        if (m_requiresReload) character.ResetLoadedWeapon();
        weapon.m_lastAttackTime = Time.time;
        m_time = 0f;
        m_triggered = false;
        if (character.m_zanim != null) character.m_zanim.SetTrigger(m_attackAnimation);
        return true;
    }

    public float GetAttackStamina()
    {
        if (m_attackStamina <= 0f) return 0f;
        float use = m_attackStamina * (1f - 0.33f * m_character.GetSkillFactor(m_weapon.m_shared.m_skillType));
        use += use * m_character.GetEquipmentAttackStaminaModifier();
        m_character.GetSEMan().ModifyAttackStaminaUsage(use, ref use);
        return use;
    }

    public float GetAttackEitr(Character character, ItemDrop.ItemData weapon) =>
        m_attackEitr <= 0f ? 0f : m_attackEitr * (1f - 0.33f * character.GetSkillFactor(weapon.m_shared.m_skillType));

    public float GetAttackHealth()
    {
        float use = m_attackHealth + m_character.GetMaxHealth() * m_attackHealthPercentage;
        return use <= 0f ? 0f : use * (1f - 0.33f * m_character.GetSkillFactor(m_weapon.m_shared.m_skillType));
    }

    public static ItemDrop.ItemData FindAmmo(Humanoid character, ItemDrop.ItemData weapon)
    {
        string type = weapon.m_shared.m_ammoType;
        if (string.IsNullOrEmpty(type)) return null;
        if (character.m_ammoItem != null && character.m_ammoItem.m_shared.m_ammoType == type && character.GetInventory().ContainsItem(character.m_ammoItem))
            return character.m_ammoItem;
        foreach (ItemDrop.ItemData item in character.GetInventory().GetAllItemsInGridOrder())
            if (item != weapon && item.m_shared.m_ammoType == type) return item;
        return null;
    }

    public bool UseAmmo(out ItemDrop.ItemData ammoItem)
    {
        ammoItem = null;
        if (string.IsNullOrEmpty(m_weapon.m_shared.m_ammoType)) return true;
        ammoItem = FindAmmo(m_character, m_weapon);
        if (ammoItem == null)
        {
            m_character.Message(MessageHud.MessageType.Center, "$msg_outof " + m_weapon.m_shared.m_ammoType);
            return false;
        }
        m_character.GetInventory().RemoveItem(ammoItem, 1);
        return true;
    }

    // Time runs with the animator speed, so faster animations trigger sooner.
    public void Update(float dt)
    {
        Animator animator = m_character.m_animator;
        m_time += dt * (animator != null ? animator.speed : 1f);
        if (!m_triggered && m_time >= m_triggerTime)
        {
            m_triggered = true;
            // In this stub the hit or launch fires when the animator-scaled timer reaches
            // m_triggerTime. In the game it fires from an event on the attack animation.
            OnAttackTrigger();
        }
    }

    public bool IsDone() => m_time >= m_attackDuration;

    public void Stop() => m_time = Mathf.Max(m_time, m_attackDuration);

    public void OnAttackTrigger()
    {
        if (m_attackType is AttackType.Projectile or AttackType.TriggerProjectile) FireProjectileBurst();
        else DoMeleeAttack();
        if (m_weapon.m_shared.m_useDurability && m_character.IsPlayer())
            m_weapon.m_durability = Mathf.Max(0f, m_weapon.m_durability - m_weapon.m_shared.m_useDurabilityDrain);
    }

    // The weapon's damage, rolled by skill and changed by the attacker's status effects.
    public HitData CreateHitData()
    {
        var hit = new HitData
        {
            m_damage = m_weapon.GetDamage(),
            m_toolTier = m_weapon.m_shared.m_toolTier,
            m_pushForce = m_weapon.m_shared.m_attackForce * m_forceMultiplier,
            m_backstabBonus = m_weapon.m_shared.m_backstabBonus,
            m_staggerMultiplier = m_staggerMultiplier,
            m_dodgeable = m_weapon.m_shared.m_dodgeable,
            m_blockable = m_weapon.m_shared.m_blockable,
            m_skill = m_weapon.m_shared.m_skillType,
            m_hitType = m_character.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
        };
        if (m_ammoItem != null) hit.m_damage.Add(m_ammoItem.GetDamage());
        hit.m_damage.Modify(m_damageMultiplier * m_character.GetRandomSkillFactor(hit.m_skill));
        hit.SetAttacker(m_character);
        m_character.GetSEMan().ModifyAttack(hit.m_skill, ref hit);
        return hit;
    }

    // Hits every enemy within reach in front of the attacker.
    public void DoMeleeAttack()
    {
        Vector3 forward = m_character.transform.forward;
        bool hitAny = false;
        // This stub's melee hits only characters, and only those that BaseAI.IsEnemy counts as
        // enemies. The game sweeps physics colliders, so a swing there can also strike trees,
        // rocks and buildings.
        foreach (Character target in Character.GetAllCharacters().ToArray())
        {
            if (target == null || target == m_character || target.IsDead() || !BaseAI.IsEnemy(m_character, target)) continue;
            Vector3 to = target.transform.position - m_character.transform.position;
            to.y = 0f;
            if (to.magnitude > m_attackRange + target.GetRadius()) continue;
            if (to.sqrMagnitude > 0.0001f && Vector3.Angle(forward, to) > m_attackAngle * 0.5f) continue;
            HitData hit = CreateHitData();
            hit.m_point = target.GetCenterPoint();
            hit.m_dir = to.sqrMagnitude > 0.0001f ? to.normalized : forward;
            target.Damage(hit);
            SpawnOnHit(target.gameObject);
            hitAny = true;
        }
        if (!hitAny) return;
        m_character.RaiseSkill(m_weapon.m_shared.m_skillType, 1f);
        m_character.FreezeFrame(m_freezeFrameDuration);
    }

    public void SpawnOnHit(GameObject target)
    {
        if (m_spawnOnHit != null) Object.Instantiate(m_spawnOnHit, target.transform.position, Quaternion.identity);
    }

    // Launches the projectiles along the attacker's aim; a fuller draw flies faster and straighter.
    public void FireProjectileBurst()
    {
        GameObject prefab = m_attackProjectile != null ? m_attackProjectile : m_ammoItem?.m_shared.m_attack.m_attackProjectile;
        if (prefab == null) return;
        float draw = m_bowDraw ? m_attackDrawPercentage : 1f;
        float speed = Mathf.Lerp(m_projectileVelMin, m_projectileVel, draw);
        float accuracy = Mathf.Lerp(m_projectileAccuracyMin, m_projectileAccuracy, draw);
        Vector3 aim = m_character.m_lookDir.sqrMagnitude > 0.001f ? m_character.m_lookDir.normalized : m_character.transform.forward;
        Vector3 origin = m_character.GetCenterPoint() + aim * (m_character.GetRadius() + 0.3f);
        HitData hit = CreateHitData();
        hit.m_ranged = true;
        for (int i = 0; i < Mathf.Max(1, m_projectiles); i++)
        {
            Vector3 dir = Quaternion.Euler(Random.Range(-accuracy, accuracy), Random.Range(-accuracy, accuracy), 0f) * aim;
            GameObject go = Object.Instantiate(prefab, origin, Quaternion.LookRotation(dir));
            go.GetComponent<IProjectile>()?.Setup(m_character, dir * speed, m_attackHitNoise, hit, m_weapon, m_ammoItem);
        }
    }
}

// A shot that flies each frame and hits the first character in its path.
public class Projectile : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_attackForce;
    public float m_backstabBonus = 1f;
    public bool m_dodgeable = true;
    public bool m_blockable = true;
    public float m_ttl = 4f;
    public float m_gravity;
    public float m_rayRadius = 0.2f;
    public float m_hitNoise;
    public EffectList m_hitEffects = new EffectList();
    public EffectList m_spawnOnHitEffects = new EffectList();
    public GameObject m_spawnOnHit;
    public int m_spawnCount = 1;
    public bool m_projectilesInheritHitData;
    public bool m_divideDamageBetweenProjectiles;

    public Character m_owner;
    public Vector3 m_vel;
    public Vector3 m_startPoint;
    public HitData m_originalHitData;
    public ItemDrop.ItemData m_weapon, m_ammo;
    public Skills.SkillType m_skill;
    public float m_raiseSkillAmount = 1f;
    public bool m_didHit;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_vel = velocity;
        m_hitNoise = hitNoise;
        m_weapon = item;
        m_ammo = ammo;
        m_startPoint = transform.position;
        if (hitData == null) return;
        m_originalHitData = hitData;
        m_damage = hitData.m_damage;
        m_attackForce = hitData.m_pushForce;
        m_backstabBonus = hitData.m_backstabBonus;
        m_blockable = hitData.m_blockable;
        m_dodgeable = hitData.m_dodgeable;
        m_skill = hitData.m_skill;
        m_raiseSkillAmount = hitData.m_skillRaiseAmount;
    }

    public void Update()
    {
        if (m_didHit) return;
        float dt = Time.deltaTime;
        m_ttl -= dt;
        if (m_ttl <= 0f)
        {
            Destroy(gameObject);
            return;
        }
        m_vel += Vector3.down * m_gravity * dt;
        Vector3 from = transform.position;
        Vector3 step = m_vel * dt;
        // This stub tests only the characters' centers against the flight step, so terrain and
        // buildings never stop the shot. The game casts physics rays for each step.
        foreach (Character character in Character.GetAllCharacters().ToArray())
        {
            if (character == null || character == m_owner || character.IsDead()) continue;
            Vector3 center = character.GetCenterPoint();
            float along = step.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(center - from, step) / step.sqrMagnitude) : 0f;
            Vector3 closest = from + step * along;
            if (Vector3.Distance(closest, center) > character.GetRadius() + character.GetHeight() * 0.25f + m_rayRadius) continue;
            OnHit(character.GetCollider(), closest, false, -step.normalized);
            return;
        }
        transform.position = from + step;
        if (m_vel.sqrMagnitude > 0.0001f) transform.rotation = Quaternion.LookRotation(m_vel);
    }

    public static GameObject FindHitObject(Collider collider)
    {
        if (collider == null) return null;
        ZNetView nview = collider.GetComponentInParent<ZNetView>();
        return nview != null ? nview.gameObject : collider.gameObject;
    }

    public void OnHit(Collider collider, Vector3 hitPoint, bool water, Vector3 normal)
    {
        if (m_didHit) return;
        m_didHit = true;
        transform.position = hitPoint;
        GameObject hitObject = FindHitObject(collider);
        IDestructible destructible = hitObject != null ? hitObject.GetComponent<IDestructible>() : null;
        HitData hit = CreateHitData(hitPoint);
        if (destructible != null)
        {
            destructible.Damage(hit);
            if (m_owner != null) m_owner.RaiseSkill(m_skill, m_raiseSkillAmount);
        }
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        if (m_spawnOnHit != null)
        {
            m_spawnOnHitEffects.Create(hitPoint, Quaternion.identity);
            for (int i = 0; i < m_spawnCount; i++)
            {
                GameObject go = Instantiate(m_spawnOnHit, hitPoint, Quaternion.LookRotation(normal.sqrMagnitude > 0f ? normal : Vector3.up));
                HitData inherited = null;
                if (m_projectilesInheritHitData)
                {
                    inherited = hit.Clone();
                    if (m_divideDamageBetweenProjectiles) inherited.m_damage.Modify(1f / m_spawnCount);
                }
                go.GetComponent<IProjectile>()?.Setup(m_owner, Random.insideUnitSphere * m_vel.magnitude * 0.5f, m_hitNoise, inherited, m_weapon, m_ammo);
            }
        }
        Destroy(gameObject);
    }

    private HitData CreateHitData(Vector3 point)
    {
        var hit = new HitData
        {
            m_damage = m_damage, m_pushForce = m_attackForce, m_backstabBonus = m_backstabBonus, m_point = point,
            m_dir = m_vel.normalized, m_dodgeable = m_dodgeable, m_blockable = m_blockable, m_ranged = true,
            m_skill = m_skill, m_skillRaiseAmount = m_raiseSkillAmount,
            m_hitType = m_owner != null && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit,
        };
        hit.SetAttacker(m_owner);
        return hit;
    }
}

// An area blast: hits the characters in its radius once, again every hit interval, or, when it
// uses triggers, each one as it comes into reach.
public class Aoe : MonoBehaviour, IProjectile
{
    public HitData.DamageTypes m_damage;
    public float m_radius = 4f;
    public float m_attackForce;
    public bool m_attackForceForward;
    public float m_ttl = 1f;
    public float m_hitInterval;
    public bool m_useTriggers;
    public bool m_hitCharacters = true;
    public bool m_hitProps = true;
    public bool m_hitTerrain;
    public bool m_hitOwner;
    public bool m_hitFriendly;
    public bool m_hitEnemy = true;
    public bool m_hitSame;
    public Skills.SkillType m_skill;
    public EffectList m_hitEffects = new EffectList();
    public Character m_owner;
    public HitData m_hitData;
    public ItemDrop.ItemData m_itemData, m_ammo;
    public List<Character> m_hitList = new List<Character>();
    public bool m_checked;
    public float m_hitTimer;
    public float m_age;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        m_itemData = item;
        m_ammo = ammo;
        if (hitData == null) return;
        m_hitData = hitData;
        m_damage = hitData.m_damage;
        m_attackForce = hitData.m_pushForce;
        m_skill = hitData.m_skill;
    }

    public void Update()
    {
        float dt = Time.deltaTime;
        m_hitTimer -= dt;
        if (m_hitInterval > 0f && m_hitTimer <= 0f)
        {
            m_hitTimer = m_hitInterval;
            m_hitList.Clear();
            m_checked = false;
        }
        if (!m_checked || m_useTriggers)
        {
            m_checked = true;
            var inRange = new List<Character>();
            // This stub gathers only characters in the radius. m_hitProps and m_hitTerrain are
            // never read here, while the game's area blasts also damage props and terrain found by
            // physics overlap.
            Character.GetCharactersInRange(transform.position, m_radius, inRange);
            foreach (Character character in inRange)
                if (m_hitCharacters && (m_hitSame || !m_hitList.Contains(character)) && Hits(character))
                {
                    m_hitList.Add(character);
                    OnHit(character.GetCollider(), character.GetCenterPoint());
                }
        }
        m_age += dt;
        if (m_ttl > 0f && m_age >= m_ttl) Destroy(gameObject);
    }

    private bool Hits(Character character)
    {
        if (character.IsDead()) return false;
        if (character == m_owner) return m_hitOwner;
        return m_owner == null || (BaseAI.IsEnemy(m_owner, character) ? m_hitEnemy : m_hitFriendly);
    }

    public bool OnHit(Collider collider, Vector3 hitPoint)
    {
        GameObject hitObject = Projectile.FindHitObject(collider);
        IDestructible destructible = hitObject != null ? hitObject.GetComponent<IDestructible>() : null;
        if (destructible == null) return false;
        HitData hit = m_hitData != null ? m_hitData.Clone() : new HitData { m_skill = m_skill };
        hit.m_damage = m_damage;
        hit.m_pushForce = m_attackForce;
        hit.m_point = hitPoint;
        hit.m_dir = m_attackForceForward ? transform.forward : (hitPoint - transform.position).normalized;
        if (m_hitData == null) hit.m_hitType = m_owner != null && m_owner.IsPlayer() ? HitData.HitType.PlayerHit : HitData.HitType.EnemyHit;
        hit.SetAttacker(m_owner);
        destructible.Damage(hit);
        m_hitEffects.Create(hitPoint, Quaternion.identity);
        return true;
    }
}

// Calls creatures around itself, stamped with their spawn time and, when asked, commanded by the caster.
public class SpawnAbility : MonoBehaviour, IProjectile
{
    public GameObject[] m_spawnPrefab = new GameObject[0];
    public int m_minToSpawn = 1;
    public int m_maxToSpawn = 1;
    public int m_maxSpawned;
    public float m_spawnRadius = 3f;
    public bool m_commandOnSpawn;
    public Character m_owner;

    public void Setup(Character owner, Vector3 velocity, float hitNoise, HitData hitData, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        m_owner = owner;
        int count = Random.Range(m_minToSpawn, m_maxToSpawn + 1);
        for (int i = 0; i < count && m_spawnPrefab.Length > 0; i++)
        {
            GameObject prefab = m_spawnPrefab[Random.Range(0, m_spawnPrefab.Length)];
            Vector2 offset = Random.insideUnitCircle * m_spawnRadius;
            GameObject go = Instantiate(prefab, transform.position + new Vector3(offset.x, 0f, offset.y), Quaternion.identity);
            ZNetView nview = go.GetComponent<ZNetView>();
            if (nview != null && nview.IsValid())
            {
                nview.GetZDO().Set(ZDOVars.s_spawnTime, ZNet.instance.GetTime().Ticks);
                if (m_maxSpawned > 0) nview.GetZDO().Set(ZDOVars.s_maxInstances, m_maxSpawned);
            }
            Tameable tameable = go.GetComponent<Tameable>();
            if (m_commandOnSpawn && tameable != null && owner is Humanoid user) tameable.Command(user, false);
        }
        Destroy(gameObject);
    }
}
