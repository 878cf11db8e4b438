/*
 * Builds sound prefabs for talent effects by cloning game prefabs listed in a fixed table,
 * adjusting their ZSFX components and registering each clone through M2Core. Register hooks
 * MakeMissing to GameData.ObjectDbReady once. Each time that event fires, every variant not yet
 * made is attempted, and one whose source prefab is missing is skipped until the next event. Make
 * can strip a clone down to its sound, scales pitch and volume, adds low-pass filters and fades,
 * and sizes a TimedDestruction to the resulting sound length.
 */
using M2Core.Content;
using System;
using System.Collections.Generic;
using UnityEngine;
using TalentTree;

namespace Integration
{
    // Sound variants for talent effects: clones of the game's own sound prefabs with
    // pitch, volume, low-pass, delay and fade overrides, registered once the object DB is ready.
    internal static class SoundVariants
    {
        public const string RampartHit = "sfx_bulwark_rampart_hit";
        public const string RampartBreak = "sfx_bulwark_rampart_break";
        public const string SwornShield = "sfx_bulwark_sworn_shield";
        public const string SecondWind = "sfx_warrior_second_wind";
        /// <summary>
        /// Same name as the last table entry, which spells the string out.
        /// </summary>
        public const string BlinkStrike = "sfx_cultist_blink_strike";

        // Name of a cultist blink sound for an element and a moment (charge, travel, nova).
        public static string Blink(string element, string moment) => "sfx_cultist_blink_" + element + "_" + moment;

        private static readonly Variant[] All = new[]
        {
            new Variant { Name = RampartHit, Source = "fx_StaffShield_Hit", SoundOnly = true },
            new Variant { Name = RampartBreak, Source = "fx_StaffShield_Break", SoundOnly = true },
            new Variant { Name = SwornShield, Source = "sfx_unarmed_hit", Pitch = 0.85f, Volume = 0.5f, LowPass = 1500f },
            new Variant { Name = SecondWind, Source = "sfx_Potion_stamina_Start", Pitch = 0.75f, LowPass = 2500f },
            new Variant { Name = Blink("lightning", "charge"), Source = "sfx_staff_lightning_charge", FadeOutAfter = 0.85f, FadeOutTime = 0.25f },
            new Variant { Name = Blink("lightning", "travel"), Source = "sfx_StaffLightning_fire", FadeOutAfter = 0.8f, FadeOutTime = 0.6f },
            new Variant { Name = Blink("lightning", "nova"), Source = "fx_eikthyr_stomp", SoundOnly = true, Pitch = 1.15f, Volume = 0.8f, FadeOutAfter = 1.2f, FadeOutTime = 0.8f },
            new Variant { Name = Blink("fire", "charge"), Source = "sfx_charred_mage_attack_charge", FadeOutAfter = 0.85f, FadeOutTime = 0.25f },
            new Variant { Name = Blink("fire", "travel"), Source = "sfx_imp_fireball_launch", FadeOutAfter = 0.7f, FadeOutTime = 0.4f },
            new Variant { Name = Blink("fire", "nova"), Source = "fx_fireball_staff_explosion", SoundOnly = true, FadeOutAfter = 1.4f, FadeOutTime = 0.8f },
            new Variant { Name = Blink("frost", "charge"), Source = "sfx_dverger_ice_aoe_start", FadeOutAfter = 0.85f, FadeOutTime = 0.25f },
            new Variant { Name = Blink("frost", "travel"), Source = "fx_iceshard_launch", SoundOnly = true, FadeOutAfter = 0.8f, FadeOutTime = 0.4f },
            new Variant { Name = Blink("frost", "nova"), Source = "fx_DvergerMage_Nova_ring", SoundOnly = true, NoDelay = true, FadeOutAfter = 1.6f, FadeOutTime = 0.8f },
            new Variant { Name = Blink("poison", "charge"), Source = "sfx_fallenvalkyrie_attack_spit_charge", FadeOutAfter = 0.85f, FadeOutTime = 0.25f },
            new Variant { Name = Blink("poison", "travel"), Source = "sfx_blob_jump", FadeOutAfter = 0.7f, FadeOutTime = 0.4f },
            new Variant { Name = Blink("poison", "nova"), Source = "sfx_staff_elder_burst", FadeOutAfter = 1.4f, FadeOutTime = 0.8f },
            new Variant { Name = Blink("eitr", "charge"), Source = "sfx_dverger_heal_start", FadeOutAfter = 0.85f, FadeOutTime = 0.25f },
            new Variant { Name = Blink("eitr", "travel"), Source = "sfx_stafforbofahri_cast", FadeOutAfter = 0.7f, FadeOutTime = 0.4f },
            new Variant { Name = "sfx_cultist_blink_strike", Source = "sfx_jotunwarrior_impact_ground" },
        };

        /// <summary>
        /// Names already registered; they are checked before cloning, so a repeated ObjectDbReady
        /// never registers a variant twice.
        /// </summary>
        private static readonly HashSet<string> _made = new HashSet<string>();
        private static bool _registered;

