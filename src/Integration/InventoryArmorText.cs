using HarmonyLib;

namespace Integration;

// Writes the body armor into the inventory's armor text, rounded to a whole number.
[HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.UpdateCharacterStats))]
public static class InventoryArmorText
{
    /// <summary>
    /// NaN never equals any float, so the first call always formats.
    /// </summary>
    private static float _armor = float.NaN;
    private static string _text;

    // AFTER the game's own write: UpdateCharacterStats otherwise assigns the rounded body armor over everything we set.
    private static void Postfix(InventoryGui __instance, Player player)
    {
        float armor = player.GetBodyArmor();
        // Only re-format the text when the armor changes.
        if (armor != _armor)
        {
            _armor = armor;
            // "0" formats to a whole number, e.g. 41.6 becomes "42".
            _text = armor.ToString("0");
        }
        // Written on every call, even when unchanged, so the game's own write never stays visible.
        __instance.m_armor.text = _text;
    }
}
