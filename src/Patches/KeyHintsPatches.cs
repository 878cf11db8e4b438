/*
 * While the talent window is open and key hints are enabled, the talent hint view replaces the
 * game's hint panels.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(KeyHints), "UpdateHints")]
public static class KeyHintsPatches
{
    private static bool Prefix(KeyHints __instance)
    {
        // If the view cannot be built, it is hidden and UpdateHints runs as normal.
        if (!ShouldShow(__instance) || !UI.TalentKeyHintsView.EnsureBuilt(__instance))
        {
            UI.TalentKeyHintsView.SetVisible(false);
            return true;
        }

        __instance.m_buildHints.SetActive(false);
        __instance.m_combatHints.SetActive(false);
        __instance.m_inventoryHints.SetActive(false);
        __instance.m_inventoryWithContainerHints.SetActive(false);
        __instance.m_fishingHints.SetActive(false);
        __instance.m_barberHints.SetActive(false);
        __instance.m_radialHints.SetActive(false);
        UI.TalentKeyHintsView.SetVisible(true);
        // Returning false skips UpdateHints, so the vanilla panels disabled above stay hidden.
        return false;
    }

    private static bool ShouldShow(KeyHints keyHints)
    {
        if (keyHints == null) return false;
        if (!UI.TalentWindow.IsOpen) return false;
        return keyHints.m_keyHintsEnabled;
    }
}
