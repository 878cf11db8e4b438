using Core;

namespace Talents.Warcaller.Effects;

// ---------------------------------------------------------------------------
// Frost Emperor — every 3s, enemies within 15m receive the Frost Emperor
// slow. When any enemy was struck, the caster's aura indicator is refreshed.
// ---------------------------------------------------------------------------
internal static class FrostEmperorEffect
{
    internal const float TickInterval = 3f;

    private static float _slowPct;
    private static float _timer;

    private static readonly System.Collections.Generic.List<Character> _nearby = new();

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache => _slowPct = cache.GetFloat("warcaller_frost_emperor_slow_pct", 0f));
        SE_TalentPassives.RegisterUpdate((character, dt) =>
        {
            if (_slowPct <= 0f) return;

            _timer -= dt;
            if (_timer > 0f) return;
            _timer = TickInterval;

            _nearby.Clear();
            // Every enemy within 15m is slowed each 3s tick; the 4s slow outlasts the tick so it
            // stays continuous.
            Character.GetCharactersInRange(character.transform.position, 15f, _nearby);

            bool struckAny = false;
            foreach (Character other in _nearby)
            {
                if (!BaseAI.IsEnemy(character, other)) continue;
                struckAny = true;
                // Example: 0.2 slow with 0.5 amplify gives 0.3.
                float pct = BannerBearerEffect.IsActive ? _slowPct * (1f + BannerBearerEffect.AmplifyPct) : _slowPct;
                other.GetSEMan().AddStatusEffect(SE_WarcallerFrostEmperor.Hash, true, 0, pct, -1);
            }

            // The caster's aura indicator is reset on every tick that strikes
            // an enemy and lapses when none are in reach.
            if (struckAny)
                character.GetSEMan().AddStatusEffect(SE_WarcallerFrostEmperorAura.Hash, true, 0, 0f);
        });
    }
}
