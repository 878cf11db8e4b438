/*
 * Runs as a Harmony prefix on Character.RPC_Damage, so both cuts change the HitData before the
 * game applies it, and only for the local player with a talent cache. The ranged cut scales the
 * whole hit first, and the elemental cut then multiplies on top: with 0.3 and 0.25, unresisted
 * fire ends at 0.7 × 0.75 of its value.
 */
using Core;
using HarmonyLib;
using UnityEngine;

namespace Talents.Shared;

// Defense talents on damage the local player takes: a cut on direct ranged hits, and a
// capped cut on each elemental type the player does not already resist.
[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
public static class IncomingDefensePatch
{
    private const float ElementalCap = 0.25f;

    static void Prefix(Character __instance, HitData hit)
    {
        if (__instance != Player.m_localPlayer) return;

        var cache = TalentRuntimeService.GetCached(__instance as Player)?.Cache;
        if (cache == null) return;

        var projectile = cache.GetFloat("projectile_defense_pct", 0f);
        // A ranged hit with no radius counts as a direct shot, so area hits are left alone;
        // Clamp01 keeps the factor between 0 and 1, so 0.3 gives 0.7.
        if (projectile > 0f && hit.m_ranged && hit.m_radius <= 0f) hit.ApplyModifier(1f - Mathf.Clamp01(projectile));

        // The cache holds this value negated: -0.4 becomes 0.4 and is capped to 0.25, giving a
        // factor of 0.75; a zero or positive stored value ends here.
        var elemental = Mathf.Min(ElementalCap, -cache.GetFloat("elemental_defense_pct", 0f));
        if (elemental <= 0f) return;

        var modifiers = __instance.GetDamageModifiers(null);
        var factor = 1f - elemental;
        if (Unresisted(modifiers, HitData.DamageType.Fire)) hit.m_damage.m_fire *= factor;
        if (Unresisted(modifiers, HitData.DamageType.Frost)) hit.m_damage.m_frost *= factor;
        if (Unresisted(modifiers, HitData.DamageType.Poison)) hit.m_damage.m_poison *= factor;
        if (Unresisted(modifiers, HitData.DamageType.Lightning)) hit.m_damage.m_lightning *= factor;
    }

    /// <summary>
    /// Only Normal and the weak modifiers count as unresisted; every other modifier returns false
    /// and that element keeps its full damage.
    /// </summary>
    private static bool Unresisted(HitData.DamageModifiers mods, HitData.DamageType type)
    {
        switch (mods.GetModifier(type))
        {
            case HitData.DamageModifier.Normal:
            case HitData.DamageModifier.Weak:
            case HitData.DamageModifier.VeryWeak:
            case HitData.DamageModifier.SlightlyWeak:
                return true;
        }

        return false;
    }
}
