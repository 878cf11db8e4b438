using HarmonyLib;
using Core;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter;

/// <summary>
/// Hawk Eye FOV zoom toggle. The toggle key switches the zoom while the local
/// player holds a bow or crossbow; swapping to any other weapon turns it off.
///
/// The zoom amount comes from the talent cache; the FOV eases in and out at
/// fixed speeds.
/// </summary>
[HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateCamera))]
public static class HunterHawkEyePatch
{
    private static float _currentZoom; // current FOV reduction (0 = normal, positive = zoomed)
    private static bool _zoomEnabled;

    // Cached from runtime cache - refreshed on version change
    private static float _zoomFov = 30f; // FOV reduction in degrees
    private static bool _hawkEyeActive;
    /// <summary>
    /// -1 never matches a real version, so the first frame with a runtime always refreshes.
    /// </summary>
    private static int _cacheVersion = -1; // sentinel: forces refresh on first frame

    // Lerp speeds
    private const float ZoomInSpeed = 20f;
    private const float ZoomOutSpeed = 15f;

    private static void Postfix(GameCamera __instance, float dt)
    {
        if (__instance == null || Player.m_localPlayer == null) return;

        var player = Player.m_localPlayer;
        var runtime = TalentRuntimeService.GetCached(player);

        // Refresh cached talent state only when cache version changes
        if (runtime != null && runtime.CacheVersion != _cacheVersion)
        {
            _hawkEyeActive = runtime.Cache.HasFlag("hunter_hawk_eye");
            // The cache value is negated. Only a positive result can ever narrow the view, because
            // the FOV is written only while _currentZoom is above zero.
            _zoomFov = -runtime.Cache.GetFloat("hunter_hawk_eye_zoom_fov", 0f);
            _cacheVersion = runtime.CacheVersion;
        }

        // Returns early when nothing is zoomed or toggled and the talent is absent, skipping
        // weapon lookups every frame.
        if (_currentZoom == 0f && !_zoomEnabled && !_hawkEyeActive) return;

        // Toggle detection - edge-triggered key check, only while a bow or
        // crossbow is wielded.
        if (_hawkEyeActive && PatchGuards.TalentKeyDown(player, Integration.KeyBindings.HunterHawkEyeToggle))
        {
            var weapon = player.GetCurrentWeapon();
            if (weapon?.m_shared != null
                && (weapon.m_shared.m_skillType == Skills.SkillType.Bows
                    || weapon.m_shared.m_skillType == Skills.SkillType.Crossbows))
            {
                // The key only flips the toggle while a bow or crossbow is in hand. Pressing it
                // with other weapons does nothing.
                _zoomEnabled = !_zoomEnabled;
            }
        }

        float targetZoom = 0f;
        if (_zoomEnabled && _hawkEyeActive)
        {
            // Only apply zoom when wielding a bow or crossbow. Otherwise
            // turn zoom off.
            var weapon = player.GetCurrentWeapon();
            bool rangedWeapon = weapon?.m_shared != null
                && (weapon.m_shared.m_skillType == Skills.SkillType.Bows
                    || weapon.m_shared.m_skillType == Skills.SkillType.Crossbows);
            if (rangedWeapon)
            {
                targetZoom = _zoomFov;
            }
            else
            {
                // Swapped to melee/etc - clear the toggle so zoom doesn't
                // re-engage when they pick up a ranged weapon again.
                _zoomEnabled = false;
            }
        }

        // Smooth transition
        float lerpSpeed = targetZoom > _currentZoom ? ZoomInSpeed : ZoomOutSpeed;
        // Speeds are in degrees per second. A 30 degree zoom takes 1.5 s to ease in at 20 and 2 s
        // to ease out at 15.
        _currentZoom = Mathf.MoveTowards(_currentZoom, targetZoom, lerpSpeed * dt);

        // Apply FOV reduction
        if (_currentZoom > 0f)
        {
            // Written after the game's own camera update. For example, an m_fov of 65 with a 30
            // degree zoom gives 35. Once the zoom is back at zero nothing is written, and the
            // game's FOV stands.
            float finalFov = __instance.m_fov - _currentZoom;
            if (__instance.m_camera != null)
                __instance.m_camera.fieldOfView = finalFov;
            if (__instance.m_skyCamera != null)
                __instance.m_skyCamera.fieldOfView = finalFov;
        }
    }
}
