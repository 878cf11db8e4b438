/*
 * Routes Humanoid.BlockAttack through parry-power and talent hooks. The prefixes run before the
 * block is resolved. The postfix derives the perfect-parry and timed-tower-block flags from
 * PatchGuards using __result, the original method's return value, and passes them to the handlers.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Humanoid), "BlockAttack")]
public static class HumanoidBlockAttackPatches
{
    private static void Prefix(Humanoid __instance, HitData hit, Character attacker)
    {
        // ParryBlockPower runs before the talent prefixes, which gives it first access to the hit.
        Balance.ParryBlockPower.OnHumanoidBlockAttackPrefix(__instance, hit);
        Talents.Bulwark.BulwarkBlockChargePatch.OnHumanoidBlockAttackPrefix(__instance);
        Talents.Warrior.Patches.WarriorReflectPatch.OnHumanoidBlockAttackPrefix(__instance, hit, attacker);
        Talents.Warrior.Patches.WarriorDurabilityPatch.OnHumanoidBlockAttackPrefix(__instance);
    }

    private static void Postfix(Humanoid __instance, HitData hit, Character attacker, bool __result)
    {
        // Both flags are computed once into locals, so every handler below receives the same
        // values whatever earlier handlers change.
        bool perfectParry = Talents.Shared.PatchGuards.WasPerfectParry(__instance, attacker, __result);
        bool timedTowerBlock = Talents.Shared.PatchGuards.WasTimedTowerBlock(__instance, attacker, __result);

        Balance.ParryBlockPower.OnHumanoidBlockAttackPostfix(__instance, hit, perfectParry);
        Talents.Bulwark.BulwarkBlockChargePatch.OnHumanoidBlockAttackPostfix();
        Talents.Bulwark.BulwarkBattleHardenedPatch.OnHumanoidBlockAttackPostfix(__instance, hit, timedTowerBlock);
        Talents.Warrior.Patches.WarriorReflectPatch.OnHumanoidBlockAttackPostfix(__instance, perfectParry);
        Talents.Warrior.Patches.WarriorDisciplinePatch.OnHumanoidBlockAttackPostfix(__instance, attacker, perfectParry);
        Talents.Warrior.Patches.WarriorRipostePatch.OnHumanoidBlockAttackPostfix(__instance, perfectParry);
        Talents.Warrior.Patches.WarriorEvenGroundPatch.OnHumanoidBlockAttackPostfix(__instance, perfectParry);
        Talents.Warrior.Patches.WarriorDurabilityPatch.OnHumanoidBlockAttackPostfix(__instance);
    }
}
