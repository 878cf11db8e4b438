using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    /// <summary>
    /// Horde: the summoning ability calls twice as many followers, each at half health and half damage.
    ///
    /// The count doubles on SpawnAbility's min/max spawn counts and its cap, if any. Health halves
    /// after SetupMaxHealth; damage halves through the random skill factor. Each follower also carries
    /// the leader's snapshotted movement and attack-speed bonuses in its own haste effect.
    /// </summary>
    internal static class HordeEffect
    {
        internal const int SpawnFactor = 2;
        internal const float HealthShare = 0.5f;
        internal const float DamageShare = 0.5f;

        /// <summary>
        /// GetStableHashCode gives the same key on every run and every peer, unlike
        /// string.GetHashCode.
        /// </summary>
        private static readonly int HordeKey = "tt_cultist_horde".GetStableHashCode();
        /// <summary>The leader's movement bonus, snapshotted for the horde.</summary>
        private static readonly int MoveSpeedKey = "cultist_horde_move_speed_pct".GetStableHashCode();
        /// <summary>The leader's attack-speed bonus, snapshotted for the horde.</summary>
        private static readonly int AttackSpeedKey = "cultist_horde_attack_speed_pct".GetStableHashCode();
        private static readonly int HasteHash = SE_CultistHordeHaste.Hash;

        /// <summary>Whether the creature behind this ZDO was called as part of a horde.</summary>
        internal static bool IsHorde(ZDO zdo) => zdo.GetBool(HordeKey);

        public static void Register()
        {
            Core.ZdoSyncService.RegisterFloat("cultist_horde_move_speed_pct");
            Core.ZdoSyncService.RegisterFloat("cultist_horde_attack_speed_pct");
            LeaderTarget.RegisterLeader(player => Core.TalentRuntimeService.HasTalent(player, "cultist_horde"));
            LeaderTarget.RegisterFollower((follower, _) => IsHorde(follower));
        }

        /// <summary>Horde creatures animate their attacks faster by their haste effect's attack speed.</summary>
        public static void RegisterAnimationSpeed() => AnimationSpeedManager.Add(AttackAnimationSpeed, 400);

        /// <summary>Skips everything while no haste effect is alive, and never touches players.</summary>
        private static double AttackAnimationSpeed(Character character, double speed)
        {
            // The count check comes first so that creatures skip the status-effect lookups while
            // no haste effect exists anywhere.
            if (SE_CultistHordeHaste.ActiveCount == 0 || character is Player) return speed;
            SEMan seMan = character.GetSEMan();
            if (!seMan.HaveStatusEffect(HasteHash)) return speed;
            // Only the owner of the creature's network object speeds the animation up, and only
            // during an attack. For example, an AttackSpeed of 0.25 gives 1.25 times the speed.
            if (character.m_nview == null || !character.m_nview.IsOwner() || !character.InAttack()) return speed;
            return seMan.GetStatusEffect(HasteHash) is SE_CultistHordeHaste haste ? speed * (1 + haste.AttackSpeed) : speed;
        }

        /// <summary>Doubles what the ritual calls when the caster has the talent; returns whether it did.</summary>
        internal static bool OnSpawnSetup(Player player, SpawnAbility spawn)
        {
            if (!Core.TalentRuntimeService.HasTalent(player, "cultist_horde")) return false;
            // For example, a ritual calling 1 to 3 followers now calls 2 to 6.
            spawn.m_minToSpawn *= SpawnFactor;
            spawn.m_maxToSpawn *= SpawnFactor;
            // Only a positive cap is doubled; zero or less stays as it is.
            if (spawn.m_maxSpawned > 0) spawn.m_maxSpawned *= SpawnFactor;
            return true;
        }

        /// <summary>Halves the creature's maximum health.</summary>
        private static void Halve(Character creature) => creature.SetMaxHealth(creature.GetMaxHealth() * HealthShare);

        /// <summary>
        /// Marks a freshly called creature as horde: doubles its instance cap, halves its damage through
        /// the random skill factor and its health, and gives it the leader's snapshotted haste.
        /// </summary>
        internal static void Tag(Player leader, Character? creature, ZDO zdo)
        {
            if (creature == null) return;
            zdo.Set(HordeKey, true);
            // The same rule applies to the instance cap: only a positive value is doubled.
            int cap = zdo.GetInt(ZDOVars.s_maxInstances, 0);
            if (cap > 0) zdo.Set(ZDOVars.s_maxInstances, cap * SpawnFactor);
            // A missing factor counts as 1, so the damage is halved. An existing factor of 1.5
            // becomes 0.75.
            zdo.Set(ZDOVars.s_randomSkillFactor, zdo.GetFloat(ZDOVars.s_randomSkillFactor, 1f) * DamageShare);
            // The horde flag is written before halving, so SetupMaxHealthPatch recognises the
            // creature whenever its health is set up again.
            Halve(creature);
            ZDO? leaderZdo = leader.m_nview != null ? leader.m_nview.GetZDO() : null;
            if (leaderZdo != null) Hasten(creature, leaderZdo);
        }

        /// <summary>
        /// Gives a horde creature its own haste effect from the bonuses snapshotted on the leader, unless
        /// it already has one or there is no bonus.
        /// </summary>
        private static void Hasten(Character creature, ZDO leaderZdo)
        {
            SEMan seMan = creature.GetSEMan();
            if (seMan.HaveStatusEffect(HasteHash)) return;
            float moveSpeed = leaderZdo.GetFloat(MoveSpeedKey);
            float attackSpeed = leaderZdo.GetFloat(AttackSpeedKey);
            // With both bonuses at zero or below, no effect is added.
            if (moveSpeed <= 0 && attackSpeed <= 0) return;
            // Movement speed goes in as a whole percent through itemLevel, and the haste's
            // SetLevel divides it by 100 again. For example, 0.153 rounds to 15 and becomes 0.15.
            seMan.AddStatusEffect(HasteHash, resetTime: false, Mathf.RoundToInt(moveSpeed * 100), attackSpeed);
        }

        /// <summary>A tamed horde creature keeps its halved health whenever its maximum is set up again.</summary>
        [HarmonyPatch(typeof(Character), nameof(Character.SetupMaxHealth))]
        private static class SetupMaxHealthPatch
        {
            private static void Postfix(Character __instance)
            {
                // Players and untamed creatures are left alone.
                if (__instance.IsPlayer() || !__instance.IsTamed()) return;
                ZDO? zdo = __instance.m_nview != null ? __instance.m_nview.GetZDO() : null;
                // For example, a creature set up with 200 maximum health ends with 100.
                if (zdo != null && IsHorde(zdo)) Halve(__instance);
            }
        }

        /// <summary>A hasted creature's next attack comes sooner, shortening the AI attack interval by its attack speed.</summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.Start))]
        private static class AttackIntervalPatch
        {
            private static void Postfix(bool __result, Humanoid character, ItemDrop.ItemData weapon)
            {
                if (!__result || SE_CultistHordeHaste.ActiveCount == 0 || character is Player || weapon == null) return;
                if (character.GetSEMan().GetStatusEffect(HasteHash) is not SE_CultistHordeHaste haste || haste.AttackSpeed <= 0f) return;
                // The last attack time moves back so that the interval is divided by (1 +
                // AttackSpeed). For example, with a 2 s interval and 0.5 speed it moves back 0.667
                // s, and the next attack comes after 1.333 s.
                weapon.m_lastAttackTime -= weapon.m_shared.m_aiAttackInterval * haste.AttackSpeed / (1f + haste.AttackSpeed);
            }
        }

        /// <summary>A tamed horde creature without its haste effect picks it up again from its leader.</summary>
        [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.FindEnemy))]
        private static class FindEnemyPatch
        {
            private static void Postfix(BaseAI __instance, Character ___m_character)
            {
                // Only tamed creatures driven by MonsterAI are considered.
                if (___m_character == null || !___m_character.IsTamed() || __instance is not MonsterAI) return;
                ZDO? zdo = ___m_character.m_nview != null ? ___m_character.m_nview.GetZDO() : null;
                if (zdo == null || !IsHorde(zdo)) return;
                ZDO? leaderZdo = Followers.LeaderZdo(___m_character);
                // Hasten returns early when the effect is already present, so calling it on every
                // search adds at most one effect.
                if (leaderZdo != null) Hasten(___m_character, leaderZdo);
            }
        }
    }
}
