using HarmonyLib;
using UnityEngine;

namespace Talents.Hunter;

/// <summary>
/// Quiver Economy intercepts Attack.UseAmmo. On a successful save roll the
/// attack gets its ammo item while the inventory keeps the physical item.
/// </summary>
[HarmonyPatch(typeof(Attack), nameof(Attack.UseAmmo))]
public static class HunterQuiverEconomyPatch
{
    /// <summary>
    /// Returning false skips the original UseAmmo. __result true reports ammo available while the
    /// inventory keeps the item. The out parameter matches the original method's signature.
    /// </summary>
    private static bool Prefix(Attack __instance, ref bool __result, out ItemDrop.ItemData ammoItem)
    {
        ammoItem = null;
        if (__instance == null) return true;

        Humanoid humanoid = __instance.m_character;
        if (humanoid is not Player player || player != Player.m_localPlayer) return true;

        ItemDrop.ItemData weapon = __instance.m_weapon;
        if (weapon?.m_shared == null) return true;
        // Weapons with no ammo type always run the original.
        if (string.IsNullOrWhiteSpace(weapon.m_shared.m_ammoType)) return true;
        if (!HunterQuiverEconomy.TryRollSave(player)) return true;

        // Find the ammo item once and hand it to this attack. Without an
        // item the vanilla method runs and removes ammo as usual.
        ammoItem = Attack.FindAmmo(humanoid, weapon);
        // When a save is rolled but no ammo is found, the original method still runs.
        if (ammoItem == null) return true;

        __instance.m_ammoItem = ammoItem;
        __result = true;
        return false;
    }
}
