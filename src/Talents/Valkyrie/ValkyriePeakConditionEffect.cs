/*
 * Tracks Peak Condition, a damage bonus that is active while health is at or above 90 percent. The
 * bonus comes from the talent cache on sync. Each update adds the marker status effect when the
 * condition holds, and AttackBonus reports the bonus value when the condition holds.
 */
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    internal static class ValkyriePeakConditionEffect
    {
        public const float HpThreshold = 0.90f;
        private static float _bonus = 0f;

        public static void Register()
        {
            Core.SE_TalentPassives.RegisterSync(cache => _bonus = cache.GetFloat("valkyrie_peak_condition_damage_pct", 0f));
            Core.SE_TalentPassives.RegisterUpdate(OnUpdate);
        }

        /// <summary>
        /// For example, 90 of 100 health (0.90) counts. 89 does not.
        /// </summary>
        public static bool IsActive(Character character) =>
            _bonus > 0f && character != null && character.GetHealthPercentage() >= HpThreshold;

        private static void OnUpdate(Character character, float dt)
        {
            var seman = character.GetSEMan();
            // This code only ever adds the effect; nothing here removes it when health drops.
            if (IsActive(character))
            {
                if (!seman.HaveStatusEffect(SE_ValkyriePeakCondition.Hash))
                    seman.AddStatusEffect(SE_ValkyriePeakCondition.Hash);
            }
        }

        public static float AttackBonus(Player player) => IsActive(player) ? _bonus : 0f;
    }
}
