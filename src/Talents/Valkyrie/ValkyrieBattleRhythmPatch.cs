/*
 * Grants Battle Rhythm stamina when a hit lands. The SpawnOnHit postfix runs for the local player,
 * and only for a one-handed-family melee weapon on the final level of a multi-level attack chain.
 * It adds the stamina status effect at most once per Attack instance, which a weak-keyed table
 * tracks. The talent's return percentage only decides whether the effect fires; the value is not
 * passed along.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using Integration;
using Talents.Shared;

namespace Talents.Valkyrie
{
    // Battle Rhythm is intentionally scoped: the last chain strike of the supported
    // melee weapon families returns stamina once per attack when the strike lands.
    public static class ValkyrieBattleRhythmPatch
    {
        private static bool IsSupportedMeleeAttack(Attack attack)
        {
            var attackType = attack?.m_attackType;
            // A missing attack type, or any enum value after Vertical, is rejected. Only attack
            // types ordered at or before Vertical pass.
            if (!attackType.HasValue || attackType.Value > Attack.AttackType.Vertical)
                return false;

            var weapon = attack.GetWeapon();
            // When there is no weapon, the skill falls back to the enum's default value, which is
            // then checked against the six listed families.
            var skill = weapon?.m_shared?.m_skillType ?? default;
            return skill == Skills.SkillType.Swords
                || skill == Skills.SkillType.Knives
                || skill == Skills.SkillType.Clubs
                || skill == Skills.SkillType.Axes
                || skill == Skills.SkillType.Polearms
                || skill == Skills.SkillType.Spears;
        }

        private static bool IsLastChainStrike(Attack attack)
        {
            // A chain with 0 or 1 levels has no "last" strike. For 3 levels, only index 2
            // qualifies.
            if (attack == null || attack.m_attackChainLevels <= 1)
                return false;
            return attack.m_currentAttackCainLevel == attack.m_attackChainLevels - 1;
        }

        [HarmonyPatch(typeof(Attack), nameof(Attack.SpawnOnHit))]
        private static class AttackSpawnOnHitPatch
        {
            private static void Postfix(Attack __instance)
            {
                if (!(__instance?.m_character is Player player)
                    || player != Player.m_localPlayer)
                    return;

                if (!IsSupportedMeleeAttack(__instance))
                    return;
                if (!IsLastChainStrike(__instance))
                    return;

                // SpawnOnHit can run more than once for the same attack. This per-attack flag
                // keeps the refund to one per swing.
                var state = RefundStates.GetOrCreateValue(__instance);
                if (state.Refunded)
                    return;

                var rt = Core.TalentRuntimeService.Get(player);
                if (rt == null)
                    return;

                float pctReturn = rt.Cache.GetFloat("valkyrie_battle_rhythm_stamina_return_pct", 0f);
                if (pctReturn <= 0f)
                    return;

                // resetTime refreshes the duration if the stamina effect is already active.
                player.GetSEMan().AddStatusEffect(
                    SE_ValkyrieBattleRhythmStamina.Hash,
                    resetTime: true);
                state.Refunded = true;
            }
        }

        // Tracks the refund per attack instance without keeping attacks alive.
        private static readonly ConditionalWeakTable<Attack, RefundState> RefundStates =
            new ConditionalWeakTable<Attack, RefundState>();

        private sealed class RefundState
        {
            public bool Refunded;
        }
    }
}
