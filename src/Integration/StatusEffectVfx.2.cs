using System.Collections.Generic;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Integration;

/// <summary>Prefab keys for talent presentation effects.</summary>
internal static class StatusEffectVfx
{
    /// <summary>Each key is the effect's file name in the VFX bundle, prefixed by its tree.</summary>
    public const string Demoralized = "vfx_warcaller_demoralized";
    public const string Hamstrung = "vfx_warrior_hamstrung";
    public const string Crippled = "vfx_valkyrie_crippled";
    public const string Shocked = "vfx_warcaller_shocked";
    public const string ForgedInPain = "vfx_berserker_forged_in_pain";
    public const string Warden = "vfx_bulwark_warden";
    public const string ShadowDash = "vfx_valkyrie_shadow_dash";
    public const string WeaponSwap = "vfx_valkyrie_weapon_swap";
    public const string Lifeline = "vfx_warcaller_lifeline";
    public const string HitAndRun = "vfx_hunter_hit_and_run";
    public const string TriumphHeal = "vfx_warrior_triumph";
    public const string ForgedInPainEnd = "vfx_berserker_forged_in_pain_end";
    public const string WardenAbsorb = "vfx_bulwark_warden_absorb";
    public const string BattleMarch = "vfx_warcaller_battle_march";
    public const string BattleMarchPulse = "vfx_warcaller_battle_march_pulse";
    public const string FrostEmperorAura = "vfx_warcaller_frost_emperor_aura";
    public const string LifelineGive = "vfx_warcaller_lifeline_give";
    public const string ImmolationGive = "vfx_bulwark_immolation_give";
    public const string SharedStamina = "vfx_shared_stamina";
    public const string SharedHealth = "vfx_shared_health";
    // Last Bastion has one effect per window length; the nearest one is picked.
    private static readonly int[] LastBastionSeconds = { 3, 4, 5 };

    /// <summary>
    /// Each missing sound is warned about once per session rather than on every lookup.
    /// </summary>
    private static readonly HashSet<string> _warnedMissingSounds = new HashSet<string>();

    public static string LastBastionFor(float seconds)
    {
        int best = LastBastionSeconds[0];
        foreach (int candidate in LastBastionSeconds)
        {
            // Strict less-than keeps the lower length on a tie, so 3.5 s picks 3 and 4.5 s picks
            // 4; anything below 3 or above 5 clamps to the end.
            if (Mathf.Abs(candidate - seconds) < Mathf.Abs(best - seconds)) best = candidate;
        }
        return LastBastionKey(best);
    }
    private static string LastBastionKey(int seconds) => "vfx_warrior_last_bastion_" + seconds;

    /// <summary>The Warden block hit sound, a Valheim prefab.</summary>
    public const string WardenHitSound = "sfx_metal_shield_blocked";

    private static bool _registered;

    /// <summary>Registers every networked VFX prefab with Jotunn.</summary>
    public static void Register()
    {
        // Guard so the prefabs are not added to Jotunn twice.
        if (_registered) return;
        _registered = true;

        // VfxRegistry.Register must run first, or there is nothing to add here.
        foreach (GameObject prefab in VfxRegistry.All)
        {
            // Only prefabs with a ZNetView are registered.
            if (prefab.GetComponent<ZNetView>() == null) continue;
            PrefabManager.Instance.AddPrefab(new CustomPrefab(prefab, fixReference: false));
        }
    }

    /// <summary>An effect list that plays the given VFX keys plus the given sound prefabs.</summary>
    public static EffectList StartEffects(string key, params string[] sounds)
        => StartEffects(new[] { key }, sounds);

