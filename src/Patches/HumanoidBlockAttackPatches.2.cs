using HarmonyLib;
using Talents.Bulwark;
using Talents.Shared;

namespace Patches
{
    /// <summary>
    /// Fires when a humanoid blocks an incoming attack
    /// (vanilla Humanoid.BlockAttack). Also the single hook for perfect-parry
    /// reactions: whether the block was a perfect parry is checked once here
    /// and passed on to the talent handlers.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    public static class HumanoidBlockAttackPatches
    {
        // ── Bulwark / Warrior — timing + reaction ──

        static void Prefix(Humanoid __instance, HitData hit, Character attacker)
        {
            // Prefixes run before vanilla block resolution, so handlers can capture state that
            // BlockAttack changes.
            BulwarkBlockChargePatch.OnHumanoidBlockAttackPrefix(__instance);
            Talents.Warrior.Patches.WarriorReflectPatch.OnHumanoidBlockAttackPrefix(__instance, hit, attacker);
        }

        static void Postfix(Humanoid __instance, Character attacker, bool __result)
        {
            // The perfect-parry check runs once, after vanilla has set __result, and every handler
            // gets the same value.
            bool perfect = PatchGuards.WasPerfectParry(__instance, attacker, __result);

            BulwarkBlockChargePatch.OnHumanoidBlockAttackPostfix();
            Talents.Warrior.Patches.WarriorReflectPatch.OnHumanoidBlockAttackPostfix(__instance, perfect);
            Talents.Warrior.Patches.WarriorDisciplinePatch.OnHumanoidBlockAttackPostfix(__instance, attacker, perfect);
            Talents.Warrior.Patches.WarriorRipostePatch.OnHumanoidBlockAttackPostfix(__instance, perfect);
            Talents.Warrior.Patches.WarriorEvenGroundPatch.OnHumanoidBlockAttackPostfix(__instance, perfect);
        }
    }
}
