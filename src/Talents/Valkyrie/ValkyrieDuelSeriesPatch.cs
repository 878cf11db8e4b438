/*
 * Builds a damage bonus over consecutive melee or unarmed hits by the local player on one
 * non-player target. The hit count and the last-hit time live in the talent runtime's custom
 * storage. The current target is kept in a single static field. Each qualifying hit adds to
 * DamagePot a bonus in proportion to the stacks and shows the resulting multiplier as floating
 * text.
 */
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    public static class ValkyrieDuelSeriesPatch
    {
        public const float ComboTimeout = 5f;
        internal const int MaxStacks = 25;

        private struct DuelSeriesState
        {
            public int Stacks;
            public float LastHitTime;
        }

        /// <summary>
        /// Only one target is tracked at a time. Hitting a different creature restarts the count.
        /// </summary>
        private static Character _currentTarget;

        // Stacks melee hits on the current target.
        public static void OnCharacterDamagePrefix(Character instance, HitData hit)
        {
            if (hit == null) return;
            if (!(hit.GetAttacker() is Player attacker)) return;
            if (attacker != Player.m_localPlayer) return;
            if (instance == null || instance == attacker || instance.IsPlayer()) return;
            if (!IsSupportedMeleeSkill(hit.m_skill)) return;

            var rt = Core.TalentRuntimeService.Get(attacker);
            if (rt == null) return;

            // Without the talent, both the target and the stored stacks are cleared, so a combo
            // cannot carry over once the talent is regained.
            if (!rt.Cache.HasFlag("valkyrie_duel_series"))
            {
                _currentTarget = null;
                rt.SetCustom("valk.duel_series_state", default(DuelSeriesState));
                return;
            }

            var state = rt.GetCustom("valk.duel_series_state", default(DuelSeriesState));
            // The count resets if the target changed, or if more than 5 seconds passed since the
            // last hit.
            if (instance != _currentTarget || Time.time - state.LastHitTime > ComboTimeout)
                state.Stacks = 0;

            _currentTarget = instance;
            // Stacks cap at 25. Hits after that keep refreshing the time but add nothing.
            state.Stacks = Mathf.Min(MaxStacks, state.Stacks + 1);
            state.LastHitTime = Time.time;

            float maxPct = rt.Cache.GetFloat("valkyrie_duel_series_max_damage_pct", 0f);
            if (maxPct > 0f)
            {
                // Each stack is worth maxPct/25. With maxPct 0.5 and 10 stacks, the bonus is 0.2,
                // shown as a 1.2 multiplier.
                float bonus = (maxPct / MaxStacks) * state.Stacks;
                DamagePot.AddHitBonus(bonus);
                ShowComboMultiplier(instance, hit, 1f + bonus);
            }

            // DuelSeriesState is a struct read by value, so the updated copy must be written back,
            // or the stacks are lost.
            rt.SetCustom("valk.duel_series_state", state);
        }

        private static void ShowComboMultiplier(Character target, HitData hit, float multiplier)
        {
            // A zero hit point is treated as missing, and the target's center is used instead.
            Vector3 hitPoint = hit.m_point != Vector3.zero
                ? hit.m_point
                : target.GetCenterPoint();
            DamageTextHelper.ShowBonusPercent(hitPoint, multiplier);
        }

        private static bool IsSupportedMeleeSkill(Skills.SkillType skill)
        {
            switch (skill)
            {
                case Skills.SkillType.Swords:
                case Skills.SkillType.Knives:
                case Skills.SkillType.Clubs:
                case Skills.SkillType.Axes:
                case Skills.SkillType.Polearms:
                case Skills.SkillType.Spears:
                case Skills.SkillType.Unarmed:
                    return true;
                default:
                    return false;
            }
        }
    }
}
