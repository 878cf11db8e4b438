using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Berserker.Patches;

/// <summary>
/// Patches the ApplyPushback(Vector3, float) overload so the local player takes less knockback. The
/// push force is scaled by 1 - resistPct; for example, 0.4 leaves 60% of it.
/// </summary>
[HarmonyPatch(typeof(Character), "ApplyPushback", new[] { typeof(Vector3), typeof(float) })]
public static class BerserkerRootedPatch {
    private static void Prefix(Character __instance, ref float pushForce) {
        if (__instance is not Player player) return;
        if (player != Player.m_localPlayer) return;

        TalentRuntime? runtime = Core.TalentRuntimeService.GetCached(player);
        if (runtime == null) return;

        float resistPct = runtime.Cache.GetFloat("berserker_tether_knockback_resist_pct", 0f);
        if (resistPct <= 0f) return;

        pushForce *= 1f - resistPct;
    }
}
