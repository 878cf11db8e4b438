using Core;
using Integration;
using System.Collections.Generic;
using UnityEngine;

namespace Talents.Warcaller.Effects;

// ---------------------------------------------------------------------------
// Battle March — every TickInterval seconds, every player within Radius
// (the caster included) receives the march buff. When at least one other
// player was buffed, a pulse effect plays on the caster, at most once per
// PulseInterval.
// ---------------------------------------------------------------------------
internal static class BattleMarchEffect
{
    internal const float Radius = 30f;
    internal const float TickInterval = 2f;

    private static float _timer;
    // Starting at the interval lets the first tick that buffs an ally pulse
    // immediately.
    private const float PulseInterval = 5f;
    /// <summary>
    /// _sincePulse starts at PulseInterval so the first tick that buffs an ally pulses at once.
    /// </summary>
    private static float _sincePulse = PulseInterval;

    // March percentage from the talent cache.
    private static float _marchPct;

    private static readonly List<Player> _buffer = new();
    private static readonly int _marchBuffHash = StringExtensionMethods.GetStableHashCode("TT_Warcaller_MarchBuff");

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache => _marchPct = cache.GetFloat("warcaller_battle_march_pct", 0f));
        SE_TalentPassives.RegisterUpdate((character, dt) =>
        {
            if (_marchPct <= 0f) return;

            _timer -= dt;
            _sincePulse += dt;
            // The first update fires immediately because _timer starts at zero.
            if (_timer > 0f) return;
            _timer = TickInterval;

            _buffer.Clear();
            Player.GetPlayersInRange(character.transform.position, Radius, _buffer);

            // Banner Bearer amplifies the buff while active.
            float pct = BannerBearerEffect.IsActive ? _marchPct * (1f + BannerBearerEffect.AmplifyPct) : _marchPct;
            bool pulsedAnyAlly = false;
            foreach (Player p in _buffer)
            {
                // The caster is in range of itself and is always buffed; the 2.5s buff outlasts
                // the 2s tick.
                p.GetSEMan().AddStatusEffect(_marchBuffHash, true, 0, pct, -1);
                // Only another player counts towards the pulse.
                if (p != character) pulsedAnyAlly = true;
            }
            _buffer.Clear();

            if (pulsedAnyAlly && _sincePulse >= PulseInterval)
            {
                _sincePulse = 0f;
                StatusEffectVfx.PlayOnCharacter("vfx_warcaller_battle_march_pulse", character);
            }
        });
    }
}
