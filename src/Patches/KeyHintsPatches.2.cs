using HarmonyLib;
using UI;
using UnityEngine;

namespace Patches
{
    /// <summary>
    /// Patches the game's KeyHints to show our custom hints in the settings menu.
    /// </summary>
    [HarmonyPatch(typeof(KeyHints), nameof(KeyHints.UpdateHints))]
    [HarmonyAfter("com.jotunn.jotunn")]
    public static class KeyHintsPatches
    {
        /// <summary>
        /// Manages the visibility of hints around the hotkeys. Used when mod's menu is open to show 
        /// information about the hotkeys to control inside the menu. Purely visual component.
        /// </summary>
        /// <param name="__instance">Original KeyHints instance.</param>
        static void Postfix(KeyHints __instance)
        {
            // Our hint view is hidden on every frame the talent window is closed, so it never
            // lingers once the window shuts.
            if (!ShouldShow(__instance))
            {
                TalentKeyHintsView.SetVisible(false);
                return;
            }

            // If the view cannot be built yet, the vanilla hints stay as they are.
            if (!TalentKeyHintsView.EnsureBuilt(__instance)) return;

            // Hide vanilla hints
            __instance.m_buildHints.SetActive(false);
            __instance.m_combatHints.SetActive(false);
            __instance.m_inventoryHints.SetActive(false);
            __instance.m_inventoryWithContainerHints.SetActive(false);
            __instance.m_fishingHints.SetActive(false);
            __instance.m_barberHints.SetActive(false);
            __instance.m_radialHints.SetActive(false);

            TalentKeyHintsView.SetVisible(true);
        }

        /// <summary>
        /// Checks if we need to show hints. 
        /// </summary>
        /// <param name="keyHints">Current KeyHints instance.</param>
        /// <returns>`true` if we need to show hints.</returns>
        private static bool ShouldShow(KeyHints keyHints)
        {
            if (keyHints == null) return false;
            if (!TalentWindow.IsOpen) return false;

            // Also respects the game's own key hints setting.
            return keyHints.m_keyHintsEnabled;
        }
    }
}
