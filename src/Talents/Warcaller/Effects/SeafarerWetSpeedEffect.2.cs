using Core;

namespace Talents.Warcaller.Effects;

// ---------------------------------------------------------------------------
// Seafarer's Currents — once a second, while the caster is wet, refreshes
// the caster's own speed buff at the talent's percentage.
// ---------------------------------------------------------------------------
internal static class SeafarerWetSpeedEffect
{
    private static float _wetSpeedPct;
    private static float _timer;

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache => _wetSpeedPct = cache.GetFloat("warcaller_seafarer_wet_speed_pct", 0f));
        SE_TalentPassives.RegisterUpdate((character, dt) =>
        {
            if (_wetSpeedPct <= 0f) return;

            _timer -= dt;
            if (_timer > 0f) return;
            // The wet check runs once a second; the 1.5s buff spans the gap between checks.
            _timer = 1f;

            if (!character.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet)) return;
            // Refreshes the buff only; leaving the water lets it lapse within 1.5s.
            character.GetSEMan().AddStatusEffect(SE_WarcallerSeafarerCurrents.Hash, true, 0, _wetSpeedPct);
        });
    }
}
