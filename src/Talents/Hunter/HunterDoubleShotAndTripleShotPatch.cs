using System.Collections.Generic;
using HarmonyLib;
using Core;
using UnityEngine;
using Talents.Shared;

namespace Talents.Hunter;

// Double Shot + Triple Shot. When the local player looses a
// bow, crossbow or elemental-magic projectile, optionally fire one or two
// extra shots angled off the original, each dealing a fraction of the damage.
// The side projectiles are clones set up with a second Projectile.Setup()
// call; their instance IDs are recorded first so that call skips this postfix.
//
// Ammo is also deducted for each side-shot so the player pays for the
// extra release.
[HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
public static class HunterDoubleShotAndTripleShotPatch
{
    // Side-shot angular offsets from the original, in degrees. Yaw is how
    // far left or right of the original projectile the extra one fires;
    // pitch is the vertical component.
    private const float MinYaw = 0.4f;
    private const float MaxYaw = 0.7f;
    private const float MinPitch = 0.25f;
    private const float MaxPitch = 0.45f;

    // Set of projectile instance IDs whose Setup() call should skip the
    // side-shot branch. Side-shot spawns add to this set; their own Setup()
    // postfix exits early without rolling triple-shot again.
    private static readonly HashSet<int> ExtraProjectileSetupSkips = new();

    /// <summary>
    /// The skip-set check runs before the owner and weapon guards, so every registered clone ID is
    /// removed on its own Setup whoever owns it.
    /// </summary>
    private static void Postfix(Projectile __instance, Character owner, Vector3 velocity,
                                float hitNoise, HitData hitData, ItemDrop.ItemData item,
                                ItemDrop.ItemData ammo)
    {
        if (__instance == null || hitData == null) return;

        int instanceId = __instance.GetInstanceID();
        // This is a side-shot spawned from a previous Setup(); skip the
        // talent roll so it doesn't recurse into another extra shot.
        if (ExtraProjectileSetupSkips.Remove(instanceId)) return;

        // Only the local player's shots roll for side shots.
        if (owner is not Player player || player != Player.m_localPlayer) return;

        // Only bows, crossbows and elemental magic qualify.
        var shared = item?.m_shared;
        if (shared == null) return;
        Skills.SkillType type = shared.m_skillType;
        if (type != Skills.SkillType.Bows
         && type != Skills.SkillType.Crossbows
         && type != Skills.SkillType.ElementalMagic)
        {
            return;
        }

        var runtime = TalentRuntimeService.Get(player);
        if (runtime == null) return;

        // Chances and damage fractions are clamped to 0..1, so a side shot never deals more than
        // the original. A zero damage fraction disables that roll.
        float doubleChance = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_double_shot_chance", 0f));
        float doubleDmg    = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_double_shot_damage_pct", 0f));
        float tripleChance = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_triple_shot_chance", 0f));
        float tripleDmg    = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_triple_shot_damage_pct", 0f));

        // The two rolls are independent. When both succeed, three projectiles fly. A chance of 0.3
        // fires on about 30% of shots.
        bool rolledDouble = doubleChance > 0f && doubleDmg > 0f && Random.value < doubleChance;
        bool rolledTriple = tripleChance > 0f && tripleDmg > 0f && Random.value < tripleChance;
        if (!rolledDouble && !rolledTriple) return;

        // Build the base projectile transform we'll spawn the extras from.
        // Uses the original's GameObject as a prefab template so prefab
        // components and AOEs are all preserved.
        GameObject go = __instance.gameObject;
        if (go == null) return;
        Vector3 spawnPos = __instance.transform.position;
        Quaternion spawnRot = __instance.transform.rotation;

        // Extra spread from a partial draw, computed the same way the original
        // shot's accuracy is. Each side-shot rolls its own offset on top of it;
        // the first picks a random side and the second takes the other one.
        float spread = DrawSpread(player, item, ammo);
        float side   = Random.value < 0.5f ? -1f : 1f;

        // Ammo is spent before spawning. When TryConsumeAmmo fails, this side shot is dropped and
        // the side is not flipped.
        if (rolledDouble && TryConsumeAmmo(player, ammo))
        {
            SpawnSideProjectile(go, spawnPos, spawnRot, owner, velocity, hitNoise,
                hitData, item, ammo, doubleDmg, spread, side);
            // Flipping sends the triple shot to the opposite side from the double shot.
            side = -side;
        }

        if (rolledTriple && TryConsumeAmmo(player, ammo))
        {
            SpawnSideProjectile(go, spawnPos, spawnRot, owner, velocity, hitNoise,
                hitData, item, ammo, tripleDmg, spread, side);
        }
    }

    // Spawns one extra projectile angled off the original. The yaw and pitch
    // offsets are in degrees and rotate the velocity so the arrow/bolt
    // visibly fans out away from the original.
    private static void SpawnSideProjectile(GameObject originalGo, Vector3 spawnPos,
                                            Quaternion spawnRot, Character owner,
                                            Vector3 velocity, float hitNoise,
                                            HitData hitData, ItemDrop.ItemData item,
                                            ItemDrop.ItemData ammo, float damage,
                                            float spread, float side)
    {
        // Yaw is 0.4..0.7 degrees plus the draw spread, toward the chosen side. For example, 0.5 +
        // 0.2 = 0.7 degrees. Pitch picks its own random sign.
        float yaw = (Random.Range(MinYaw, MaxYaw) + spread) * side;
        float pitch = Random.Range(MinPitch, MaxPitch) * (Random.value < 0.5f ? -1f : 1f);
        SpawnExtraProjectile(originalGo, spawnPos, spawnRot, owner, velocity,
            hitNoise, hitData, item, ammo, damage, yaw, pitch);
    }

    // Mirrors the accuracy lerp of a bow draw attack, adding the ammo's
    // accuracy values. Returns how far the draw-based accuracy lies above the
    // full-draw accuracy, never below zero.
    private static float DrawSpread(Player player, ItemDrop.ItemData item, ItemDrop.ItemData ammo)
    {
        var attack = player.m_currentAttack;
        // Extra spread applies only to a bow-draw attack made with this same weapon. Crossbow and
        // magic shots get zero.
        if (attack == null || !attack.m_bowDraw || attack.m_weapon != item) return 0f;

        float accuracy = attack.m_projectileAccuracy;
        float accuracyMin = attack.m_projectileAccuracyMin;
        var ammoAttack = ammo?.m_shared?.m_attack;
        if (ammoAttack != null)
        {
            accuracy += ammoAttack.m_projectileAccuracy;
            accuracyMin += ammoAttack.m_projectileAccuracyMin;
        }
        // The square root favors early draw. With accuracyMin 20, accuracy 2 and 25% draw, t =
        // 0.5, so Lerp gives 11 and the spread is 9. At full draw the spread is 0.
        float moveOffset = Mathf.Lerp(accuracyMin, accuracy,
            Mathf.Sqrt(Mathf.Clamp01(attack.m_attackDrawPercentage)));
        return Mathf.Max(0f, moveOffset - accuracy);
    }

    // Both double and triple shots consume ammo so the player actually pays
    // for the extra rounds. Returning false (no ammo) silently drops the
    // side-shot. Quiver Economy can save the round without removing it.
    private static bool TryConsumeAmmo(Player player, ItemDrop.ItemData ammo)
    {
        if (ammo == null) return true; // weapons with no ammo type; nothing to spend
        var inv = player.GetInventory();
        // Fails when the stack has left the inventory or is empty, which drops the side shot.
        if (inv == null || !inv.ContainsItem(ammo) || ammo.m_stack <= 0) return false;
        // A successful save keeps the round and still fires the side shot.
        if (HunterQuiverEconomy.TryRollSave(player)) return true;
        return inv.RemoveItem(ammo, 1);
    }

    // Spawns an extra projectile by cloning the original prefab and calling
    // Setup() on the clone with a copy of the HitData scaled by damageMult.
    private static void SpawnExtraProjectile(GameObject originalGo, Vector3 spawnPos,
                                             Quaternion spawnRot, Character owner,
                                             Vector3 velocity, float hitNoise,
                                             HitData hitData, ItemDrop.ItemData item,
                                             ItemDrop.ItemData ammo, float damageMult,
                                             float yawOffset, float pitchOffset)
    {
        // Clones the live projectile object as it is at this moment, not a fresh prefab.
        var go = Object.Instantiate(originalGo, spawnPos, spawnRot);
        var proj = go.GetComponent<Projectile>();
        if (proj == null) return;

        // Register this cloned projectile's instance ID so the side-shot
        // postfix on Projectile.Setup exits early. Adding to a HashSet is
        // cheap enough that we can do it unconditionally at spawn time.
        ExtraProjectileSetupSkips.Add(proj.GetInstanceID());

        var cloned = hitData.Clone();
        DamagePot.CopyAttack(hitData, cloned);
        // Side shots grant no skill gain and return no health. Push force is scaled by the same
        // fraction as damage.
        cloned.m_skillRaiseAmount = 0f;
        cloned.m_healthReturn = 0f;
        cloned.m_pushForce *= damageMult;
        cloned.m_damage.Modify(damageMult);

        // Rotate velocity by small offsets around the horizontal and
        // vertical axes to fan the side-shots out.
        Vector3 newVelocity = velocity;
        if (velocity != Vector3.zero)
        {
            float mag = velocity.magnitude;
            Vector3 dir = velocity.normalized;
            Vector3 right = Vector3.Cross(dir, Vector3.up);
            // When the shot points straight up or down, the cross product with up is near zero.
            // World right is used then so Normalize never sees a zero vector.
            if (right.sqrMagnitude < 1e-4f) right = Vector3.right;
            else right.Normalize();
            // Pitch around the world-horizontal axis; yaw around world-up.
            dir = Quaternion.AngleAxis(pitchOffset, right) * dir;
            dir = Quaternion.AngleAxis(yawOffset, Vector3.up) * dir;
            // Only the direction changes; speed stays the same as the original's.
            newVelocity = dir * mag;
        }

        // The clone's ID must already be in the skip set here, because this Setup call re-enters
        // the postfix above.
        proj.Setup(owner, newVelocity, hitNoise, cloned, item, ammo);
    }
}
