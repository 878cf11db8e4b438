using HarmonyLib;
using Core;
using UnityEngine;
using Integration;
using Talents.Shared;

namespace Talents.Hunter;

// Quickshot. Holding the release key forces the archer to release
// once the draw reaches full. Bow only. Applies the local-player runtime
// gate so non-talent archers pay zero overhead.
[HarmonyPatch(typeof(Player), nameof(Player.PlayerAttackInput))]
public static class HunterQuickshotPatch
{
    // After an auto-release, m_attackHold keeps being forced off for a
    // short window so the still-held attack input cannot re-engage the
    // draw right away.
    private const float ReleaseHoldTime = 0.3f;

    /// <summary>
    /// A single static timestamp, because only the local player passes the guard.
    /// </summary>
    private static float _forceReleaseUntil;

    private static void Prefix(Player __instance)
    {
        // Uses Unity's overloaded bool check, which also catches a destroyed player.
        if (!__instance || __instance != Player.m_localPlayer) return;

        var runtime = TalentRuntimeService.Get(__instance);
        if (runtime == null || !runtime.Cache.HasFlag("quickshot")) return;

        var weapon = __instance.GetCurrentWeapon();
        if (weapon?.m_shared?.m_attack == null) return;

        // Whitelist bow only.
        if (weapon.m_shared.m_skillType != Skills.SkillType.Bows) return;

        // The window check comes before the key check, so the hold stays forced off for 0.3 s even
        // after the key is let go.
        if (Time.time < _forceReleaseUntil)
        {
            __instance.m_attackHold = false;
            return;
        }

        if (!PatchGuards.TalentKeyHeld(__instance, KeyBindings.HunterQuickshotRelease)) return;
        // Releases only at full draw. Any partial draw keeps drawing.
        if (__instance.GetAttackDrawPercentage() < 1f) return;

        __instance.m_attackHold = false;
        _forceReleaseUntil = Time.time + ReleaseHoldTime;
    }
}
