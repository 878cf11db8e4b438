/*
 * After a bow, crossbow or elemental-magic projectile fired by the local player is set up, a
 * chance roll may spawn one or two extra copies of it. The copies are angled slightly off the
 * original's velocity and deal scaled-down damage. Each copy costs one ammo unless a
 * quiver-economy save succeeds. Each copy is cloned from the fired GameObject and sent through
 * Projectile.Setup, which runs this same postfix again. A shared set of instance IDs makes those
 * re-entrant calls return at once, so copies never spawn further copies.
 */
using System.Collections.Generic;
using HarmonyLib;
using Core;
using UnityEngine;

namespace Talents.Hunter
{
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    public static class HunterDoubleShotAndTripleShotPatch
    {
        /// <summary>
        /// These bounds are passed to Quaternion.AngleAxis, so they are degrees. Each extra shot
        /// turns 0.4–0.7° sideways and 0.25–0.45° up or down.
        /// </summary>
        private const float MinYaw = 0.4f;
        private const float MaxYaw = 0.7f;
        private const float MinPitch = 0.25f;
        private const float MaxPitch = 0.45f;

        /// <summary>
        /// Holds the instance IDs of clones whose Setup call is still to come. An ID is added just
        /// before that Setup and removed on its first sight in Postfix, so each skip fires once.
        /// </summary>
        private static readonly HashSet<int> ExtraProjectileSetupSkips = new HashSet<int>();

        private static void Postfix(
            Projectile __instance,
            Character owner,
            Vector3 velocity,
            float hitNoise,
            HitData hitData,
            ItemDrop.ItemData item,
            ItemDrop.ItemData ammo)
        {
            if (__instance == null || hitData == null) return;

            var instanceId = __instance.GetInstanceID();
            // Remove returns true only for a clone registered by SpawnExtraProjectile, so the
            // clone's own Setup does not roll again.
            if (ExtraProjectileSetupSkips.Remove(instanceId)) return;

            var player = owner as Player;
            if (player == null || player != Player.m_localPlayer) return;

            var skill = item?.m_shared?.m_skillType ?? Skills.SkillType.None;
            if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows &&
                skill != Skills.SkillType.ElementalMagic)
                return;

            var runtime = TalentRuntimeService.Get(player);
            if (runtime == null) return;

            // Every chance and damage fraction is clamped to 0..1. A zero chance or a zero damage
            // fraction disables that tier.
            var doubleShotChance = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_double_shot_chance"));
            var doubleShotDamagePct = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_double_shot_damage_pct"));
            var tripleShotChance = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_triple_shot_chance"));
            var tripleShotDamagePct = Mathf.Clamp01(runtime.Cache.GetFloat("hunter_triple_shot_damage_pct"));

            var isDoubleShot = doubleShotChance > 0f && doubleShotDamagePct > 0f && Random.value < doubleShotChance;
            if (!isDoubleShot) return;

            // Triple shot is only rolled after double shot succeeded, so its overall odds are the
            // product. For example, 0.2 × 0.15 = 0.03.
            var isTripleShot = tripleShotChance > 0f && tripleShotDamagePct > 0f &&
                               Random.value < tripleShotChance;

            var go = __instance.gameObject;
            if (go == null) return;

            // Capture original shot state before we start spawning anything.
            var originalGo = go;
            var spawnPos = __instance.transform.position;
            var spawnRot = __instance.transform.rotation;

            // Consume ammo for the first copy upfront (vanilla already consumed one for original).
            if (!TryConsumeAmmo(player, ammo))
            {
                // No ammo available: skip spawning extra shots this frame.
                return;
            }

            // Base yaw sign: random left or right.
            var yawSign = Random.value < 0.5f ? -1f : 1f;

            // Extra shot #1: same direction side.
            {
                // The first extra shot takes a random yaw side. The second uses the opposite sign,
                // so in a triple shot the two copies spread to either side. Pitch sign is rolled
                // separately for each shot.
                var extraYaw = Random.Range(MinYaw, MaxYaw) * yawSign;
                var extraPitch = Random.Range(MinPitch, MaxPitch) *
                                 (Random.value < 0.5f ? -1f : 1f);

                SpawnExtraProjectile(
                    originalGo,
                    spawnPos,
                    spawnRot,
                    owner,
                    velocity,
                    hitNoise,
                    hitData,
                    item,
                    ammo,
                    doubleShotDamagePct,
                    extraYaw,
                    extraPitch);
            }

            // Optional extra shot #2: opposite side.
            if (isTripleShot)
            {
                // If ammo runs out after the first copy, the first copy is still fired and only
                // the second is dropped.
                var ammoAvailable = TryConsumeAmmo(player, ammo);
                if (!ammoAvailable) return;

                var extraYaw2 = Random.Range(MinYaw, MaxYaw) * -yawSign;
                var extraPitch2 = Random.Range(MinPitch, MaxPitch) *
                                  (Random.value < 0.5f ? -1f : 1f);

                SpawnExtraProjectile(
                    originalGo,
                    spawnPos,
                    spawnRot,
                    owner,
                    velocity,
                    hitNoise,
                    hitData,
                    item,
                    ammo,
                    tripleShotDamagePct,
                    extraYaw2,
                    extraPitch2);
            }
        }

