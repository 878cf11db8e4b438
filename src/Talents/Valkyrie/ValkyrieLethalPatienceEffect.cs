/*
 * Charges a Lethal Patience damage bonus while the local player crouches. The charge ramps
 * linearly up to a cap in seconds that the talent cache sets on sync. The per-frame update grows
 * the charge and keeps the status effect refreshed. TryConsume spends the bonus and resets the
 * charge, but only while that effect is present.
 */
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    internal static class ValkyrieLethalPatienceEffect
    {
        private static float _rampSeconds   = 0f;
        private static float _maxBonus      = 0f;
        private static float _sneakDuration = 0f;

        /// <summary>
        /// The bonus is the fraction of the ramp filled, times the max. With a 4 second ramp, a 0.4
        /// max and 2 seconds of sneaking, the bonus is 0.5 × 0.4 = 0.2.
        /// </summary>
        public static float CurrentBonus =>
            _rampSeconds > 0f && _maxBonus > 0f
                ? Mathf.Clamp01(_sneakDuration / _rampSeconds) * _maxBonus
                : 0f;

        public static float ChargeFraction =>
            _rampSeconds > 0f ? Mathf.Clamp01(_sneakDuration / _rampSeconds) : 0f;

        public static void ConsumeCharge() => _sneakDuration = 0f;

        public static float TryConsume(Player player)
        {
            float bonus = CurrentBonus;
            // No bonus is paid out, and the charge is kept, unless the Lethal Patience status
            // effect is active.
            if (bonus <= 0f || !player.GetSEMan().HaveStatusEffect(SE_ValkyrieLethalPatience.Hash))
                return 0f;
            ConsumeCharge();
            return bonus;
        }

        public static void Register()
        {
            Core.SE_TalentPassives.RegisterSync(cache =>
            {
                _rampSeconds = cache.GetFloat("valkyrie_lethal_patience_cap_sec", 0f);
                _maxBonus    = cache.GetFloat("valkyrie_lethal_patience_damage_pct", 0f);
            });

            Core.SE_TalentPassives.RegisterUpdate((character, dt) =>
            {
                if (!(character is Player player)) return;
                if (player != Player.m_localPlayer) return;
                bool sneaking = player.IsCrouching();
                // The charge grows only while crouching. An attack started with some charge keeps
                // both the charge and the effect alive, so the strike can still consume it.
                if (_rampSeconds > 0f && (sneaking || (player.InAttack() && _sneakDuration > 0f)))
                {
                    if (sneaking)
                        _sneakDuration = Mathf.Min(_sneakDuration + dt, _rampSeconds);
                    player.GetSEMan().AddStatusEffect(
                        SE_ValkyrieLethalPatience.Hash, resetTime: true);
                }
                else
                {
                    // Standing up outside an attack, or having no ramp configured, drops all
                    // charge.
                    _sneakDuration = 0f;
                }
            });
        }
    }
}
