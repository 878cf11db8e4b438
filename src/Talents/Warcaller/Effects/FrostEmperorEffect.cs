using System.Collections.Generic;

namespace Talents.Warcaller.Effects;

// Every TickInterval seconds, slows enemies within Radius by the talent's slow percentage (amplified
// while Banner Bearer is active), and shows the aura on the warcaller when any enemy was hit.
internal static class FrostEmperorEffect
{
    internal const float TickInterval = 3f; // how often the AoE slow pulses, in seconds
    internal const float Radius = 15f;

    private static float _slowPct;
    private static float _timer;

    public static void Register()
    {
        Core.SE_TalentPassives.RegisterSync(cache => _slowPct = cache.GetFloat("warcaller_frost_emperor_slow_pct"));

        Core.SE_TalentPassives.RegisterUpdate((character, dt) =>
        {
            if (_slowPct <= 0f) return;

            _timer -= dt;
            // The timer starts at 0, so the first slow lands on the first update.
            if (_timer > 0f) return;

            _timer = TickInterval;

            _nearby.Clear();
            Character.GetCharactersInRange(character.transform.position, Radius, _nearby);
            bool anyEnemies = false;
            foreach (var enemy in _nearby)
            {
                // IsEnemy leaves out the caster and allies.
                if (!BaseAI.IsEnemy(character, enemy)) continue;
                anyEnemies = true;

                // With a slow of 0.2 and an amplify of 0.5, the slow becomes 0.3.
                float effectivePct = BannerBearerEffect.IsActive
                    ? _slowPct * (1f + BannerBearerEffect.AmplifyPct)
                    : _slowPct;
                enemy.GetSEMan().AddStatusEffect(SE_WarcallerFrostEmperor.Hash, true, 0, effectivePct);
            }

            // The aura is shown only on ticks that slowed at least one enemy.
            if (anyEnemies)
                character.GetSEMan().AddStatusEffect(SE_WarcallerFrostEmperorAura.Hash, true, 0, 0);
        });
    }

    private static readonly List<Character> _nearby = new();
}
