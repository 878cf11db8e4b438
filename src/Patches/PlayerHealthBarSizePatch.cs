/*
 * Multiplies the requested health bar size by PixelsPer25Health divided by 32, so a value of 32
 * leaves the size unchanged.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Hud), "SetHealthBarSize")]
internal static class PlayerHealthBarSizePatch
{
    private static void Prefix(ref float size)
    {
        size *= Integration.PlayerHealthBarScaling.PixelsPer25Health.Value / 32f;
    }
}