        public static void Register()
        {
            // Keeps MakeMissing from being subscribed more than once.
            if (_registered) return;
            _registered = true;
            M2Core.Content.GameData.ObjectDbReady += MakeMissing;
        }

        private static void MakeMissing()
        {
            foreach (var variant in All)
            {
                if (_made.Contains(variant.Name)) continue;
                var clone = Make(variant);
                if (clone == null) continue;      // retried next ObjectDbReady
                M2Core.Content.Prefabs.Register(clone);
                _made.Add(variant.Name);
            }
        }

        private static GameObject Make(Variant variant)
        {
            var source = M2Core.Content.Prefabs.Find(variant.Source);
            if (source == null)
            {
                Plugin.Log.LogWarning($"[SoundVariants] '{variant.Source}' not found; '{variant.Name}' stays silent.");
                return null;
            }
            var clone = M2Core.Content.Prefabs.Clone(source, variant.Name);

            if (variant.SoundOnly)
            {
                // Sound only: strip every child without a ZSFX and the root's visuals.
                var noVisual = new List<GameObject>();
                // Only direct children are checked; a child stays if it or any of its descendants
                // holds a ZSFX.
                foreach (Transform child in clone.transform)
                    if (child.GetComponentInChildren<ZSFX>(true) == null) noVisual.Add(child.gameObject);
                // Children are collected first and destroyed afterwards, because DestroyImmediate
                // removes a child at once and would disturb the loop over clone.transform.
                foreach (var go in noVisual) UnityEngine.Object.DestroyImmediate(go);
                // Root components that draw particles or shake the camera are removed; a ZSFX on
                // the root itself stays.
                var lod = clone.GetComponent<LODGroup>();
                if (lod != null) UnityEngine.Object.DestroyImmediate(lod);
                foreach (var shaker in clone.GetComponents<CamShaker>()) UnityEngine.Object.DestroyImmediate(shaker);
                var psr = clone.GetComponent<ParticleSystemRenderer>();
                if (psr != null) UnityEngine.Object.DestroyImmediate(psr);
                var ps = clone.GetComponent<ParticleSystem>();
                if (ps != null) UnityEngine.Object.DestroyImmediate(ps);
            }

            // Length becomes the longest clip across all ZSFX, stretched by low pitch (already
            // scaled by the variant above). For example, a 2 s clip with m_minPitch 0.8 counts as
            // 2.5 s, and pitch is floored at 0.1.
            float length = 0f;
            foreach (var zsfx in clone.GetComponentsInChildren<ZSFX>(true))
            {
                zsfx.m_minPitch *= variant.Pitch;
                zsfx.m_maxPitch *= variant.Pitch;
                zsfx.m_minVol *= variant.Volume;
                zsfx.m_maxVol *= variant.Volume;
                // NoDelay zeroes the start-delay range so the sound starts at once.
                if (variant.NoDelay) zsfx.m_minDelay = zsfx.m_maxDelay = 0f;
                if (variant.LowPass > 0f)
                    zsfx.gameObject.AddComponent<AudioLowPassFilter>().cutoffFrequency = variant.LowPass;
                foreach (var clip in zsfx.m_audioClips)
                    if (clip != null) length = Mathf.Max(length, clip.length / Mathf.Max(zsfx.m_minPitch, 0.1f));
                // Fade out after the given delay and cap the lifetime to match.
                if (variant.FadeOutAfter > 0f)
                {
                    zsfx.m_fadeOutOnAwake = true;
                    zsfx.m_fadeOutDelay = variant.FadeOutAfter;
                    zsfx.m_fadeOutDuration = variant.FadeOutTime;
                    // Every ZSFX caps the running length at delay plus fade, so the final result
                    // stays under the cap; for a charge sound that is 0.85 + 0.25 = 1.1 s.
                    length = Mathf.Min(length, variant.FadeOutAfter + variant.FadeOutTime);
                }
            }
            var timed = clone.GetComponent<TimedDestruction>();
            // A TimedDestruction copied from the source is reused; otherwise one is added.
            if (timed == null) timed = clone.AddComponent<TimedDestruction>();
            timed.m_triggerOnAwake = true;
            // Fading variants live length + 0.1 s: 1.2 s in the charge example, or just 0.1 s if
            // no clip was found. Other variants keep the source's timeout unless the sound runs
            // longer.
            timed.m_timeout = variant.FadeOutAfter > 0f ? length + 0.1f : Mathf.Max(timed.m_timeout, length);
            return clone;
        }

        /// <summary>
        /// Defaults mean no change: pitch and volume factors are 1, LowPass 0 adds no filter,
        /// FadeOutAfter 0 means no fade, and FadeOutTime is read only when a fade is set.
        /// </summary>
        private sealed class Variant
        {
            public string Name;
            public string Source;
            public float Pitch = 1f, Volume = 1f;
            public float LowPass;
            public bool SoundOnly;
            public float FadeOutAfter;
            public float FadeOutTime = 0.5f;
            public bool NoDelay;
        }
    }
}
