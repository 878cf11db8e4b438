using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Talents.Bulwark;
using Talents.Valkyrie;
using Talents.Warcaller;
using Talents.Warrior;

namespace Integration
{
    /// <summary>
    /// Filters the player's own status-effect HUD (the icons next to your health/stamina)
    /// to hide this mod's own talent status effects when <see cref="ShowTalentStatusEffects"/>
    /// is off. Purely a local UI preference, no gameplay effect either way.
    /// </summary>
    internal static class HudStatusEffectVisibility
    {
        /// <summary>
        /// Name hashes added through Track. Only these effects can be hidden; the set is never
        /// cleared.
        /// </summary>
        private static readonly HashSet<int> _talentEffects = new HashSet<int>();
        public static ConfigEntry<bool> ShowTalentStatusEffects;

        public static void Register(ConfigFile config)
        {
            ShowTalentStatusEffects = config.Bind(
                "HUD",
                "ShowTalentStatusEffects",
                true,
                "Show the icons of talent status effects (buffs, debuffs, cooldowns) in your own status bar. Only affects what you see.");
        }

        /// Marks a status effect as a talent effect, so the HUD filter can hide it.
        internal static void Track(StatusEffect effect) => _talentEffects.Add(effect.NameHash());

        /// <summary>
        /// The postfix edits, in place, the list the original method has just filled.
        /// </summary>
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.GetHUDStatusEffects))]
        private static class SEMan_GetHUDStatusEffects_Patch
        {
            private static void Postfix(List<StatusEffect> effects)
            {
                // If Register has not run the entry is null, and nothing is hidden.
                if (ShowTalentStatusEffects == null || ShowTalentStatusEffects.Value) return;
                // Matches by name hash, so every effect sharing a tracked name is hidden too.
                effects.RemoveAll(se => _talentEffects.Contains(se.NameHash()));
            }
        }
    }
}
