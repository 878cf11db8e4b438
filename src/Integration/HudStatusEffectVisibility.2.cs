using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;

namespace Integration
{
    /// <summary>
    /// Client-side display toggle for talent status effect icons in Valheim's own
    /// player status row (SEMan.GetHUDStatusEffects). Purely visual: hiding only affects
    /// the local HUD list. Talent effects are registered through <see cref="Track"/>.
    /// </summary>
    internal static class HudStatusEffectVisibility
    {
        public static ConfigEntry<bool> ShowTalentStatusEffects;

        private static readonly HashSet<int> _talentEffects = new HashSet<int>();

        public static void Register(ConfigFile config)
        {
            ShowTalentStatusEffects = config.Bind(
                "HUD",
                "ShowTalentStatusEffects",
                true,
                "Show the icons of talent status effects (buffs, debuffs, cooldowns) in your own status bar. Only affects what you see.");
        }

        /// <summary>
        /// Keyed by name hash, so every instance of the same effect is hidden together.
        /// </summary>
        internal static void Track(StatusEffect effect) => _talentEffects.Add(effect.NameHash());

        [HarmonyPatch(typeof(SEMan), "GetHUDStatusEffects")]
        private static class SEMan_GetHUDStatusEffects_Patch
        {
            private static void Postfix(List<StatusEffect> effects)
            {
                // Before Register binds the entry it is null, and effects are then shown.
                if (ShowTalentStatusEffects != null && !ShowTalentStatusEffects.Value)
                    effects.RemoveAll(se => _talentEffects.Contains(se.NameHash()));
            }
        }
    }
}
