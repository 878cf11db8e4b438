using System.Collections.Generic;
using Core;
using Integration;
using UnityEngine;

namespace Talents.Warcaller.Effects;

// ---------------------------------------------------------------------------
// Lifeline — every 3 seconds, the most-wounded player within 30m below 70%
// health receives a heal over time worth the talent's percentage of their
// max health, unless a Lifeline heal is already running on them.
// ---------------------------------------------------------------------------
internal static class LifelineEffect
{
    internal const float Radius = 30f;
    internal const float HpThreshold = 0.7f;
    internal const float Interval = 3f;

    private static float _healPct;
    private static float _timer;

    private static readonly List<Player> _buffer = new();

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache =>
        {
            // The percentage is zero without the talent flag, which stops the update loop.
            _healPct = cache.HasFlag("warcaller_lifeline")
                ? cache.GetFloat("warcaller_lifeline_heal_pct", 0f)
                : 0f;
        });
        SE_TalentPassives.RegisterUpdate((character, dt) =>
        {
            if (_healPct <= 0f) return;

            _timer -= dt;
            if (_timer > 0f) return;
            _timer = Interval;

            _buffer.Clear();
            Player.GetPlayersInRange(character.transform.position, Radius, _buffer);

            // Most-wounded player in range, strictly under the threshold.
            Player candidate = null;
            // Starting at the threshold means only players below 70% can be picked; ties keep the
            // first one found.
            float lowest = HpThreshold;
            foreach (Player p in _buffer)
            {
                float pct = p.GetHealthPercentage();
                if (pct < lowest)
                {
                    lowest = pct;
                    candidate = p;
                }
            }

            // While a Lifeline heal is running on the most wounded player, nobody else is healed
            // that tick.
            if (candidate != null && !TalentStatusAttributes.Has(candidate, SE_WarcallerLifeline.HealingAttribute))
            {
                // Example: 0.2 of 500 max health is 100 health, 150 with a 0.5 amplify.
                float amount = _healPct * candidate.GetMaxHealth();
                if (BannerBearerEffect.IsActive) amount *= 1f + BannerBearerEffect.AmplifyPct;
                candidate.GetSEMan().AddStatusEffect(SE_WarcallerLifeline.Hash, false, 0, amount);

                // Visual cue on the caster when the heal lands on someone else.
                if (candidate != character)
                    StatusEffectVfx.PlayOnCharacter("vfx_warcaller_lifeline_give", character);
            }
            _buffer.Clear();
        });
    }
}
