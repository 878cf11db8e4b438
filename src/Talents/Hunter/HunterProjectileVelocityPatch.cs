using System.Runtime.CompilerServices;
using HarmonyLib;
using Core;
using UnityEngine;
using Talents.Shared;

namespace Talents.Hunter;

// Projectile Velocity. Scales the attack's projectile velocity range
// by the talent value for the duration of FireProjectileBurst, then
// restores the original values.
[HarmonyPatch(typeof(Attack), nameof(Attack.FireProjectileBurst))]
public static class HunterProjectileVelocityPatch
{
    // Per-call save + restore pattern: the original velocities travel in
    // the Harmony State object from Prefix to Postfix rather than a shared
    // static field.
    private static void Prefix(Attack __instance, out State __state)
    {
        // The default State has Applied false, so Postfix leaves the attack untouched.
        __state = default;
        if (__instance.m_character is not Player player || player != Player.m_localPlayer) return;
        if (__instance.m_weapon == null) return;

        var runtime = TalentRuntimeService.GetCached(player);
        float pct = runtime?.Cache.GetFloat("projectile_velocity_pct", 0f) ?? 0f;
        if (pct <= 0f) return;

        __state = new State
        {
            Applied = true,
            Velocity = __instance.m_projectileVel,
            VelocityMin = __instance.m_projectileVelMin
        };

        // With 0.25 a velocity of 60 becomes 75, and the minimum velocity scales by the same
        // factor.
        float scale = 1f + pct;
        __instance.m_projectileVel *= scale;
        __instance.m_projectileVelMin *= scale;
    }

    private static void Postfix(Attack __instance, State __state)
    {
        // Restoring after the burst keeps the attack's fields unscaled, so the next burst never
        // compounds the scale.
        if (!__state.Applied) return;
        __instance.m_projectileVel = __state.Velocity;
        __instance.m_projectileVelMin = __state.VelocityMin;
    }

    // Plain struct threaded from Prefix to Postfix through Harmony's
    // `out State __state` slot. Applied=false keeps the common path a
    // single check + early return.
    public struct State
    {
        public bool Applied;
        public float Velocity;
        public float VelocityMin;
    }
}
