using System.Collections.Generic;
using System.Runtime.CompilerServices;
using HarmonyLib;
using UnityEngine;
using TalentTree;
using Integration;

namespace Talents.Shared;

/// <summary>
/// Generic visual for a talent-controlled hand VFX: register a replicated ZDO flag name
/// + a VfxRegistry key + which hand; flip it on/off with <see cref="SetActive"/>.
/// The flag syncs to every client; the particles are spawned/despawned by a postfix on
/// <see cref="VisEquipment.UpdateVisuals"/>, reusing the vanilla
/// <see cref="Character.SetupContinuousEffect"/> handle.
/// </summary>
public static class TalentHandVfx
{
    /// <summary>
    /// No duplicate check: registering the same flag and key twice adds two mappings, and each
    /// spawns its own effect instances.
    /// </summary>
    public static void Register(string flagKey, string vfxKey, HandSlot slot)
    {
        _mappings.Add(new Mapping
        {
            VfxKey = vfxKey,
            FlagHash = flagKey.GetStableHashCode(),
            Slot = slot,
        });
    }

    /// Flip the flag on the character's owning client; replicates to every client.
    public static void SetActive(Character character, string flagKey, bool active)
    {
        var nview = (character != null) ? character.m_nview : null;
        // Only the owning client may write the ZDO. Calls elsewhere, or with a null or invalid
        // character, are silently ignored.
        if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
        nview.GetZDO().Set(flagKey, active);
    }

    private static EffectList GetEffects(Mapping mapping)
    {
        // Only a successful lookup is cached, so a missing prefab is looked up again on every
        // UpdateVisuals until it appears.
        if (mapping.Effects != null) return mapping.Effects;
        var prefab = VfxRegistry.Get(mapping.VfxKey);
        if (prefab == null)
        {
            // Key valid but no bundle asset is wrapped under it -> nothing will spawn;
            // warn once per key.
            if (_warnedMissingKeys.Add(mapping.VfxKey))
                Plugin.Log.LogWarning($"[TalentHandVfx] No VFX registered for key '{mapping.VfxKey}' — check VfxRegistry/bundle contents.");
            return null;
        }
        // m_attach parents the instances to the hand, so they follow it instead of staying where
        // they spawned.
        mapping.Effects = new EffectList
        {
            m_effectPrefabs = new[]
            {
                new EffectList.EffectData
                {
                    m_prefab = prefab,
                    m_attach = true,
                    m_inheritParentRotation = true,
                },
            },
        };
        return mapping.Effects;
    }

    // Fade out any lights riding along with the effect instances.
    private static void FadeOutLights(GameObject[] instances)
    {
        foreach (var instance in instances)
        {
            if (instance == null) continue;
            // Sets each light's expiry one fade duration past its current time, so it fades out
            // rather than cutting off.
            foreach (var fx in instance.GetComponentsInChildren<LightFlicker>())
                fx.m_ttl = fx.m_time + fx.m_fadeDuration;
        }
    }

    private sealed class Mapping
    {
        public string VfxKey;
        public int FlagHash;
        public HandSlot Slot;
        public EffectList Effects;
    }

    private sealed class Slot { public GameObject[] Instances; }

    private static readonly List<Mapping> _mappings = new List<Mapping>();
    private static readonly HashSet<string> _warnedMissingKeys = new HashSet<string>();
    // Weak-keyed: no explicit cleanup needed when the visual/player goes away; slots are
    // created lazily in the postfix.
    private static readonly ConditionalWeakTable<VisEquipment, Dictionary<Mapping, Slot>> _slots =
        new ConditionalWeakTable<VisEquipment, Dictionary<Mapping, Slot>>();

    [HarmonyPatch(typeof(VisEquipment), "UpdateVisuals")]
    private static class UpdateVisualsPatch
    {
        private static void Postfix(VisEquipment __instance)
        {
            // Effect spawning is client-only; skip on a dedicated server.
            if (_mappings.Count == 0) return;
            if (ZNet.instance != null && ZNet.instance.IsDedicated()) return;

            var nview = __instance.m_nview;
            var zdo = (nview != null) ? nview.GetZDO() : null;
            // A visual with no view or ZDO gets no effects spawned or despawned this pass.
            if (zdo == null) return;

            // One slot table per VisEquipment, so each visible character keeps its own instances
            // per mapping.
            var slotsByMapping = _slots.GetOrCreateValue(__instance);
            foreach (var mapping in _mappings)
            {
                var hand = (mapping.Slot == HandSlot.Right)
                    ? __instance.m_rightHand
                    : __instance.m_leftHand;
                var effects = GetEffects(mapping);
                if (hand == null || effects == null) continue;

                if (!slotsByMapping.TryGetValue(mapping, out var slot))
                {
                    slot = new Slot();
                    slotsByMapping.Add(mapping, slot);
                }
                // The flag replicates, but the visibility setting is local, so hiding hand VFX
                // affects only this client.
                bool active = zdo.GetBool(mapping.FlagHash) && VfxVisibility.IsVisible(VfxCategory.Hand);
                // Must run before the call below, which receives the instance array by ref and may
                // replace it.
                if (!active && slot.Instances != null) FadeOutLights(slot.Instances);
                Character.SetupContinuousEffect(hand, hand.position, active, effects, ref slot.Instances);
            }
        }
    }
}
