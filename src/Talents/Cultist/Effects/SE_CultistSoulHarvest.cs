/*
 * A one-second Eitr restore for the local player, added only while the soul-harvest talent value
 * is above zero. The amount is the talent share of maximum Eitr. It is worked out in Setup and
 * again before each refresh, so a refresh uses the current maximum.
 */
using HarmonyLib;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistSoulHarvest : SE_Stats
    {
        public const string EffectName = "TT_Cultist_SoulHarvest";
        private const float SignDuration = 1f;
        private const string SignEffect = "fx_radiation_hit";

        public static int Hash => EffectName.GetStableHashCode();

        public override bool CanAdd(Character character) =>
            character is Player player && player == Player.m_localPlayer &&
            Core.TalentRuntimeService.GetValue(player, "cultist_soul_harvest_eitr_pct", 0f) > 0f;

        public override void Setup(Character character)
        {
            m_ttl = SignDuration;
            m_startEffects = Integration.StatusEffectVfx.Valheim(SignEffect);
            if (character is Player player) m_eitrUpFront = Amount(player);
            base.Setup(character);
        }

        public override void ResetTime()
        {
            if (m_character is Player player) m_eitrUpFront = Amount(player);
            base.ResetTime();
            // Replays the vanilla sign effect on each refresh.
            TriggerStartEffects();
        }

        /// <summary>
        /// For example, a share of 0.1 with 200 maximum Eitr gives 20 Eitr.
        /// </summary>
        private static float Amount(Player player) =>
            Core.TalentRuntimeService.GetValue(player, "cultist_soul_harvest_eitr_pct", 0f) * player.GetMaxEitr();
    }
}
