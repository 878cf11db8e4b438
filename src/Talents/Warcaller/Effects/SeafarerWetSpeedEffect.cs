using Core;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Seafarer's Currents: while Wet, re-applies the 1.5s Seafarer Currents speed SE every second,
    /// so the speed gain stops shortly after the player is no longer wet.
    /// </summary>
    internal static class SeafarerWetSpeedEffect
    {
        private static float _wetSpeedPct;
        private static float _timer;

        public static void Register()
        {
            SE_TalentPassives.RegisterSync(cache => _wetSpeedPct = cache.GetFloat("warcaller_seafarer_wet_speed_pct", 0f));

            SE_TalentPassives.RegisterUpdate((character, dt) =>
            {
                if (_wetSpeedPct <= 0f)
                    return;
                _timer -= dt;
                if (_timer > 0f)
                    return;
                // The timer resets even when the player is dry, so a new Wet is noticed within a
                // second.
                _timer = 1f;

                if (!character.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet))
                    return;

                // Re-applying every 1s against the 1.5s ttl leaves 0.5s of overlap, so the buff
                // does not lapse between checks.
                character.GetSEMan().AddStatusEffect(SE_WarcallerSeafarerCurrents.Hash, resetTime: true, 0,
                    _wetSpeedPct);
            });
        }
    }
}
