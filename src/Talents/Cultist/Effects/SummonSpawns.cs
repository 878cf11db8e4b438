/*
 * Patches SpawnAbility.Setup and Tameable.Command so that summons cast by the local player are
 * remembered and each creature they produce is tagged at most once. Setup stores a Cast with the
 * spawn, how many creatures were paid for, the per-creature refund taken from BloodPactEffect, and
 * whether Horde applied. Command then matches a fresh, owned, untagged creature back to an open
 * Cast by prefab name, uses up one of its slots and applies the tags. Setup has to run before the
 * creature's Command for a match to happen.
 */
using System.Collections.Generic;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    // One place that knows what is being summoned, and when it first appears. The effects that need
    // the answer - Blood Pact's refund and Horde's tagging - all ask here instead of each re-deriving
    // it from the attack.
    internal static class SummonSpawns
    {
        // How long, in seconds, a creature counts as freshly spawned.
        private const float FreshSpawn = 1f;

        /// <summary>
        /// A null attack or missing projectile yields null, and so does a spawn that would produce
        /// no summon.
        /// </summary>
        internal static SpawnAbility SummonOf(Attack attack)
        {
            SpawnAbility spawn = attack?.m_attackProjectile != null
                ? attack.m_attackProjectile.GetComponent<SpawnAbility>()
                : null;

            return Summons(spawn) ? spawn : null;
        }

        private static bool Summons(SpawnAbility spawn)
        {
            // A spawn that does not command its creatures on spawn, or that has no prefab list,
            // never counts as a summon.
            if (spawn == null || !spawn.m_commandOnSpawn || spawn.m_spawnPrefab == null)
                return false;

            foreach (GameObject prefab in spawn.m_spawnPrefab)
                if (prefab != null && IsSummon(prefab))
                    return true;

            return false;
        }

        internal static bool IsSummon(Component creature)
        {
            return creature != null && IsSummon(creature.gameObject);
        }

        // A summon is a creature that starts out tamed.
        private static bool IsSummon(GameObject creature)
        {
            Tameable tame = creature.GetComponent<Tameable>();
            return tame != null && tame.m_startsTamed;
        }

        // Summons cast by the local player that still have creatures left to claim.
        private static readonly List<Cast> Casts = new List<Cast>();

        private sealed class Cast
        {
            public SpawnAbility Spawn;
            public int Left;
            public float RefundEach;
            public bool Horde;
        }

        // Records each summon the local player casts.
        [HarmonyPatch(typeof(SpawnAbility), nameof(SpawnAbility.Setup))]
        private static class SetupPatch
        {
            private static void Prefix(SpawnAbility __instance, Character owner)
            {
                if (!(owner is Player player) || player != Player.m_localPlayer || !Summons(__instance))
                    return;

                // Drops casts whose SpawnAbility has been destroyed, so stale entries do not pile
                // up in the list.
                Casts.RemoveAll(c => c.Spawn == null);

                bool horde = HordeEffect.OnSpawnSetup(player, __instance);
                // Counts at least one creature even when m_maxToSpawn is zero or negative. For
                // example, m_maxToSpawn 3 gives Left 3 and calls TakePaid(3).
                int paid = Mathf.Max(1, __instance.m_maxToSpawn);
                Casts.Add(new Cast { Spawn = __instance, Left = paid, RefundEach = BloodPactEffect.TakePaid(paid), Horde = horde });
            }
        }

        [HarmonyPatch(typeof(Tameable), nameof(Tameable.Command))]
        private static class CommandPatch
        {
            private static void Prefix(Tameable __instance, Humanoid user)
            {
                if (Casts.Count == 0 || !(user is Player player) || player != Player.m_localPlayer)
                    return;

                var nview = __instance.m_nview;
                // Only the owner of the network object tags it, so its ZDO is written in one
                // place.
                if (nview == null || !nview.IsValid() || !nview.IsOwner())
                    return;

                ZDO zdo = nview.GetZDO();
                // Rejects creatures that are not fresh and ones already tagged by either effect,
                // so a repeated command does not use up another slot.
                if (!Fresh(zdo) || HordeEffect.IsHorde(zdo) || BloodPactEffect.HasRefund(zdo))
                    return;

                Cast cast = CastOf(__instance.gameObject);
                if (cast == null)
                    return;

                // Once Left reaches zero, CastOf skips this cast.
                cast.Left--;
                BloodPactEffect.Tag(player, zdo, cast.RefundEach);
                if (cast.Horde) HordeEffect.Tag(player, __instance.GetComponent<Character>(), zdo);
            }

            private static bool Fresh(ZDO zdo)
            {
                long spawned = zdo.GetLong(ZDOVars.s_spawnTime, 0);
                // A missing spawn time of 0 counts as not fresh. The limit of 10,000,000 ticks of
                // 100 ns is one second.
                return spawned > 0 && ZNet.instance.GetTime().Ticks - spawned < 10000000L;
            }

            private static Cast CastOf(GameObject creature)
            {
                string prefab = Utils.GetPrefabName(creature);
                // Searching from the newest cast backward gives each creature to the latest
                // matching cast that still has slots.
                for (int i = Casts.Count - 1; i >= 0; i--)
                {
                    Cast cast = Casts[i];
                    if (cast.Spawn == null || cast.Left <= 0)
                        continue;

                    foreach (GameObject entry in cast.Spawn.m_spawnPrefab)
                        if (entry != null && entry.name == prefab)
                            return cast;
                }

                return null;
            }
        }
    }
}
