using HarmonyLib;
using Integration;
using Talents.Bulwark;
using Talents.Hunter.Effects;

namespace Patches
{
    /// <summary>
    /// Patches the player update method to handle various game events and monitors.
    /// </summary>
    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    public static class PlayerUpdatePatches
    {
        static void Prefix(Player __instance)
        {
            // Takes shield charge input before vanilla Update processes it.
            BulwarkShieldChargePatch.OnShieldChargeInputPrefix(__instance);
        }

        /// <summary>
        /// Runs talent effects, passives and the enemy health bar status icons after every player update.
        /// </summary>
        /// <param name="__instance">Player instance.</param>
        static void Postfix(Player __instance)
        {
            BulwarkImmolationPatch.OnPlayerUpdatePostfix(__instance);
            BulwarkBattleHardenedPatch.OnPlayerUpdatePostfix(__instance);
            BulwarkWardenPatch.OnPlayerUpdatePostfix(__instance);
            BulwarkShieldChargePatch.OnShieldChargeInputPostfix(__instance);
            BulwarkShieldChargePatch.OnShieldChargeLookPostfix(__instance);
            TalentPassivesHeartbeatPatch.OnPlayerUpdatePostfix(__instance);
            // Tick returns at once for any player other than the local one.
            EnemyHudStatusEffectsPatch.Tick(__instance);
            ExplosiveShotToggleEffect.OnPlayerUpdatePostfix(__instance);
        }
    }
}