        /// <summary>
        /// A null ammo item costs nothing and always allows the shot. Otherwise the item must still
        /// be in the inventory with a positive stack. A successful save roll keeps the ammo;
        /// failing that, one unit is removed and the result of RemoveItem decides.
        /// </summary>
        private static bool TryConsumeAmmo(Player player, ItemDrop.ItemData ammo)
        {
            if (ammo == null)
                return true;

            var inventory = player.GetInventory();
            if (inventory == null || !inventory.ContainsItem(ammo) || ammo.m_stack <= 0)
                return false;

            if (HunterQuiverEconomy.TryRollSave(player))
                return true;

            return inventory.RemoveItem(ammo, 1);
        }

        private static void SpawnExtraProjectile(
            GameObject originalGo,
            Vector3 spawnPos,
            Quaternion spawnRot,
            Character owner,
            Vector3 velocity,
            float hitNoise,
            HitData hitData,
            ItemDrop.ItemData item,
            ItemDrop.ItemData ammo,
            float damageMult,
            float yawOffset,
            float pitchOffset)
        {
            // Extra projectiles are real, independent shots.
            // We spawn a full copy of the just-fired projectile GameObject and run
            // the normal Setup path on that copy, so all vanilla damage + projectile
            // hit handling runs as usual.
            var clone = Object.Instantiate(originalGo, spawnPos, spawnRot);
            var cloneProjectile = clone.GetComponent<Projectile>();
            if (cloneProjectile == null)
                return;

            // The ID is recorded before Setup is called on the clone, because that call re-enters
            // Postfix at once.
            ExtraProjectileSetupSkips.Add(cloneProjectile.GetInstanceID());

            // The copy works on a cloned HitData so the original shot's data is left untouched.
            // The copy grants no skill raise and no health return, and both its push force and
            // damage are scaled. With damageMult 0.1, 40 pierce damage becomes 4.
            var cloneHit = hitData.Clone();
            cloneHit.m_skillRaiseAmount = 0f;
            cloneHit.m_healthReturn = 0f;
            cloneHit.m_pushForce *= damageMult;
            cloneHit.m_damage.Modify(damageMult);

            var adjustedVelocity = velocity;
            if (velocity != Vector3.zero)
            {
                var speed = velocity.magnitude;
                var dir = velocity.normalized;

                // Yaw: rotate around up-vector.
                // Pitch: rotate around an orthogonal "sideways" axis.
                var sideAxis = Vector3.Cross(dir, Vector3.up);
                // Near-vertical shots give a near-zero cross product with world up. Vector3.right
                // is used then so the pitch rotation still has a valid axis.
                if (sideAxis.sqrMagnitude < 0.0001f)
                {
                    // Shooting almost straight up/down: pick an arbitrary sideways axis.
                    sideAxis = Vector3.right;
                }
                else
                {
                    sideAxis.Normalize();
                }

                // Pitch is applied first, around the sideways axis; yaw follows, around world up.
                // The original speed is kept, so only direction changes. A zero velocity is passed
                // through unchanged.
                dir = Quaternion.AngleAxis(pitchOffset, sideAxis) * dir;
                dir = Quaternion.AngleAxis(yawOffset, Vector3.up) * dir;
                adjustedVelocity = dir * speed;
            }

            cloneProjectile.Setup(owner, adjustedVelocity, hitNoise, cloneHit, item, ammo);
        }
    }
}
