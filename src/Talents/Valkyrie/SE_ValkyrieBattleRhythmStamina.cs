using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    /// <summary>
    /// Battle Rhythm stamina return: on the local player only, grants a share of max stamina up
    /// front and plays the stamina effect, replaying it whenever the timer is reset.
    /// </summary>
    public class SE_ValkyrieBattleRhythmStamina : SE_Stats
    {
        public const string EffectName = "TT_Valkyrie_BattleRhythm_Stamina";

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>
        /// Any character other than the local player is refused.
        /// </summary>
        public override bool CanAdd(Character character) => character is Player player && player == Player.m_localPlayer;

        public override void Setup(Character character)
        {
            // The ttl equals the visual's duration, so the effect ends with it.
            m_ttl = Integration.StatusEffectVfx.Duration("vfx_shared_stamina");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_shared_stamina");

            if (character is Player player)
                m_staminaUpFront = player.GetMaxStamina() * TalentRuntimeService.GetValue(player, "valkyrie_battle_rhythm_stamina_return_pct", 0f);

            base.Setup(character);
        }

        /// <summary>
        /// Replays the start effects on every refresh.
        /// </summary>
        public override void ResetTime()
        {
            base.ResetTime();
            TriggerStartEffects();
        }
    }
}
