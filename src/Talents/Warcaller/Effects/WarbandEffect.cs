using System.Collections.Generic;
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Periodic pulse: every 2s refreshes the short-lived Warband buff on every player within 20m,
    /// stronger with each ally present (up to three), and drives the call pulse effect, which is
    /// eligible only while at least one ally is near.
    /// </summary>
    internal static class WarbandEffect
    {
        internal const float Radius = 20f;
        internal const float TickInterval = 2f;
        internal const int MaxAllies = 3;

        private static readonly AuraPulse Pulse = new("vfx_warcaller_warband_call");

        private static float _perPlayer;
        private static float _timer;
        private static readonly List<Player> _buffer = new();

        public static void Register()
        {
            SE_TalentPassives.RegisterSync(cache => _perPlayer = cache.GetFloat("warcaller_warband_per_player_pct", 0f));
            SE_TalentPassives.RegisterUpdate(OnUpdate);
        }

        /// <summary>
        /// Buff strength: the per-player share for the caster plus each ally, up to MaxAllies.
        /// </summary>
        internal static float Strength(int allies) => _perPlayer * (1 + Mathf.Min(allies, MaxAllies));

        private static void OnUpdate(Character character, float dt)
        {
            if (_perPlayer <= 0f)
                return;

            _timer -= dt;
            // The pulse advances every frame, so its timing is not tied to the 2s tick.
            Pulse.Advance(dt);
            if (_timer > 0f)
                return;
            _timer = TickInterval;

            _buffer.Clear();
            Player.GetPlayersInRange(character.transform.position, Radius, _buffer);
            // The caster counts in the list, so being alone gives 0 allies and the caster's own
            // share. An empty list gives −1 and a strength of 0.
            int allies = _buffer.Count - 1;
            // Example: 0.05 per player with 5 allies gives 0.05 × 4 = 0.2, because allies cap at
            // 3.
            float value = Strength(allies);
            foreach (Player p in _buffer)
                p.GetSEMan().AddStatusEffect(SE_WarcallerWarbandBuff.Hash, resetTime: true, 0, value);
            _buffer.Clear();

            Pulse.Tick(character, allies > 0);
        }
    }
}
