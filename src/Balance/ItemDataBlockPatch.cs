/*
 * Takes skill out of blocking with any item that is not a shield. WeaponBlock.Applies accepts
 * every non-null item that is not a shield and reports a scale of 0. The GetBlockPower prefix
 * therefore zeroes skillFactor, and the timed-block postfix divides the item's own timed block
 * bonus back out.
 */
using HarmonyLib;
using UnityEngine;

namespace Balance
{
    internal static class WeaponBlock
    {
        public static bool Applies(ItemDrop.ItemData item, out float skillScale)
        {
            skillScale = 0f;

            if (skillScale >= 1f) return false;
            if (item == null) return false;
            if (item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield) return false;

            return true;
        }
    }

    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetBlockPower),
        new[] { typeof(int), typeof(float) })]
    public static class ItemData_GetBlockPower_WeaponBlockPatch
    {
        private static void Prefix(ItemDrop.ItemData __instance, ref float skillFactor)
        {
            if (WeaponBlock.Applies(__instance, out float skillScale))
                skillFactor *= skillScale;
        }
    }

    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyTimedBlockBonus))]
    public static class SEMan_ModifyTimedBlockBonus_WeaponBlockPatch
    {
        private static void Postfix(SEMan __instance, ref float timedBlockBonus)
        {
            if (!(__instance.m_character is Humanoid human)) return;
            var weapon = human.GetCurrentBlocker();

            if (!WeaponBlock.Applies(weapon, out _)) return;

            float skillBonus = weapon.m_shared.m_timedBlockBonus;
            // Bonuses of 1 or less are left alone, which also avoids dividing by zero. For
            // example, a computed bonus of 3 with an item bonus of 2 becomes 1.5.
            if (skillBonus <= 1f) return;

            timedBlockBonus /= skillBonus;
        }
    }
}
