/*
 * Rescales the player health bar by the configured pixels per 25 health, measured against
 * vanilla's 32.
 */
using HarmonyLib;
using Integration;

namespace Patches
{
    [HarmonyPatch(typeof(Hud), nameof(Hud.SetHealthBarSize))]
    static class PlayerHealthBarSizePatch
    {
        const float VanillaPixelsPer25Health = 32f;

        static void Prefix(ref float size)
        {
            // For example, a setting of 48 multiplies the size by 1.5.
            size *= PlayerHealthBarScaling.PixelsPer25Health.Value / VanillaPixelsPer25Health;
        }
    }
}
