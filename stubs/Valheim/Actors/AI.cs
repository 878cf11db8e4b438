// Stand-in for the game Valheim (BaseAI, MonsterAI, Tameable): lets the plug-in run here; not the game.
using UnityEngine;

public class BaseAI : MonoBehaviour
{
    public float m_viewRange = 30f;
    public float m_viewAngle = 90f;
    public bool m_alerted;
    public ZNetView m_nview;
    public Character m_character;

    public virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        if (m_character != null) m_character.m_baseAI = this;
    }

    public void Update()
    {
        if (m_character == null || m_character.IsDead() || m_nview == null || !m_nview.IsOwner()) return;
        UpdateAI(Time.deltaTime);
    }

    public virtual void UpdateAI(float dt) { }

    // Players and their tamed creatures stand together; wild animals only quarrel with players.
    public static bool IsEnemy(Character a, Character b)
    {
        if (a == null || b == null || a == b) return false;
        Character.Faction fa = Side(a), fb = Side(b);
        if (fa == fb) return false;
        if (fa == Character.Faction.AnimalsVeg || fb == Character.Faction.AnimalsVeg)
            return fa == Character.Faction.Players || fb == Character.Faction.Players;
        return true;
    }

    private static Character.Faction Side(Character c) =>
        c.IsTamed() || c.GetFaction() == Character.Faction.PlayerSpawned ? Character.Faction.Players : c.GetFaction();

    public bool IsEnemy(Character other) => IsEnemy(m_character, other);

    public static bool CanSeeTarget(Transform me, Vector3 eyePoint, float viewRange, float viewAngle, bool alerted, bool passiveAggresive, Character target)
    {
        if (target == null) return false;
        Vector3 to = target.GetCenterPoint() - eyePoint;
        // A sneaking player is seen from nearer.
        if (to.magnitude > (target is Player player ? viewRange * player.GetStealthFactor() : viewRange)) return false;
        return alerted || viewAngle <= 0f || Vector3.Angle(me.forward, to) <= viewAngle * 0.5f;
    }

    public bool CanSeeTarget(Character target) =>
        CanSeeTarget(transform, m_character.m_eye.position, m_viewRange, m_viewAngle, IsAlerted(), false, target);

    // The nearest living enemy in sight.
    public Character FindEnemy()
    {
        Character best = null;
        float bestDistance = float.MaxValue;
        foreach (Character character in Character.GetAllCharacters())
        {
            if (character == null || character.IsDead() || !IsEnemy(character) || !CanSeeTarget(character)) continue;
            float distance = Vector3.Distance(character.transform.position, transform.position);
            if (distance < bestDistance)
            {
                best = character;
                bestDistance = distance;
            }
        }
        return best;
    }

    // Being hit alerts the creature.
    public virtual void OnDamaged(Character attacker) => SetAlerted(true);

    public bool IsAlerted() => m_alerted;
    public void SetAlerted(bool alert) => m_alerted = alert;
    public virtual bool HaveTarget() => false;

    public void MoveTowards(Vector3 dir, bool run)
    {
        m_character.SetMoveDir(dir);
        m_character.SetLookDir(dir);
        m_character.m_run = run;
    }

    public void StopMoving() => m_character.SetMoveDir(Vector3.zero);
}

// Hunts the nearest enemy and attacks it in reach, or follows its leader.
public class MonsterAI : BaseAI
{
    public float m_alertRange = 20f;
    public float m_circleTargetInterval = 2f;
    public Character m_targetCreature;
    public GameObject m_targetStatic;
    public Vector3 m_lastKnownTargetPos;
    public bool m_beenAtLastPos;
    public float m_updateTargetTimer;
    public GameObject m_follow;
    public bool m_eventCreature;

    public override void Awake() => base.Awake();

    public override bool HaveTarget() => m_targetCreature != null;

    public override void OnDamaged(Character attacker)
    {
        base.OnDamaged(attacker);
        if (m_targetCreature == null && attacker != null && IsEnemy(attacker)) m_targetCreature = attacker;
    }
    public GameObject GetFollowTarget() => m_follow;
    public void SetFollowTarget(GameObject go) => m_follow = go;
    public void SetEventCreature(bool despawn) => m_eventCreature = despawn;

    public void MakeTame()
    {
        m_character.SetTamed(true);
        SetAlerted(false);
        m_targetCreature = null;
    }

    public override void UpdateAI(float dt)
    {
        m_updateTargetTimer -= dt;
        if (m_updateTargetTimer <= 0f)
        {
            m_updateTargetTimer = 2f;
            Character enemy = FindEnemy();
            if (enemy != null)
            {
                m_targetCreature = enemy;
                SetAlerted(true);
            }
        }
        if (m_targetCreature != null && m_targetCreature.IsDead()) m_targetCreature = null;
        if (m_targetCreature != null)
        {
            m_lastKnownTargetPos = m_targetCreature.transform.position;
            Vector3 to = m_lastKnownTargetPos - transform.position;
            to.y = 0f;
            Humanoid humanoid = m_character as Humanoid;
            ItemDrop.ItemData weapon = humanoid != null ? humanoid.GetCurrentWeapon() : null;
            float reach = weapon != null ? weapon.m_shared.m_aiAttackRange : 2f;
            if (to.magnitude > reach)
            {
                // In this stub the creature walks straight at its target across flat ground, with
                // no pathfinding. Valheim's monsters steer with a navigation mesh.
                MoveTowards(to.normalized, true);
                return;
            }
            StopMoving();
            m_character.SetLookDir(to);
            if (weapon != null && Time.time - weapon.m_lastAttackTime >= weapon.m_shared.m_aiAttackInterval)
                humanoid.StartAttack(m_targetCreature, false);
        }
        else if (m_follow != null)
        {
            Vector3 to = m_follow.transform.position - transform.position;
            to.y = 0f;
            if (to.magnitude > 3f) MoveTowards(to.normalized, to.magnitude > 10f);
            else StopMoving();
        }
        else StopMoving();
    }
}

// A tamed creature that follows on command, and can be sent away.
public class Tameable : MonoBehaviour
{
    public bool m_startsTamed;
    public bool m_commandable;
    public float m_unsummonDistance;
    public EffectList m_unSummonEffect = new EffectList();
    public ZNetView m_nview;
    public Character m_character;
    public MonsterAI m_monsterAI;

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_character = GetComponent<Character>();
        m_monsterAI = GetComponent<MonsterAI>();
        if (m_startsTamed && m_character != null && m_nview != null && m_nview.IsValid()) m_character.SetTamed(true);
    }

    public void Update()
    {
        if (m_unsummonDistance <= 0f || m_monsterAI == null || m_nview == null || !m_nview.IsOwner()) return;
        GameObject leader = m_monsterAI.GetFollowTarget();
        if (leader != null && Vector3.Distance(leader.transform.position, transform.position) > m_unsummonDistance) UnSummon();
    }

    // Follow the user, or stay when already following them.
    public void Command(Humanoid user, bool message = true)
    {
        if (!m_commandable || m_monsterAI == null || !m_character.IsTamed()) return;
        bool stay = m_monsterAI.GetFollowTarget() == user.gameObject;
        m_monsterAI.SetFollowTarget(stay ? null : user.gameObject);
        m_nview.GetZDO().Set(ZDOVars.s_follow, stay || !(user is Player player) ? "" : player.GetPlayerName());
        if (message) user.Message(MessageHud.MessageType.Center, stay ? "$hud_tamestay" : "$hud_tamefollow");
    }

    public void UnSummon()
    {
        m_unSummonEffect.Create(transform.position, transform.rotation);
        Destroy(gameObject);
    }
}
