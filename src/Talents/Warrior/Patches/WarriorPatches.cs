/*
 * Runtime behaviour for the warrior talents, written as static handlers for block, damage,
 * movement and animation hooks. Discipline, Focus, Reflect and Revenge keep their state in static
 * fields tied to the local player, so only one marked target, focus target, stored hit or revenge
 * amount exists at a time. Reflect depends on its block prefix running before its postfix. Even
 * Ground and Hamstring cross between machines through ZDO values: the attacker's ZDO carries the
 * resist steps or hamstring settings, and the patches that apply resistances or own the target
 * read them back. Classes with HarmonyPatch attributes hook themselves, while the others expose
 * methods for callers to attach.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Talents.Warrior.Patches;

// ---------------------------------------------------------------------
// Discipline: a perfect block marks the attacker for a short window.
// The local player's next melee hit on that target within the window
// grants a stamina status effect.
// ---------------------------------------------------------------------
public static class WarriorDisciplinePatch
{
    /// <summary>
    /// A perfect parry at Time.time 10 leaves the rewarding hit open until 13.
    /// </summary>
    private const float WindowDuration = 3.0f;

    /// <summary>
    /// Only one attacker is marked at a time, and each new perfect parry replaces the old mark.
    /// </summary>
    private static Character _markedTarget;
    private static float _windowExpiry;

    private static bool IsMelee(Skills.SkillType skill) => skill == Skills.SkillType.Swords
        || skill == Skills.SkillType.Axes
        || skill == Skills.SkillType.Knives
        || skill == Skills.SkillType.Clubs
        || skill == Skills.SkillType.Polearms
        || skill == Skills.SkillType.Spears
        || skill == Skills.SkillType.Unarmed;

    public static void OnHumanoidBlockAttackPostfix(Humanoid instance, Character attacker, bool perfectParry)
    {
        if (instance is not Player player || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_discipline")) return;
        if (attacker == null) return;
        if (!perfectParry) return;

        _markedTarget = attacker;
        _windowExpiry = Time.time + WindowDuration;
    }

    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        // Unity's implicit bool treats a destroyed character as null, so a mark on a despawned
        // attacker is ignored.
        if (!_markedTarget || instance != _markedTarget) return;
        // An expired mark is only cleared lazily, on the next hit against that target.
        if (Time.time > _windowExpiry) { _markedTarget = null; return; }
        // Non-melee hits leave the mark in place, so a later melee hit inside the window can still
        // claim it.
        if (!IsMelee(hit.m_skill)) return;

        Player player = hit.GetAttacker() as Player;
        if (player == null || player != Player.m_localPlayer) return;

        // Clearing the mark before granting the effect means the reward fires once per perfect
        // parry.
        _markedTarget = null;
        player.GetSEMan().AddStatusEffect(SE_WarriorDisciplineStamina.Hash, true, 0, 0f, -1);
    }
}

// ---------------------------------------------------------------------
// Even Ground: each perfect block adds a stack, up to 5. At full stacks
// the player's hits ease the target's physical resistances toward normal.
// ---------------------------------------------------------------------
public static class WarriorEvenGroundPatch
{
    /// <summary>
    /// This is also the buff's lifetime, and each perfect block re-adds the buff with resetTime
    /// true.
    /// </summary>
    public const float WindowDuration = 15f;
    public const int MaxStacks = 5;

    public static void OnHumanoidBlockAttackPostfix(Humanoid instance, bool perfectParry)
    {
        if (instance is not Player player || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_even_ground")) return;
        if (!perfectParry) return;

        SEMan sem = player.GetSEMan();
        Effects.SE_WarriorEvenGround existing = sem.GetStatusEffect(Effects.SE_WarriorEvenGround.Hash) as Effects.SE_WarriorEvenGround;
        // The count climbs by one per perfect parry and holds at 5, so 4 stacks become 5 and 5
        // stays 5 while the buff is re-added.
        int next = Math.Min((existing != null ? existing.Stacks : 0) + 1, MaxStacks);
        sem.AddStatusEffect(Effects.SE_WarriorEvenGround.Hash, true, next, 0f, -1);

        SyncMaxStacksFlag(player, next);
    }

    /// <summary>
    /// Publishes the resist steps on the player's ZDO only at max stacks and only when the talent
    /// value is above zero, so that WarriorEvenGroundNormalizePatch can read them wherever the
    /// resistance is applied. Every other case removes the key.
    /// </summary>
    internal static void SyncMaxStacksFlag(Player player, int stacks)
    {
        int steps = stacks >= MaxStacks
            ? (int)Core.TalentRuntimeService.GetValue(player, "warrior_even_ground_resist_steps", 0f)
            : 0;
        // A player without a network view or ZDO gets nothing written.
        ZDO zdo = player.m_nview?.GetZDO();
        if (zdo == null) return;
        if (steps > 0) zdo.Set("warrior_even_ground_max_stacks", steps);
        else Core.ZdoValues.ClearInt(zdo, "warrior_even_ground_max_stacks");
    }
}

[HarmonyPatch(typeof(HitData), nameof(HitData.ApplyResistance))]
static class WarriorEvenGroundNormalizePatch
{
    static void Prefix(HitData __instance, ref HitData.DamageModifiers modifiers)
    {
        // Hits with no attacker ZDOID, an unknown ZDO, or a missing or non-positive step count
        // leave the modifiers untouched.
        if (__instance.m_attacker == ZDOID.None) return;
        ZDO attackerZdo = ZDOMan.instance?.GetZDO(__instance.m_attacker);
        int steps = attackerZdo?.GetInt("warrior_even_ground_max_stacks", 0) ?? 0;
        if (steps <= 0) return;

        // Only the three physical damage types are eased, and all other modifiers keep their
        // values.
        modifiers.m_blunt = EaseTowardNormal(modifiers.m_blunt, steps);
        modifiers.m_slash = EaseTowardNormal(modifiers.m_slash, steps);
        modifiers.m_pierce = EaseTowardNormal(modifiers.m_pierce, steps);
    }

    /// <summary>
    /// Moves a resistance down by the given number of tiers and never past Normal. For example,
    /// VeryResistant with 1 step becomes Resistant, and Resistant with 2 steps becomes Normal.
    /// </summary>
    static HitData.DamageModifier EaseTowardNormal(HitData.DamageModifier mod, int steps)
    {
        int tier = mod switch
        {
            HitData.DamageModifier.VeryResistant => 3,
            HitData.DamageModifier.Resistant => 2,
            HitData.DamageModifier.SlightlyResistant => 1,
            _ => 0
        };
        // Weaknesses, immunity and any other non-resistant modifier are returned as they are.
        if (tier == 0) return mod;

        int newTier = tier - steps;
        return newTier switch
        {
            1 => HitData.DamageModifier.SlightlyResistant,
            2 => HitData.DamageModifier.Resistant,
            > 2 => HitData.DamageModifier.VeryResistant,
            _ => HitData.DamageModifier.Normal
        };
    }
}

// ---------------------------------------------------------------------
// Focus: a melee hit on an enemy marks it as focused for 20 seconds.
// Damage taken from the focused enemy is increased; damage from any
// other attacker is reduced.
// ---------------------------------------------------------------------
public static class WarriorFocusPatch
{
    public const float FocusDuration = 20f;

    private static Character _focusedTarget;
    private static float _focusExpiry;

    private static bool IsMelee(Skills.SkillType skill) => skill == Skills.SkillType.Swords
        || skill == Skills.SkillType.Axes
        || skill == Skills.SkillType.Knives
        || skill == Skills.SkillType.Clubs
        || skill == Skills.SkillType.Polearms
        || skill == Skills.SkillType.Spears
        || skill == Skills.SkillType.Unarmed;

    public static void OnWarriorHitTargetPrefix(Character instance, HitData hit)
    {
        // Null targets, players and dead targets are never focused.
        if (instance == null || instance.IsPlayer() || instance.IsDead()) return;
        Player player = hit?.GetAttacker() as Player;
        if (player == null || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_focus")) return;
        if (!IsMelee(hit.m_skill)) return;

        // Every qualifying hit restarts the 20 second timer or moves the focus to the newly hit
        // enemy.
        _focusedTarget = instance;
        _focusExpiry = Time.time + FocusDuration;
    }

    public static void OnPlayerDamagedPrefix(Character instance, HitData hit)
    {
        if (instance is not Player player || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_focus")) return;

        // An expired, dead or missing focus target is cleared here, and no damage change applies
        // until the player lands a new melee hit.
        if (_focusedTarget == null || Time.time > _focusExpiry || _focusedTarget.IsDead())
        {
            _focusedTarget = null;
            return;
        }

        Character attacker = hit?.GetAttacker();
        // Damage with no attacker character is not scaled.
        if (attacker == null) return;

        float pct = Core.TalentRuntimeService.GetValue(player, "warrior_focus_pct", 0f);
        // With a value of 0.1, hits from the focused enemy are scaled by 1.1 and hits from any
        // other attacker by 0.9.
        hit.ApplyModifier(attacker == _focusedTarget ? 1f + pct : 1f - pct);
    }
}

// ---------------------------------------------------------------------
// Hamstring: a melee hit from a player with Hamstring on a staggering
// non-player applies a slow and an armor debuff to it.
// ---------------------------------------------------------------------
[HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
public static class WarriorHamstringPatch
{
    static void Prefix(Character __instance, HitData hit)
    {
        if (hit == null || __instance == null || __instance.m_nview == null) return;
        // The effect is only added on the machine that owns the creature's network view.
        if (!__instance.m_nview.IsOwner()) return;
        if (__instance.IsPlayer() || __instance.IsDead()) return;
        // The target must already be staggering when the hit arrives.
        if (!__instance.IsStaggering()) return;
        if (!Talents.Shared.PatchGuards.IsMeleeWeaponSkill(hit.m_skill)) return;

        Player attacker = hit.GetAttacker() as Player;
        if (attacker == null || attacker.m_nview == null || !attacker.m_nview.IsValid()) return;
        // The talent flag and its strengths are read from the attacker's ZDO rather than from
        // local talent data, using the keys that WarriorTalents registers for syncing.
        ZDO zdo = attacker.m_nview.GetZDO();
        if (zdo == null || !zdo.GetBool("warrior_hamstring", false)) return;

        float speedPct = zdo.GetFloat("warrior_hamstring_speed_pct", 0f);
        float armorPct = zdo.GetFloat("warrior_hamstring_armor_pct", 0f);
        if (speedPct <= 0f && armorPct <= 0f) return;

        // The slow travels as a whole-percent item level and the armor value as the skill level,
        // and SE_Hamstrung.SetLevel decodes both. For example, a speed value of 0.25 becomes item
        // level 25.
        __instance.GetSEMan().AddStatusEffect(
            Effects.SE_Hamstrung.Hash, false,
            (int)(speedPct * 100f), armorPct, -1);
    }
}

// ---------------------------------------------------------------------
// Iron Stride: scales down the equipment movement penalty of the local
// player. Applied as a Postfix on GetEquipmentMovementModifier.
// ---------------------------------------------------------------------
[HarmonyPatch(typeof(Player), nameof(Player.GetEquipmentMovementModifier))]
public static class WarriorIronStridePatch
{
    static void Postfix(Player __instance, ref float __result)
    {
        if (__instance != Player.m_localPlayer) return;
        if (__result >= 0f) return; // no penalty
        if (!Core.TalentRuntimeService.HasTalent(__instance, "warrior_iron_stride")) return;
        Core.TalentRuntime runtime = Core.TalentRuntimeService.Get(__instance);
        // A missing runtime counts as no bonus.
        float bonus = runtime?.Cache.GetFloat("warrior_iron_stride_pct", 0f) ?? 0f;
        // The penalty is negative, so a negative bonus shrinks it: -0.2 with a bonus of -0.15
        // becomes -0.2 × 0.85 = -0.17.
        __result = __result * (1f + bonus);
    }
}

// ---------------------------------------------------------------------
// Master at Arms: polearm and spear hits that deal pierce damage apply
// an impale status effect to the target, scaled by the pierce damage.
// ---------------------------------------------------------------------
public static class WarriorMasterAtArmsPatch
{
    public static void OnCharacterDamagePostfix(Character instance, HitData hit)
    {
        // The type pattern also rejects a null hit.
        if (hit?.m_skill is not (Skills.SkillType.Polearms or Skills.SkillType.Spears)) return;

        if (hit.GetAttacker() is not Player player || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_master_at_arms")) return;
        if (instance == null || instance.IsPlayer() || instance.IsDead()) return;
        if (hit.m_damage.m_pierce <= 0f) return;

        float impalePct = Core.TalentRuntimeService.GetValue(player, "warrior_master_at_arms_impale_pct", 0f);
        // The pierce share becomes the impale effect's item level, so 80 pierce at 0.15 gives
        // round(80 × 0.15 / 4) = 3.
        int impaleDamage = Mathf.RoundToInt(hit.m_damage.m_pierce * impalePct / 4f);

        SEMan seman = instance.GetSEMan();
        seman.AddStatusEffect(Effects.SE_WarriorImpale.Hash, true, impaleDamage, 0f, -1);
    }
}

// ---------------------------------------------------------------------
// Reflect: on perfect block, redirect a portion of the blocked hit's
// physical damage back at the attacker.
// ---------------------------------------------------------------------
public static class WarriorReflectPatch
{
    /// <summary>
    /// Hold copies of the hit and the attacker between the block prefix and postfix, tracking one
    /// block at a time.
    /// </summary>
    private static HitData _storedHit;
    private static Character _storedAttacker;

    public static void OnHumanoidBlockAttackPrefix(Humanoid instance, HitData hit, Character attacker)
    {
        // Cleared on every block, so a hit stored by an earlier block can never be reflected by a
        // later one.
        _storedHit = null;
        _storedAttacker = null;

        if (instance is not Player player || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_reflect")) return;
        if (hit == null) return;

        // The copies are taken before blocking runs, so later changes to the original hit during
        // the block do not reach them.
        _storedHit = hit.Clone();
        _storedHit.m_damage = hit.m_damage.Clone();
        _storedAttacker = attacker;
    }

    public static void OnHumanoidBlockAttackPostfix(Humanoid instance, bool perfectParry)
    {
        HitData hit = _storedHit;
        Character attacker = _storedAttacker;
        // The stored hit is consumed before any check, so each stored hit is used at most once.
        _storedHit = null;
        _storedAttacker = null;

        if (hit == null || attacker == null || attacker.IsDead()) return;
        if (instance is not Player player || player != Player.m_localPlayer) return;
        // Reflect fires only on a perfect parry.
        if (!perfectParry) return;

        float pct = Core.TalentRuntimeService.GetValue(player, "warrior_reflect_pct", 0f);
        if (pct <= 0f) return;

        ApplyReflect(player, attacker, hit, pct);
    }

    private static void ApplyReflect(Player player, Character attacker, HitData originalHit, float reflectPct)
    {
        // Only physical damage is carried over, scaled by the reflect value.
        HitData.DamageTypes payload = Shared.ProcHits.ClonePhysicalOnly(originalHit, reflectPct);
        if (payload.GetTotalDamage() <= 0f) return;

        Vector3 pushDir = attacker.transform.position - player.transform.position;
        // Falls back to world forward when the two characters nearly overlap, which avoids
        // normalizing a near-zero vector.
        pushDir = pushDir.sqrMagnitude > 0.001f ? pushDir.normalized : Vector3.forward;

        HitData hit = Shared.ProcHits.NewProcHit(attacker.GetCenterPoint(), player);
        hit.m_damage = payload;
        hit.m_dir = pushDir;
        hit.m_ranged = false;
        // With no skill set, the skill checks in Discipline, Focus and Master at Arms do not match
        // the reflected hit.
        hit.m_skill = Skills.SkillType.None;

        attacker.Damage(hit);
    }
}

// ---------------------------------------------------------------------
// Revenge: taking damage activates a short "revenge ready" effect. The
// next hit on a non-player adds blunt damage based on the damage received.
// ---------------------------------------------------------------------
public static class WarriorRevengePatch
{
    public const float RevengeWindow = 2.5f;

    private static readonly int ReadyHash = Effects.SE_WarriorRevengeReady.Hash;
    /// <summary>
    /// Holds only the latest incoming hit's total, not a sum, because each new damaging hit
    /// overwrites it.
    /// </summary>
    private static float _receivedDamage;

    public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit)
    {
        if (instance != Player.m_localPlayer) return;
        Core.TalentRuntime runtime = Core.TalentRuntimeService.GetCached(instance as Player);
        if (runtime == null || !runtime.Cache.HasFlag("warrior_revenge")) return;
        float totalIncoming = hit.m_damage.GetTotalDamage();
        if (totalIncoming <= 0f) return;

        _receivedDamage = totalIncoming;
        // Re-adding the effect with resetTime true restarts the ready window on every damaging
        // hit.
        instance.GetSEMan().AddStatusEffect(ReadyHash, true, 0, 0f, -1);
    }

    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        Player player = Player.m_localPlayer;
        if (player == null || !player.GetSEMan().HaveStatusEffect(ReadyHash)) return;
        if (hit.GetAttacker() != player) return;
        if (instance.IsPlayer()) return;
        Core.TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("warrior_revenge")) return;
        float revengePct = runtime.Cache.GetFloat("warrior_revenge_dmg_pct", 0f);
        if (revengePct <= 0f) return;

        // Taking 40 damage with a value of 0.5 adds 20 blunt damage to the next hit on a
        // non-player.
        hit.m_damage.m_blunt += _receivedDamage * revengePct;
        _receivedDamage = 0f;
        // Removing the ready effect limits the bonus to one hit per activation.
        player.GetSEMan().RemoveStatusEffect(ReadyHash, true);
    }
}

// ---------------------------------------------------------------------
// Riposte: a perfect parry with the left-hand item grants a buff that
// speeds up the player's attack animations.
// ---------------------------------------------------------------------
public static class WarriorRipostePatch
{
    public static void Register()
    {
        // Hooks the speed callback into the animation speed chain, with 400 as its order argument.
        AnimationSpeedManager.Add(AdjustRiposteSpeed, 400);
    }

    private static double AdjustRiposteSpeed(Character character, double speed)
    {
        if (character != Player.m_localPlayer) return speed;

        Player player = (Player)character;
        // The bonus affects only attack animations, and only while the Riposte effect is present.
        if (!player.InAttack()) return speed;

        Effects.SE_WarriorRiposte stacked = player.GetSEMan().GetStatusEffect(Effects.SE_WarriorRiposte.Hash) as Effects.SE_WarriorRiposte;
        if (stacked == null) return speed;

        return speed * stacked.AttackSpeedBonus;
    }

    public static void OnHumanoidBlockAttackPostfix(Humanoid instance, bool perfectParry)
    {
        if (instance is not Player player || player != Player.m_localPlayer) return;
        if (!Core.TalentRuntimeService.HasTalent(player, "warrior_riposte")) return;

        // A parry counts only when the active blocker is the left-hand item.
        if (instance.GetCurrentBlocker() != instance.GetLeftItem()) return;
        if (!perfectParry) return;

        player.GetSEMan().AddStatusEffect(Effects.SE_WarriorRiposte.Hash, true, 0, 0f, -1);
    }
}
