/*
 * Gives an attack bonus in proportion to the player's current health. A talent-cache sync stores
 * the per-step factor, or 0 when the talent flag is absent. AttackBonus computes the bonus on
 * request.
 */
using System.Globalization;

using Core;
using Talents.Shared;

namespace Talents.Bulwark.Effects
{
    // Attack bonus that grows with the player's current health, one step per HpPerStep health.
    internal static class BulwarksEdgeEffect
    {
        internal const float HpPerStep = 25f;
        private static float _factor;

        public static void Register()
        {
            // The step size is passed as the text "25" so that stat labels can show it.
            TalentStatLabels.SetExtraArgs("bulwarks_edge_bonus", new[] { HpPerStep.ToString("0", CultureInfo.InvariantCulture) });
            SE_TalentPassives.RegisterSync(cache =>
                _factor = cache.HasFlag("bulwarks_edge") ? cache.GetFloat("bulwarks_edge_bonus") : 0f);
        }

        /// <summary>
        /// Steps are fractional: at a factor of 0.02, 100 health gives 4 * 0.02 = 0.08, and 110
        /// health gives 4.4 * 0.02 = 0.088.
        /// </summary>
        internal static float AttackBonus(Player player) =>
            _factor > 0f ? player.GetHealth() / HpPerStep * _factor : 0f;
    }
}
