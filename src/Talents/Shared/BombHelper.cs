using UnityEngine;

namespace Talents.Shared;

/// <summary>
/// Detects bomb items and detonates them manually.
///
/// A detonation instantiates the bomb's explosion GameObject at a world position.
///
/// A "bomb" here is an ItemDrop.ItemData whose m_attack.m_attackProjectile resolves to a
/// prefab with an Aoe or SmokeSpawner component, either directly or via
/// Projectile.m_spawnOnHit.
///
/// This class is talent-agnostic. When and for whom it fires is decided by the talent's
/// own handler, not here.
/// </summary>
internal static class BombHelper
{
    // Having an Aoe / SmokeSpawner on the prefab is the whole test.
    private static bool HasKnownBombBehavior(GameObject go)
        => go != null
            && (go.GetComponent<Aoe>() != null || go.GetComponent<SmokeSpawner>() != null);

    /// <summary>
    /// Resolves the explosion prefab that should be instantiated to detonate this bomb.
    ///
    /// Returns true if the item's attack launches a known bomb projectile, and sets
    /// explosionPrefab to the prefab to instantiate directly via Object.Instantiate.
    /// </summary>
    public static bool TryGetExplosionPrefab(ItemDrop.ItemData item, out GameObject explosionPrefab)
    {
        explosionPrefab = null;
        if (item == null) return false;

        // Items without shared data, an attack or a projectile are not bombs.
        var projectile = item.m_shared?.m_attack?.m_attackProjectile;
        if (projectile == null) return false;

        // The projectile itself is checked first, so a prefab with its own Aoe is used directly
        // even if it also spawns something on hit.
        if (HasKnownBombBehavior(projectile))
        {
            explosionPrefab = projectile;
            return true;
        }

        var component = projectile.GetComponent<Projectile>();
        // Otherwise the prefab spawned on impact is checked; a null m_spawnOnHit fails
        // HasKnownBombBehavior.
        if (component != null && HasKnownBombBehavior(component.m_spawnOnHit))
        {
            explosionPrefab = component.m_spawnOnHit;
            return true;
        }

        return false;
    }

    public static bool IsBomb(ItemDrop.ItemData item)
        => TryGetExplosionPrefab(item, out _);

    /// <summary>
    /// Instantiates and configures the explosion at the given world position.
    ///
    /// The Aoe is set up with the local player as attacker and the bomb as its item, so the
    /// source item's damage settings travel with the detonation.
    /// </summary>
    /// <param name="damagePct">Damage multiplier applied through Aoe.m_damage. 1f = unchanged.</param>
    public static void Explode(GameObject explosionPrefab, ItemDrop.ItemData bomb, Vector3 position, float damagePct = 1f)
    {
        var projectile = bomb?.m_shared?.m_attack?.m_attackProjectile;
        var projectileComponent = projectile != null ? projectile.GetComponent<Projectile>() : null;
        // True only when the explosion is the bomb's m_spawnOnHit. A projectile prefab used
        // directly gets no hit or spawn effects.
        var spawned = projectileComponent != null && projectileComponent.m_spawnOnHit == explosionPrefab;

        // When the explosion is the projectile's m_spawnOnHit, the projectile's own hit and
        // spawn effects play around it, as on a normal impact.
        if (spawned)
            projectileComponent.m_hitEffects.Create(position, Quaternion.identity);

        // Created between the hit effects and the spawn-on-hit effects.
        var instance = Object.Instantiate(explosionPrefab, position, Quaternion.identity);

        if (spawned)
            projectileComponent.m_spawnOnHitEffects.Create(position, Quaternion.identity);

        var aoe = instance.GetComponentInChildren<Aoe>();
        // Prefabs with only a SmokeSpawner have no Aoe; they are spawned but nothing is
        // configured.
        if (aoe == null) return;

        // The attacker is always the local player, whoever's inventory the bomb came from.
        aoe.Setup(Player.m_localPlayer, Vector3.zero, 0f, null, bomb, null);

        // Zero, negative or roughly 1 leaves damage as it is. Example: 0.5 halves every damage
        // type.
        if (damagePct > 0f && !Mathf.Approximately(damagePct, 1f))
            aoe.m_damage.Modify(damagePct);
    }

    /// <summary>
    /// Walks the inventory in grid order and returns the first item that IsBomb() reports
    /// true. null if no bomb is found.
    ///
    /// When consume is true, removes one unit of that stack via Inventory.RemoveItem.
    /// </summary>
    public static ItemDrop.ItemData TryConsumeBomb(Player player, bool consume = true)
    {
        var inventory = player?.GetInventory();
        if (inventory == null) return null;

        // Grid order makes the choice repeatable: the first bomb stack in the grid always wins.
        var allItems = inventory.GetAllItemsInGridOrder();
        foreach (var item in allItems)
        {
            if (!IsBomb(item)) continue;
            // The item is returned even when this removes the last unit, and callers still read
            // its prefab and damage from it.
            if (consume) inventory.RemoveItem(item, 1);
            return item;
        }

        return null;
    }
}
