using System.Collections.Generic;

namespace Talents.Warcaller.Effects;

// Every TickInterval seconds the warcaller pulses the march buff to every player within Radius,
// including themselves; the value is amplified while Banner Bearer is active.
internal static class BattleMarchEffect
{
    internal const float Radius = 30f;
    internal const float TickInterval = 2f;
    private static readonly Talents.Shared.AuraPulse Pulse =
        new("vfx_warcaller_battle_march_pulse");

    public static void Register()
    {
        Core.SE_TalentPassives.RegisterSync(cache => _marchPct = cache.GetFloat("warcaller_battle_march_pct"));

        Core.SE_TalentPassives.RegisterUpdate((Character character, float dt) =>
        {
            if (_marchPct <= 0f) return;

            // The timer starts at 0, so the first pulse fires on the first update.
            _timer -= dt;
            // The pulse VFX advances every frame, not only on ticks.
            Pulse.Advance(dt);
            if (_timer > 0f) return;
            _timer = TickInterval;

            _buffer.Clear();
            Player.GetPlayersInRange(character.transform.position, Radius, _buffer);

            // With a march of 0.1 and an amplify of 0.5, players get 0.15.
            float effectivePct = BannerBearerEffect.IsActive
                               ? _marchPct * (1f + BannerBearerEffect.AmplifyPct)
                               : _marchPct;
            // allied = anyone but the caster
            bool alliesPresent = false;
            foreach (var ally in _buffer)
            {
                ally.GetSEMan().AddStatusEffect(_marchBuffHash, true, 0, effectivePct); // self-buff folded into the pulse
                // This is true only when another player is within Radius.
                if (ally != character) alliesPresent = true;
            }

            _buffer.Clear();
            Pulse.Tick(character, alliesPresent);
        });
    }

    private static float _marchPct;
    private static float _timer;
    private static readonly List<Player> _buffer = new();
    /// <summary>
    /// The hash is computed once rather than on every pulse.
    /// </summary>
    private static readonly int _marchBuffHash = "TT_Warcaller_MarchBuff".GetStableHashCode();
}
