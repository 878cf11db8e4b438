/*
 * Turns a local player's bow or crossbow shot into a bomb carrier. When the toggle is on and the
 * talent is held, the Setup postfix takes a bomb, finds its explosion prefab and records both
 * against the projectile in a weak table. The OnHit postfix takes that record once, removes it,
 * and detonates the bomb at the hit point. A successful Quiver Economy roll passes false to the
 * bomb call.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using Core;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter;

[HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
public static class HunterExplosiveShotPatch
{
    /// <summary>
    /// Pairs the explosion prefab with the bomb item it came from.
    /// </summary>
    internal class MarkedExplosion
    {
        public GameObject Prefab;
        public ItemDrop.ItemData Bomb;
    }

    // Projectiles marked here will detonate on OnHit with their bomb's
    // explosion prefab. Cleared after detonation.
    internal static readonly ConditionalWeakTable<Projectile, HunterExplosiveShotPatch.MarkedExplosion> MarkedForExplosion = new();

    private static void Postfix(Projectile __instance, Character owner, HitData hitData, ItemDrop.ItemData item)
    {
        if (__instance == null || hitData == null) return;
        if (owner is not Player player || player != Player.m_localPlayer) return;
        if (!Talents.Hunter.Effects.ExplosiveShotToggleEffect.Enabled) return;
        if (item?.m_shared?.m_skillType != Skills.SkillType.Bows
         && item?.m_shared?.m_skillType != Skills.SkillType.Crossbows) return;

        if (!TalentRuntimeService.HasTalent(player, "hunter_explosive_shot")) return;

        var bomb = BombHelper.TryConsumeBomb(player, !HunterQuiverEconomy.TryRollSave(player));
        if (bomb == null) return;

        if (!BombHelper.TryGetExplosionPrefab(bomb, out var prefab)) return;

        // ConditionalWeakTable.Add throws on an existing key, so any earlier record for this
        // projectile is removed first.
        MarkedForExplosion.Remove(__instance);
        MarkedForExplosion.Add(__instance, new HunterExplosiveShotPatch.MarkedExplosion { Prefab = prefab, Bomb = bomb });
    }
}

// ---------------------------------------------------------------------------
// Hit handler
//  - Detonates marked projectile's bomb explosion with damage multiplier
// ---------------------------------------------------------------------------

[HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
public static class HunterExplosiveShotDetonatePatch
{
    private static void Postfix(Projectile __instance, Vector3 hitPoint)
    {
        if (__instance == null) return;
        if (!HunterExplosiveShotPatch.MarkedForExplosion.TryGetValue(__instance, out var marked)) return;

        // Remove marking so subsequent hits don't detonate again
        HunterExplosiveShotPatch.MarkedForExplosion.Remove(__instance);

        float dmgMul = TalentRuntimeService.GetValue(Player.m_localPlayer, "hunter_explosive_shot_damage_pct", 0f);
        // A talent value of zero or below falls back to a multiplier of 1, while a value such as
        // 0.5 is passed through as is.
        BombHelper.Explode(marked.Prefab, marked.Bomb, hitPoint, dmgMul > 0f ? dmgMul : 1f);
    }
}
