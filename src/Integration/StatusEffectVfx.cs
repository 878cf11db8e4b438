using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Integration;

/// Plays the talent visual effects.
internal static class StatusEffectVfx
{
    public const string Demoralized = "vfx_warcaller_demoralized";
    public const string Hamstrung = "vfx_warrior_hamstrung";
    public const string Crippled = "vfx_valkyrie_crippled";
    public const string Shocked = "vfx_warcaller_shocked";
    public const string HunterMarked = "vfx_hunter_marked";
    public const string HunterPackLeader = "vfx_hunter_pack_leader";
    public const string ForgedInPain = "vfx_berserker_forged_in_pain";
    public const string PeakCondition = "vfx_valkyrie_peak_condition";
    public const string Warden = "vfx_bulwark_warden";
    public const string ShadowDash = "vfx_valkyrie_shadow_dash";
    public const string WeaponSwap = "vfx_valkyrie_weapon_swap";
    public const string Lifeline = "vfx_warcaller_lifeline";
    public const string HitAndRun = "vfx_hunter_hit_and_run";
    public const string TriumphHeal = "vfx_warrior_triumph";
    public const string ForgedInPainEnd = "vfx_berserker_forged_in_pain_end";
    public const string PeakConditionEnd = "vfx_valkyrie_peak_condition_end";
    public const string WardenAbsorb = "vfx_bulwark_warden_absorb";
    public const string RampartUp = "vfx_bulwark_rampart_up";
    public const string RampartHit = "vfx_bulwark_rampart_hit";
    public const string RampartBreak = "vfx_bulwark_rampart_break";
    public const string SwornShield = "vfx_bulwark_sworn_shield";
    public const string BattleMarch = "vfx_warcaller_battle_march";
    public const string BattleMarchPulse = "vfx_warcaller_battle_march_pulse";
    public const string WarbandCall = "vfx_warcaller_warband_call";
    public const string CultistCleansingSource = "vfx_cultist_cleansing_source";
    public const string FrostEmperorAura = "vfx_warcaller_frost_emperor_aura";
    public const string LifelineGive = "vfx_warcaller_lifeline_give";
    public const string ImmolationGive = "vfx_bulwark_immolation_give";
    public const string CultistMasteryFreeze = "vfx_cultist_mastery_freeze";
    public const string CultistFrozen = "vfx_cultist_frozen";
    public const string CultistCorroded = "vfx_cultist_corroded";
    public const string CultistBlinkWard = "vfx_cultist_blink_ward";
    public const string CultistCleansing = "vfx_cultist_cleansing";
    public const string CultistIncinerate = "vfx_cultist_incinerate";
    public const string CultistReactionFire = "vfx_cultist_reaction_fire";
    public const string CultistReactionPoison = "vfx_cultist_reaction_poison";
    public const string SharedStamina = "vfx_shared_stamina";
    public const string SharedHealth = "vfx_shared_health";
    public const string WardenHitSound = "sfx_metal_shield_blocked";

    /// Per-element Blink VFX key for an element and a moment.
    public static string CultistBlink(string element, string moment) => "vfx_cultist_blink_" + element + "_" + moment;

    /// Last Bastion VFX prefab for a built duration (3 s / 4 s / 5 s).
    public static string LastBastionFor(float seconds)
    {
        // Picks the nearest built duration. A tie keeps the earlier, shorter one because the test
        // is strict: 4.5 gives 4, 7 gives 5, 0 gives 3.
        int best = LastBastionSeconds[0];
        foreach (var s in LastBastionSeconds)
            if (Mathf.Abs(s - seconds) < Mathf.Abs(best - seconds)) best = s;
        return LastBastionKey(best);
    }

    private static readonly int[] LastBastionSeconds = { 3, 4, 5 };
    private static string LastBastionKey(int seconds) => "vfx_warrior_last_bastion_" + seconds;

    /// <summary>
    /// One-shot effect lists cached by key. Play builds them on first use and reuses them
    /// afterwards.
    /// </summary>
    private static readonly Dictionary<string, EffectList> _oneShots = new();

    private static bool _registered;

    /// Registers every networked VFX prefab with the prefab registry, once.
    public static void Register()
    {
        // The flag is set before the loop, so an exception part-way through is not retried on a
        // later call.
        if (_registered) return;
        _registered = true;
        foreach (var vfx in VfxRegistry.All)
        {
            if (vfx.GetComponent<ZNetView>() == null)
            {
                // A prefab without a ZNetView would not replicate, so it is skipped.
                continue;
            }
            M2Core.Content.Prefabs.Register(vfx);
        }
    }

    /// The weapon hand's child Transform name, used as a bone for PlayOnBone.
    public const string WeaponHand = "RightHand_Attach";

    /// An EffectList that spawns one VFX, attached and scaled, plus sounds.
    public static EffectList StartEffects(string key, params string[] sounds) =>
        StartEffects(new[] { key }, sounds);

