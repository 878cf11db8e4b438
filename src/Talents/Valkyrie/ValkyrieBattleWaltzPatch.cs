/*
 * Gives the Battle Waltz speed bonus from the talent value, but only when the player has the
 * talent, the left hand is empty and the current weapon is not two-handed; otherwise it gives 0.
 */
using UnityEngine;

namespace Talents.Valkyrie
{
    public static class ValkyrieBattleWaltzPatch
    {
        public static float Bonus(Player player)
        {
            if (!Core.TalentRuntimeService.HasTalent(player, "valkyrie_battle_waltz"))
                return 0f;

            var weapon = player.GetCurrentWeapon();
            if (player.GetLeftItem() != null || weapon?.m_shared?.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon)
                return 0f;

            return Core.TalentRuntimeService.GetValue(player, "valkyrie_battle_waltz_speed_pct", 0f);
        }
    }
}
