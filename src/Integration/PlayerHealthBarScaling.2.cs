using BepInEx.Configuration;
using HarmonyLib;

namespace Integration;

/// <summary>The player HUD health bar's width per 25 max health point, in pixels.</summary>
internal static class PlayerHealthBarScaling
{
    /// <summary>Valheim's own value is 32. Lowering it rescales the whole
    /// player health bar uniformly.</summary>
    public static ConfigEntry<float> PixelsPer25Health;

    /// <summary>
    /// Only registers the setting; the resulting bar width is applied elsewhere.
    /// </summary>
    public static void Register(ConfigFile config)
    {
        // Example: 200 max health gives 200 / 25 * 18 = 144 px, against 256 px at the vanilla
        // value of 32.
        PixelsPer25Health = config.Bind(
            "HealthBar", "PlayerBarPixelsPer25Health", 18.0f,
            "Player HUD health bar width per 25 max health, in pixels. Valheim's own value " +
                "is 32 (Hud.UpdateHealth: size = maxHealth / 25 * 32) and has no upper bound, so " +
                "talent-boosted max health can widen the bar enough to overlap other left-side HUD " +
                "elements (e.g. SocialMod's party HUD). Lowering this rescales the whole bar " +
                "uniformly — set to 32 to restore vanilla behavior.");
    }
}
