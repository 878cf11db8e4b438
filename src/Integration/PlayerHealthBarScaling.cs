using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace Integration
{
    // Width setting for the local HUD health bar. Valheim sizes it at a fixed 32 px
    // per 25 max health with no upper bound, so talent-boosted health can stretch it
    // over other left-side HUD elements; a lower value rescales the bar uniformly.
    internal static class PlayerHealthBarScaling
    {
        /// <summary>
        /// Vanilla width is maxHealth / 25 * 32. For example, 200 health gives 256 px, and a
        /// setting of 16 gives 128 px.
        /// </summary>
        internal const float VanillaPixelsPer25Health = 32f;

        public static ConfigEntry<float> PixelsPer25Health;

        public static void Register(ConfigFile config)
        {
            // The default equals the vanilla value, so the bar is unchanged unless the setting is
            // lowered.
            PixelsPer25Health = config.Bind("HealthBar", "PlayerBarPixelsPer25Health",
                VanillaPixelsPer25Health,
                "Player HUD health bar width per 25 max health, in pixels. The default is Valheim's own value " +
                "(Hud.UpdateHealth: size = maxHealth / 25 * 32), which has no upper bound, so talent-boosted " +
                "max health can widen the bar enough to overlap other left-side HUD elements (e.g. SocialMod's " +
                "party HUD). Lowering this rescales the whole bar uniformly.");
        }
    }
}
