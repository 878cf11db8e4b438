using HarmonyLib;
using Talents.Bulwark;
using Talents.Shared;

namespace Patches
{
    /// <summary>
    /// Allow modification of the total food values. 
    /// A wide, existing hook for that type of modifications in the game.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.GetTotalFoodValue))]
    public static class PlayerGetTotalFoodValuePatches
    {
        /// <summary>
        /// Modify food values on getting total food call.
        /// </summary>
        /// <param name="__instance">Players' instance.</param>
        /// <param name="hp">Health points, changed by reference.</param>
        /// <param name="stamina">Stamina points, changed by reference.</param>
        static void Postfix(Player __instance, ref float hp, ref float stamina)
        {
            // The general stat handler runs before the Bulwark handler, so the Bulwark handler
            // sees hp already changed by it.
            MinorStatPatches.OnPlayerGetTotalFoodValuePostfix(__instance, ref hp, ref stamina);
            BulwarkIroncladPatch.OnPlayerGetTotalFoodValuePostfix(__instance, ref hp);
        }
    }
}