    /// As StartEffects, with several VFX prefabs spawned together.
    public static EffectList StartEffects(string[] keys, params string[] sounds)
    {
        var effects = new List<EffectList.EffectData>();
        foreach (var key in keys)
        {
            var vfx = VfxRegistry.Get(key);
            // An unknown key is dropped without a warning, so the list can end up holding only
            // sounds, or nothing at all.
            if (vfx != null) effects.Add(new EffectList.EffectData { m_prefab = vfx, m_enabled = true, m_attach = true, m_scale = true });
        }
        AddSounds(effects, sounds);
        return new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    /// Plays one effect on a character: spawns its VFX and sounds now at the character's centre,
    /// parented to the character and scaled to its size.
    public static void PlayOnCharacter(string key, Character character, params string[] sounds)
    {
        if (character == null) return;
        var effects = StartEffects(key, sounds);
        // The scale is the character's diameter (radius times 2), so the effect grows with the
        // character.
        effects.Create(character.GetCenterPoint(), character.transform.rotation,
            character.transform, character.GetRadius() * 2f, -1);
    }

    /// As PlayOnCharacter, but mounted to a named bone and at unit scale.
    public static void PlayOnBone(string key, Character character, string bone, params string[] sounds)
    {
        if (character == null) return;
        var effects = StartEffects(key, sounds);
        // Every entry is mounted on the bone, including the sound entries that AddSounds appended.
        foreach (var data in effects.m_effectPrefabs) data.m_childTransform = bone;
        effects.Create(character.GetCenterPoint(), character.transform.rotation,
            character.transform, 1f, -1);
    }

    /// Moves spawned instances up to the character's top point, so they appear above the head
    /// instead of at the centre point.
    public static void MoveToTop(GameObject[] instances, Character character)
    {
        if (instances == null || character == null) return;
        // The top point is read once, so every instance gets the same position even if the
        // character moves during the loop.
        var top = character.GetTopPoint();
        foreach (var instance in instances)
            if (instance != null) instance.transform.position = top;
    }

    /// Play length for a one-shot effect; 1 s when the prefab is unknown.
    public static float Duration(string key)
    {
        var prefab = VfxRegistry.Get(key);
        return prefab != null ? PlayDuration(prefab) : 1f;
    }

    /// An EffectList that spawns one one-shot VFX and plays sounds, used
    /// where the timing is driven by the caller.
    public static EffectList OneShot(string key, params string[] sounds)
    {
        var effects = new List<EffectList.EffectData>();
        var vfx = VfxRegistry.Get(key);
        // Unlike StartEffects, nothing is attached or scaled. The effect stays at the spawn point
        // with its prefab size.
        if (vfx != null) effects.Add(new EffectList.EffectData { m_prefab = vfx, m_enabled = true });
        AddSounds(effects, sounds);
        return new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    /// An EffectList of Valheim's own prefabs. Unknown names log through AddSounds.
    public static EffectList Valheim(params string[] prefabs)
    {
        var effects = new List<EffectList.EffectData>();
        AddSounds(effects, prefabs);
        return new EffectList { m_effectPrefabs = effects.ToArray() };
    }

    /// Play a Valheim prefab as a one-shot effect at a world point.
    public static void PlayValheim(string prefab, Vector3 point)
        => Play(prefab, null, point, Quaternion.identity);

    /// Play a one-shot VFX (and optional sounds) at a world point with a rotation.
    public static void PlayOneShot(string key, Vector3 point, Quaternion rotation, params string[] sounds)
        => Play(key, sounds, point, rotation);

    private static void Play(string key, string[] sounds, Vector3 point, Quaternion rotation)
    {
        // The cache key ignores sounds, so the first call's sounds stick for that key. An empty
        // cached list is rebuilt, for example one built while ZNetScene was absent. A null sounds
        // array treats the key as a Valheim prefab name. PlayOneShot always passes an array, even
        // an empty one, so it takes the VfxRegistry path.
        if (!_oneShots.TryGetValue(key, out var effect) || effect.m_effectPrefabs.Length == 0)
            _oneShots[key] = effect = sounds == null ? Valheim(key) : OneShot(key, sounds);
        // The effect has no parent and unit scale, so it stays where it was spawned.
        effect.Create(point, rotation, null, 1);
    }

    private static readonly HashSet<string> _warnedMissingSounds = new();

    private static void AddSounds(List<EffectList.EffectData> effects, string[] sounds)
    {
        // Before ZNetScene exists, every sound is skipped and nothing is logged, so no warning is
        // used up.
        if (ZNetScene.instance == null) return;
        foreach (var name in sounds)
        {
            var sound = ZNetScene.instance.GetPrefab(name);
            // Each missing name is logged only once per session, however often it is requested.
            if (sound != null) effects.Add(new EffectList.EffectData { m_prefab = sound, m_enabled = true });
            else if (_warnedMissingSounds.Add(name))
                TalentTree.Plugin.Log.LogWarning($"[StatusEffectVfx] Prefab '{name}' is not registered in ZNetScene.");
        }
    }

    /// Longest particle emission duration plus lifetime within a prefab.
    private static float PlayDuration(GameObject prefab)
    {
        var longest = 0f;
        // Inactive children count as well. A prefab with no particle systems yields 0.
        var systems = prefab.GetComponentsInChildren<ParticleSystem>(true);
        foreach (var ps in systems)
            longest = Mathf.Max(longest, ps.main.duration + ps.main.startLifetime.constantMax);
        return longest;
    }
}