    public static EffectList StartEffects(string[] keys, params string[] sounds)
    {
        List<EffectList.EffectData> effects = new List<EffectList.EffectData>();
        foreach (string key in keys)
        {
            GameObject prefab = VfxRegistry.Get(key);
            // Unknown keys are dropped, so the list can hold only sounds or be empty.
            if (prefab != null) effects.Add(new EffectList.EffectData
                { m_prefab = prefab, m_enabled = true, m_attach = true, m_scale = true });
        }
        AddSounds(effects, sounds);
        return new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    /// <summary>Plays an effect directly on a character, attached at its center point.</summary>
    public static void PlayOnCharacter(string key, Character character)
    {
        GameObject prefab = VfxRegistry.Get(key);
        // Nothing plays when the key is unknown or the character is missing.
        if (prefab == null || character == null) return;
        EffectList list = new EffectList
        {
            m_effectPrefabs = new[] { new EffectList.EffectData
                { m_prefab = prefab, m_enabled = true, m_attach = true, m_scale = true } }
        };
        list.Create(character.GetCenterPoint(), character.transform.rotation, character.transform,
            character.GetRadius() * 2f);
    }

    /// <summary>A prefab's own play length — the longest main duration plus start lifetime
    /// of any of its particle systems; 1 second for an unknown key.</summary>
    public static float Duration(string key)
    {
        GameObject prefab = VfxRegistry.Get(key);
        // The fallback of 1 s keeps timing code from getting zero for a key that isn't loaded.
        return prefab != null ? PlayDuration(prefab) : 1f;
    }

    /// <summary>A one-shot effect list, optionally followed by sound prefabs.</summary>
    public static EffectList OneShot(string key, params string[] sounds)
    {
        List<EffectList.EffectData> effects = new List<EffectList.EffectData>();
        GameObject prefab = VfxRegistry.Get(key);
        // Unlike StartEffects, a one-shot isn't attached or scaled, so it stays where it spawns.
        if (prefab != null) effects.Add(new EffectList.EffectData { m_prefab = prefab, m_enabled = true });
        AddSounds(effects, sounds);
        return new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    /// <summary>An effect list of existing Valheim prefabs (sounds like "sfx_crit_hit").</summary>
    public static EffectList Valheim(params string[] prefabs)
    {
        List<EffectList.EffectData> effects = new List<EffectList.EffectData>();
        AddSounds(effects, prefabs);
        return new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    private static void AddSounds(List<EffectList.EffectData> effects, string[] sounds)
    {
        // Before ZNetScene exists, every sound is silently left out and nothing is warned about.
        if (ZNetScene.instance == null) return;
        foreach (string soundKey in sounds)
        {
            GameObject prefab = ZNetScene.instance.GetPrefab(soundKey);
            if (prefab != null) effects.Add(new EffectList.EffectData { m_prefab = prefab, m_enabled = true });
            else if (_warnedMissingSounds.Add(soundKey))
                Jotunn.Logger.LogWarning(
                    $"[StatusEffectVfx] Prefab '{soundKey}' is not registered in ZNetScene.");
        }
    }

    private static float PlayDuration(GameObject prefab)
    {
        float length = 0f;
        foreach (ParticleSystem ps in prefab.GetComponentsInChildren<ParticleSystem>(true))
            length = Mathf.Max(length, ps.main.duration + ps.main.startLifetime.constantMax);
        return length;
    }
}

/// <summary>Registry of talent VFX prefabs, loaded from the embedded asset bundle.</summary>
internal static class VfxRegistry
{
    private static readonly Dictionary<string, GameObject> _prefabs = new Dictionary<string, GameObject>();

    public static GameObject Get(string vfxKey)
        => _prefabs.TryGetValue(vfxKey, out GameObject prefab) ? prefab : null;

    /// <summary>Every registered prefab.</summary>
    public static System.Collections.Generic.IEnumerable<GameObject> All => _prefabs.Values;

    public static void Register()
    {
        // Loads only once.
        if (_prefabs.Count > 0) return;

        AssetBundle bundle = Jotunn.Utils.AssetUtils.LoadAssetBundleFromResources(
            "talenttree_vfx", System.Reflection.Assembly.GetExecutingAssembly());
        if (bundle == null)
        {
            Jotunn.Logger.LogError("TalentTree: VFX AssetBundle konnte nicht geladen werden.");
            return;
        }

        foreach (string assetPath in bundle.GetAllAssetNames())
        {
            GameObject effect = bundle.LoadAsset<GameObject>(assetPath);
            if (effect == null)
            {
                // Assets that aren't GameObjects are skipped.
                continue;
            }
            // Assets sharing a file name in different folders collide, and the last one loaded
            // wins.
            _prefabs[PathToKey(assetPath)] = effect;
            ValheimMaterials.Track(effect);
        }

        // Unload(false) keeps the loaded prefabs alive while freeing the bundle itself.
        bundle.Unload(false);
    }

    /// <summary>A bundle path's lower-cased file name without extension, so "vfx/a.prefab"
    /// is reachable as "a".</summary>
    private static string PathToKey(string assetPath)
    {
        string key = assetPath.ToLowerInvariant();
        int slash = key.LastIndexOf('/');
        if (slash >= 0) key = key.Substring(slash + 1);
        int dot = key.LastIndexOf('.');
        if (dot >= 0) key = key.Substring(0, dot);
        return key;
    }
}
