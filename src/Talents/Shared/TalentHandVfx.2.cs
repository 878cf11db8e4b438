using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using Integration;
using UnityEngine;

namespace Talents.Shared
{
    /// <summary>
    /// Shows a configurable in-hand VFX anchored to the appropriate hand
    /// (left/right) based on a synced ZDO flag. Cosmetic only.
    ///
    /// Each call to <see cref="Register"/> maps one ZDO flag to one
    /// (vfx prefab, hand) pair. All mappings are synced in one shared Harmony
    /// postfix on <see cref="VisEquipment.UpdateVisuals"/>.
    ///
    /// When the flag turns false, the next refresh fades out lights and
    /// removes the effect instances.
    /// </summary>
    public static class TalentHandVfx
    {
        private sealed class Mapping
        {
            /// <summary>
            /// Resolved lazily on first use through VfxRegistry, so a registration can come before
            /// the assets are loaded.
            /// </summary>
            public string VfxKey;
            public int FlagHash;
            public HandSlot Slot;
            /// <summary>
            /// Cached once it has been built. It stays null while the prefab is missing, so the
            /// lookup is tried again on each refresh.
            /// </summary>
            public EffectList Effects;
        }

        /// <summary>Per-VisEquipment, per-mapping slot state. <see cref="ConditionalWeakTable{TKey,TValue}"/> releases it with the VisEquipment.</summary>
        private sealed class Slot
        {
            public GameObject[] Instances;
        }

        /// <summary>
        /// Registrations are only ever added, and the postfix walks them on every visual update.
        /// Registering the same flag twice gives two effects.
        /// </summary>
        private static readonly List<Mapping> _mappings = new List<Mapping>();
        private static readonly HashSet<string> _warnedMissingKeys = new HashSet<string>();
        /// <summary>
        /// The table is keyed weakly, so state for a destroyed VisEquipment does not keep it alive.
        /// </summary>
        private static readonly ConditionalWeakTable<VisEquipment, Dictionary<Mapping, Slot>> _slots =
            new ConditionalWeakTable<VisEquipment, Dictionary<Mapping, Slot>>();

        /// <summary>One-time per-process registration. Call once at mod start.</summary>
        public static void Register(string flagKey, string vfxKey, HandSlot slot)
        {
            _mappings.Add(new Mapping
            {
                VfxKey = vfxKey,
                FlagHash = flagKey.GetStableHashCode(),
                Slot = slot
            });
        }

        /// <summary>Generic helper for talent SEs to publish their active flag for a registered mapping.</summary>
        public static void SetActive(Character character, string flagKey, bool active)
        {
            var nv = character != null ? character.m_nview : null;
            // Only the ZDO owner writes the flag, and it reaches other clients through ZDO sync.
            if (nv == null || !nv.IsValid() || !nv.IsOwner())
                return;
            nv.GetZDO().Set(flagKey, active);
        }

        private static EffectList GetEffects(Mapping mapping)
        {
            if (mapping.Effects != null) return mapping.Effects;

            var prefab = VfxRegistry.Get(mapping.VfxKey);
            if (prefab == null)
            {
                // The warning is logged only once per key, although the lookup repeats on every
                // refresh.
                if (_warnedMissingKeys.Add(mapping.VfxKey))
                    Jotunn.Logger.LogWarning($"[TalentHandVfx] No VFX registered for key '{mapping.VfxKey}' — check VfxRegistry/bundle contents.");
                return null;
            }

            mapping.Effects = new EffectList
            {
                m_effectPrefabs = new[]
                {
                    new EffectList.EffectData
                    {
                        // The effect is attached and inherits rotation, so it follows the hand as
                        // it moves.
                        m_prefab = prefab,
                        m_attach = true,
                        m_inheritParentRotation = true
                    }
                }
            };
            return mapping.Effects;
        }

        /// <summary>
        /// Sets every LightFlicker in the given instances to expire after its
        /// fade duration, so lights fade out instead of vanishing at once.
        /// </summary>
        private static void FadeOutLights(GameObject[] instances)
        {
            foreach (var go in instances)
            {
                if (go == null) continue;
                var flickers = go.GetComponentsInChildren<LightFlicker>();
                foreach (var flicker in flickers)
                    flicker.m_ttl = flicker.m_time + flicker.m_fadeDuration;
            }
        }

        [HarmonyPatch(typeof(VisEquipment), nameof(VisEquipment.UpdateVisuals))]
        private static class UpdateVisualsPatch
        {
            private static void Postfix(VisEquipment __instance)
            {
                // With no mappings registered, the patch does nothing, which keeps this hot path
                // cheap.
                if (_mappings.Count == 0) return;
                // Dedicated servers skip VFX.
                if (ZNet.instance != null && ZNet.instance.IsDedicated()) return;

                var nv = __instance.m_nview;
                var zdo = nv != null ? nv.GetZDO() : null;
                // Without a ZDO there is no synced flag to read, so nothing is changed.
                if (zdo == null) return;

                // Slot state lives per VisEquipment, so every character in view keeps its own
                // effect instances.
                var slots = _slots.GetOrCreateValue(__instance);

                foreach (var mapping in _mappings)
                {
                    var handTransform = mapping.Slot == HandSlot.Right
                        ? __instance.m_rightHand
                        : __instance.m_leftHand;
                    var effects = GetEffects(mapping);
                    // The slot is never created when the hand or the effect is missing, and any
                    // existing instances stay untouched.
                    if (handTransform == null || effects == null) continue;

                    if (!slots.TryGetValue(mapping, out var slot))
                    {
                        slot = new Slot();
                        slots.Add(mapping, slot);
                    }

                    // Respect the hand VFX visibility setting.
                    bool on = zdo.GetBool(mapping.FlagHash, defaultValue: false)
                              && VfxVisibility.IsVisible(VfxCategory.Hand);

                    // On the "off" refresh, fade lights before SetupContinuousEffect removes the instances.
                    if (!on && slot.Instances != null)
                        FadeOutLights(slot.Instances);

                    // This spawns instances when the flag is on and they are absent, and removes
                    // them when it is off. slot.Instances is updated in place.
                    Character.SetupContinuousEffect(
                        handTransform,
                        handTransform.position,
                        on,
                        effects,
                        ref slot.Instances);
                }
            }
        }
    }
}
