using System;
using System.Runtime.CompilerServices;
using Core;
using HarmonyLib;
using SkillsReworked.Api;
using UnityEngine;

namespace Talents.Shared;

// Damage talents: percent bonuses on the local player's outgoing hits, split into physical,
// elemental and other slices, and remembered per hit so later bonuses can be rescaled
// against what is already in it.
public static class DamagePot
{
    /// <summary>
    /// Percent bonuses booked per slice. Physical 0.3 means physical damage was already multiplied
    /// by 1.3.
    /// </summary>
    internal sealed class Attack
    {
        public float Physical;
        public float Elemental;
        public float Other;
    }

    // The bonuses already applied to a hit, keyed on the HitData.
    private static readonly ConditionalWeakTable<HitData, Attack> Attacks = new();

    /// <summary>
    /// Context for hits dealt inside a projectile or Aoe OnHit: the attack bonuses booked on the
    /// originating HitData, an extra per-shot bonus, and the launch point.
    /// </summary>
    internal sealed class Landing
    {
        public Attack Attack;
        public float Bonus;
        public Vector3? From;
    }

    private sealed class Origin
    {
        public Vector3 Point;
    }

    // Where each of the local player's projectiles was launched from.
    private static readonly ConditionalWeakTable<Projectile, Origin> Origins = new();

    // The landing in progress. Nested landings save the outer one and restore it when they
    // are done.
    private static Landing _landing;

    // The extra bonus listeners added to the current hit before ApplyHit reads it.
    private static float _hitBonus;

    public static void Register() => SE_TalentPassives.RegisterAttack(OnAttack);

