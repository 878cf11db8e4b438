// Stand-in for the game Valheim (Game, ObjectDB, EffectList, VisEquipment, ZSyncAnimation, Heightmap, Utils, Ship, Sadle):
// lets the plug-in run here; not the game.
using System.Collections.Generic;
using UnityEngine;

// The running game: spawns the local player and keeps the character's saved data between spawns.
public class Game : MonoBehaviour
{
    public static Game instance;
    public static float m_localDamgeTakenRate = 1f;
    public static float m_playerDamageRate = 1f;

    public byte[] m_playerData;
    public int m_playerKills;

    public void Awake() => instance = this;

    public void OnDestroy()
    {
        if (instance == this) instance = null;
    }

    // Builds the player object, loads the saved character into it and makes it the local player.
    public Player SpawnPlayer(Vector3 position)
    {
        var go = new GameObject("Player");
        go.transform.position = position;
        go.AddComponent<ZNetView>();
        go.AddComponent<Rigidbody>();
        CapsuleCollider collider = go.AddComponent<CapsuleCollider>();
        collider.radius = 0.4f;
        collider.height = 1.8f;
        // The player's animator controller tags its upper-body states of eating and equipping as minor actions.
        Animator animator = go.AddComponent<Animator>();
        foreach (string state in new[] { "eat", "equip_hip", "Changing equipment", "EquipExit" }) animator.SetStateTag(state, "minoraction");
        go.AddComponent<ZSyncAnimation>();
        go.AddComponent<VisEquipment>();
        go.AddComponent<Skills>();
        Player player = go.AddComponent<Player>();
        if (m_playerData != null) player.Load(new ZPackage(m_playerData));
        Player.m_localPlayer = player;
        player.OnSpawned();
        return player;
    }

    public void SavePlayerProfile()
    {
        if (Player.m_localPlayer == null) return;
        var pkg = new ZPackage();
        Player.m_localPlayer.Save(pkg);
        m_playerData = pkg.GetArray();
    }

    public void RPC_RegisterKill(long sender) => m_playerKills++;

    // Enemies take less from each hit the more players stand near them.
    public float GetDifficultyDamageScaleEnemy(Vector3 position)
    {
        var players = new List<Player>();
        Player.GetPlayersInRange(position, 200f, players);
        return 1f / (1f + 0.3f * Mathf.Max(0, players.Count - 1));
    }
}

// The game's status effect templates.
public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<StatusEffect> m_StatusEffects = new List<StatusEffect>();

    public void Awake()
    {
        instance = this;
        var burning = ScriptableObject.CreateInstance<SE_Burning>();
        burning.m_ttl = 5f;
        var poison = ScriptableObject.CreateInstance<SE_Poison>();
        poison.m_ttl = 10f;
        Add(burning, "Burning");
        Add(poison, "Poison");
        foreach (string name in new[] { "Wet", "Frost", "Lightning", "Tared", "CampFire" })
            Add(ScriptableObject.CreateInstance<SE_Stats>(), name).m_ttl = name == "CampFire" ? 0f : 10f;
        foreach (string name in new[] { "GP_Eikthyr", "GP_TheElder", "GP_Bonemass", "GP_Moder", "GP_Yagluth", "GP_Queen", "GP_Fader" })
        {
            StatusEffect power = Add(ScriptableObject.CreateInstance<SE_Stats>(), name);
            power.m_ttl = 300f;
            power.m_cooldown = 1200f;
            power.m_activationAnimation = "gpower";
        }
    }

    private StatusEffect Add(StatusEffect effect, string name)
    {
        effect.name = name;
        effect.m_name = "$se_" + name.ToLower();
        m_StatusEffects.Add(effect);
        return effect;
    }

    public void CopyOtherDB(ObjectDB other)
    {
        foreach (StatusEffect effect in other.m_StatusEffects)
            if (GetStatusEffect(effect.NameHash()) == null) m_StatusEffects.Add(effect);
    }

    public StatusEffect GetStatusEffect(int nameHash)
    {
        foreach (StatusEffect effect in m_StatusEffects)
            if (effect != null && effect.NameHash() == nameHash) return effect;
        return null;
    }
}

// Prefabs played together for one event: hits, deaths, status effect starts.
public class EffectList
{
    public class EffectData
    {
        public GameObject m_prefab;
        public bool m_enabled = true;
        public int m_variant = -1;
        public bool m_attach;
        public bool m_inheritParentRotation;
        public bool m_randomRotation;
        public bool m_scale;
        public string m_childTransform = "";
    }

    public EffectData[] m_effectPrefabs = new EffectData[0];

    public GameObject[] Create(Vector3 basePos, Quaternion baseRot, Transform baseParent = null, float scale = 1f, int variant = -1, ZDOID creator = default)
    {
        var instances = new List<GameObject>();
        foreach (EffectData effect in m_effectPrefabs)
        {
            if (effect == null || !effect.m_enabled || effect.m_prefab == null) continue;
            if (variant >= 0 && effect.m_variant >= 0 && effect.m_variant != variant) continue;
            Transform parent = baseParent;
            Vector3 position = basePos;
            Transform child = parent != null && !string.IsNullOrEmpty(effect.m_childTransform) ? Utils.FindChild(parent, effect.m_childTransform) : null;
            if (child != null) (parent, position) = (child, child.position);
            Quaternion rotation = effect.m_randomRotation ? Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) : baseRot;
            GameObject go = Object.Instantiate(effect.m_prefab, position, rotation);
            if (effect.m_attach && parent != null)
            {
                go.transform.SetParent(parent, true);
                if (effect.m_inheritParentRotation) go.transform.rotation = parent.rotation;
            }
            if (effect.m_scale) go.transform.localScale = effect.m_prefab.transform.localScale * scale;
            instances.Add(go);
        }
        return instances.ToArray();
    }
}

