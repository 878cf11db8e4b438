/*
 * Adjusts the player's total food hp, stamina and eitr through ref outputs. Ironclad runs second,
 * so it sees the hp as adjusted by the first handler.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Player), "GetTotalFoodValue")]
public static class PlayerGetTotalFoodValuePatches
{
    private static void Postfix(Player __instance, ref float hp, ref float stamina, ref float eitr)
    {
        Talents.Shared.MinorStatPatches.OnPlayerGetTotalFoodValuePostfix(__instance, ref hp, ref stamina, ref eitr);
        Talents.Bulwark.BulwarkIroncladPatch.OnPlayerGetTotalFoodValuePostfix(__instance, ref hp);
    }
}