    private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hit)
    {
        if (character is Player player && player == Player.m_localPlayer) ApplyAttack(player, skill, hit);
    }

    private static void ApplyAttack(Player player, Skills.SkillType skill, HitData hit)
    {
        // These sources count toward every slice, physical and elemental included.
        var other = Talents.Bulwark.Effects.BulwarksEdgeEffect.AttackBonus(player)
            + Talents.Hunter.Effects.DeadeyeEffect.AttackBonus(player, skill)
            + Talents.Warrior.Effects.MasterAtArmsEffect.AttackBonus(player, skill)
            + Valkyrie.SE_ValkyrieFeint.TryConsume(player, skill)
            + Valkyrie.ValkyrieLethalPatienceEffect.TryConsume(player)
            + Valkyrie.ValkyriePeakConditionEffect.AttackBonus(player)
            + Berserker.Patches.BerserkerRampagePatch.AttackBonus(player);

        // Example: other 0.1 and phys_dmg_pct 0.2 scale physical by 1.3, and other damage by 1.1.
        var physical = other + TalentRuntimeService.GetValue(player, "phys_dmg_pct", 0f);
        var elemental = other + TalentRuntimeService.GetValue(player, "elemental_dmg_pct", 0f);
        // Nothing is booked then, and ApplyHit treats the hit as having no bonus in it.
        if (physical == 0f && elemental == 0f && other == 0f) return;

        Scale(ref hit.m_damage, 1f + physical, 1f + elemental, 1f + other);
        // ConditionalWeakTable.Add throws on an existing key, so any earlier booking on a reused
        // HitData is dropped first.
        Attacks.Remove(hit);
        Attacks.Add(hit, new() { Physical = physical, Elemental = elemental, Other = other });
    }

    // Carries the bonuses booked on one hit over to another.
    public static void CopyAttack(HitData from, HitData to)
    {
        if (from == null || to == null || !Attacks.TryGetValue(from, out var attack)) return;

        Attacks.Remove(to);
        Attacks.Add(to, attack);
    }

    public static Vector3? ShotFrom => _landing?.From;

    /// <summary>
    /// Order per hit: BeginHit, any number of AddHitBonus calls, then ApplyHit.
    /// </summary>
    public static void BeginHit() => _hitBonus = 0f;
    public static void AddHitBonus(float bonus) => _hitBonus += bonus;

    // Applies the extra bonus on top of the bonuses already in the hit, each slice rescaled
    // against its own share.
    public static void ApplyHit(HitData hit)
    {
        var bonus = _hitBonus + (_landing?.Bonus ?? 0f);
        // Cleared here as well, so a bonus never leaks into the next hit.
        _hitBonus = 0f;

        if (bonus == 0f) return;

        // The hit's own booking comes first; failing that, the booking of the projectile or Aoe
        // being landed.
        var isAttack = Attacks.TryGetValue(hit, out var attack);
        var landing = isAttack ? attack : _landing?.Attack;

        var physical = landing?.Physical ?? 0f;
        var elemental = landing?.Elemental ?? 0f;
        var other = landing?.Other ?? 0f;

        // Rescaling makes bonuses add instead of compound. Example: physical 0.3 and bonus 0.2
        // scale by 1.5 / 1.3 ≈ 1.154, for 1.5 times base in total. With no booking, each factor is
        // just 1 + bonus.
        Scale(ref hit.m_damage, (1f + physical + bonus) / (1f + physical), (1f + elemental + bonus) / (1f + elemental), (1f + other + bonus) / (1f + other));
    }

    /// <summary>
    /// Chop and pickaxe count as physical; untyped damage and spirit fall under other.
    /// </summary>
    private static void Scale(ref HitData.DamageTypes damage, float physical, float elemental, float other)
    {
        damage.m_blunt *= physical;
        damage.m_slash *= physical;
        damage.m_pierce *= physical;
        damage.m_chop *= physical;
        damage.m_pickaxe *= physical;

        damage.m_fire *= elemental;
        damage.m_frost *= elemental;
        damage.m_lightning *= elemental;
        damage.m_poison *= elemental;

        damage.m_damage *= other;
        damage.m_spirit *= other;
    }

    private static Landing Land(HitData attackHit, float bonus, Vector3? from = null)
    {
        // An unbooked or missing hit lands with no attack bonuses.
        if (attackHit == null || !Attacks.TryGetValue(attackHit, out var attack)) attack = null;

        // Null when there is nothing to carry, so ShotFrom and ApplyHit see no landing at all.
        return attack == null && bonus == 0f && from == null ? null : new() { Attack = attack, Bonus = bonus, From = from };
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    static class ProjectileLanding
    {
        static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint, out Landing __state)
        {
            // Saves the outer landing before replacing it; Finalizer puts it back.
            __state = _landing;

            var distance = Talents.Hunter.HunterHawkEyeDistanceBonus.Consume(__instance, collider, hitPoint, out var server);

            // A distance bonus that is not handled by the server goes straight into the
            // projectile's damage.
            if (!server && distance > 0f)
            {
                // Applied to the projectile once and then zeroed, so ApplyHit does not add it a
                // second time.
                __instance.m_damage.Modify(1f + distance);
                distance = 0f;
            }

            // The launch point exists only for projectiles the local player set up.
            _landing = Land(__instance.m_originalHitData, distance, Origins.TryGetValue(__instance, out var origin) ? origin.Point : null);
        }

        // Restores the outer landing, also when OnHit throws.
        static Exception Finalizer(Exception __exception, Landing __state)
        {
            _landing = __state;
            return __exception;
        }
    }

    // Remembers where the local player's projectiles were launched from.
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    static class ProjectileLaunch
    {
        static void Postfix(Projectile __instance, Character owner)
        {
            if (owner is not Player player || player != Player.m_localPlayer) return;

            // Remove before Add, because Add throws on a projectile already recorded. The point is
            // its position at Setup.
            Origins.Remove(__instance);
            Origins.Add(__instance, new() { Point = __instance.transform.position });
        }
    }

    // AOEs book the same way and carry no per-shot bonus. The outer landing is saved and
    // replaced rather than inherited.
    [HarmonyPatch(typeof(Aoe), nameof(Aoe.OnHit))]
    static class AoeLanding
    {
        static void Prefix(Aoe __instance, out Landing __state)
        {
            __state = _landing;
            // No launch point, so ShotFrom is null during Aoe hits, even inside a projectile's
            // landing.
            _landing = Land(__instance.m_hitData, 0f);
        }

        static Exception Finalizer(Exception __exception, Landing __state)
        {
            _landing = __state;
            return __exception;
        }
    }
}