// What a character shows in its hands, and the visual root the hand attachments hang on.
public class VisEquipment : MonoBehaviour
{
    public ZNetView m_nview;
    public GameObject m_visual;
    public Transform m_leftHand, m_rightHand;
    public bool m_isPlayer;
    public string m_leftItem = "", m_rightItem = "";
    public float SnowLevel { get; set; }

    public void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        if (m_visual == null)
        {
            m_visual = new GameObject("Visual");
            m_visual.transform.SetParent(transform, false);
        }
        if (m_rightHand == null) m_rightHand = Hand("RightHand_Attach");
        if (m_leftHand == null) m_leftHand = Hand("LeftHand_Attach");
    }

    private Transform Hand(string name)
    {
        var hand = new GameObject(name);
        hand.transform.SetParent(m_visual.transform, false);
        return hand.transform;
    }

    public void Update() => UpdateVisuals();

    /// <summary>
    /// Only m_isPlayer is refreshed, and no item models are attached to the hands, unlike the game,
    /// where this method rebuilds the visuals of the equipped items.
    /// </summary>
    public void UpdateVisuals() => m_isPlayer = GetComponent<Player>() != null;
}

// The animation parameters a character sets, kept by name.
public class ZSyncAnimation : MonoBehaviour
{
    public Dictionary<string, bool> m_bools = new Dictionary<string, bool>();
    public List<string> m_triggers = new List<string>();

    public void SetBool(string name, bool value) => m_bools[name] = value;
    public void SetTrigger(string name) => m_triggers.Add(name);
}

public class Heightmap : MonoBehaviour
{
    public enum Biome { None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64, Ocean = 256, Mistlands = 512 }

    // The biome everywhere in this world; the host sets it.
    public static Biome s_biome = Biome.Meadows;

    /// <summary>
    /// The point is ignored and every position gets the one biome held in s_biome, unlike the game,
    /// where FindBiome looks up the biome of the terrain at that world position.
    /// </summary>
    public static Biome FindBiome(Vector3 point) => s_biome;
}

public static class Utils
{
    public static string GetPrefabName(GameObject gameObject) => GetPrefabName(gameObject.name);

    public static string GetPrefabName(string name)
    {
        int cut = name.IndexOf('(');
        return (cut >= 0 ? name.Substring(0, cut) : name).Trim();
    }

    public static Transform FindChild(Transform parent, string name)
    {
        foreach (Transform child in parent.GetComponentsInChildren<Transform>(true))
            if (child.name == name) return child;
        return null;
    }
}

// A ship sails forward by its sail force; the player aboard controls it.
public class Ship : MonoBehaviour
{
    public static List<Ship> s_currentShips = new List<Ship>();
    public float m_sailForceFactor = 5f;
    public float m_sailSize = 1f;
    public List<Player> m_players = new List<Player>();

    public void Awake() => s_currentShips.Add(this);
    public void OnDestroy() => s_currentShips.Remove(this);

    public static Ship GetLocalShip()
    {
        foreach (Ship ship in s_currentShips)
            if (ship != null && ship.m_players.Contains(Player.m_localPlayer)) return ship;
        return null;
    }

    /// <summary>
    /// dt is ignored and the force is always the ship's forward direction times m_sailForceFactor
    /// and sailSize, unlike the game, where the sail force depends on the wind's direction and
    /// strength.
    /// </summary>
    public Vector3 GetSailForce(float sailSize, float dt) => transform.forward * (m_sailForceFactor * sailSize);

    public void Update()
    {
        float dt = Time.deltaTime;
        transform.position += GetSailForce(m_sailSize, dt) * dt;
        foreach (Player player in m_players)
            if (player != null) player.transform.position += GetSailForce(m_sailSize, dt) * dt;
    }
}

// A saddle: the rider's controls drive the mount, faster with riding skill.
public class Sadle : MonoBehaviour
{
    public Character m_character;
    public float m_speed;

    public void Awake()
    {
        if (m_character == null) m_character = GetComponentInParent<Character>();
    }

    public void ApplyControlls(Vector3 moveDir, Vector3 lookDir, bool run, bool autoRun, bool block)
    {
        Player rider = Player.m_localPlayer;
        if (rider == null || m_character == null) return;
        float skill = rider.GetSkills().GetSkillFactor(Skills.SkillType.Ride);
        m_speed = (run ? m_character.m_runSpeed : m_character.m_speed) * (1f + skill * 0.25f);
        m_character.SetLookDir(lookDir);
        m_character.transform.position += moveDir * m_speed * Time.deltaTime;
        rider.transform.position = m_character.transform.position;
    }
}
