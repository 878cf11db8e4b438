/*
 * The sync callback caches the heal fraction, or 0 when the talent flag is missing. The update
 * callback counts a static timer down and scans nearby players once per interval. The heal goes
 * out as SE_WarcallerLifeline, with the total HP passed in as the skill level. The timer and the
 * player buffer are static and shared by every call of the update callback.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Periodic pulse: every 3s gives the most-injured player within 30m below 70% HP a heal over
    /// time scaled by their max HP, unless such a heal is already running on them.
    /// </summary>
    internal static class LifelineEffect
    {
        internal const float Radius = 30f;
        internal const float HpThreshold = 0.7f;
        internal const float Interval = 3f;

        private static float _healPct;
        private static float _timer;
        private static readonly List<Player> _buffer = new List<Player>();

        public static void Register()
        {
            SE_TalentPassives.RegisterSync(cache =>
                _healPct = cache.HasFlag("warcaller_lifeline")
                    ? cache.GetFloat("warcaller_lifeline_heal_pct", 0f)
                    : 0f);

            SE_TalentPassives.RegisterUpdate((character, dt) =>
            {
                // Nothing runs, not even the timer, without the talent. The timer starts at 0, so
                // the first update with the talent pulses at once.
                if (_healPct <= 0f)
                    return;
                _timer -= dt;
                if (_timer > 0f)
                    return;
                _timer = Interval;

                _buffer.Clear();
                Player.GetPlayersInRange(character.transform.position, Radius, _buffer);
                Player target = null;
                // Because the minimum starts at the threshold, only players strictly below 70% can
                // be picked. On a tie, the first one found is kept. Example: players at 0.65 and
                // 0.4 give the one at 0.4 as the target.
                float lowest = HpThreshold;
                foreach (Player p in _buffer)
                {
                    float pct = p.GetHealthPercentage();
                    if (pct < lowest)
                    {
                        lowest = pct;
                        target = p;
                    }
                }

                // Bit 28 is the attribute SE_WarcallerLifeline sets on itself. A target that is
                // already healing is skipped, and no other player is chosen in this pulse.
                if (target != null && !TalentStatusAttributes.Has(target, (StatusEffect.StatusAttribute)(1 << 28)))
                {
                    // Example: a 0.1 fraction and 200 max HP give 20 HP. With a Banner Bearer
                    // amplify of 0.25 this becomes 25 HP.
                    float heal = _healPct * target.GetMaxHealth();
                    if (BannerBearerEffect.IsActive)
                        heal *= 1f + BannerBearerEffect.AmplifyPct;
                    target.GetSEMan().AddStatusEffect(SE_WarcallerLifeline.Hash, false, 0, heal);
                    // The give visual plays on the caster only when the heal goes to another
                    // player.
                    if (target != character)
                        Integration.StatusEffectVfx.PlayOnCharacter("vfx_warcaller_lifeline_give", character);
                }
                _buffer.Clear();
            });
        }
    }
}
