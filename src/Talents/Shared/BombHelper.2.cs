using HarmonyLib;
using UnityEngine;
using Core;

namespace Talents.Shared
{
    internal static class BombHelper
    {
        /// <summary>
        /// A prefab counts as a bomb only if it carries an Aoe or SmokeSpawner. Projectiles without
        /// one, such as arrows, are never bombs.
        /// </summary>
        private static bool HasKnownBombBehavior(GameObject go) =>
            go != null && (go.GetComponent<Aoe>() != null || go.GetComponent<SmokeSpawner>() != null);

        // Extracts a bomb item's explosion prefab (Aoe or SmokeSpawner). It is either the
        // item's own m_attackProjectile or the second-stage prefab referenced by that
        // projectile's Projectile.m_spawnOnHit.
        public static bool TryGetExplosionPrefab(ItemDrop.ItemData item, out GameObject explosionPrefab)
        {
            explosionPrefab = null;
            var attackProjectile = item?.m_shared?.m_attack?.m_attackProjectile;
            // Items with no attack projectile, such as food or armour, are never bombs.
            if (attackProjectile == null) return false;
            if (HasKnownBombBehavior(attackProjectile))
            {
                explosionPrefab = attackProjectile;
                return true;
            }

            // Thrown bombs often fly as a Projectile that spawns the explosion on impact, so the
            // check looks one level deeper.
            var projectile = attackProjectile.GetComponent<Projectile>();
            if (projectile != null && HasKnownBombBehavior(projectile.m_spawnOnHit))
            {
                explosionPrefab = projectile.m_spawnOnHit;
                return true;
            }

            return false;
        }

        /// <summary>
        /// The out value is thrown away, so this is only a yes or no check with the same rules.
        /// </summary>
        public static bool IsBomb(ItemDrop.ItemData item) => TryGetExplosionPrefab(item, out _);

        // Searches the player's inventory in grid order for the first bomb item and, when
        // consume is set, removes one from its stack. Returns null when no bombs are present.
        public static ItemDrop.ItemData TryConsumeBomb(Player player, bool consume = true)
        {
            var inventory = player?.GetInventory();
            if (inventory == null) return null;

            // The search follows grid order, so the bomb chosen depends on where it sits in the
            // inventory.
            foreach (var item in inventory.GetAllItemsInGridOrder())
            {
                if (!IsBomb(item)) continue;
                // One unit is removed and the same item is returned. With a stack of one, the
                // returned item may already be gone from the inventory.
                if (consume) inventory.RemoveItem(item, 1);
                return item;
            }

            return null;
        }
    }
}
