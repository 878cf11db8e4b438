/*
 * A one-shot heal for the local player, timed and shown by the shared health visuals. The amount
 * is applied once in SetLevel, and m_healthUpFront holds it only for that call.
 */
using HarmonyLib;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistBloodReturn : SE_Stats
    {
        public const string EffectName = "TT_Cultist_BloodReturn";

        public static int Hash => EffectName.GetStableHashCode();

        public override bool CanAdd(Character character) =>
            character is Player player && player == Player.m_localPlayer;

        /// <summary>
        /// Here the skill level is the flat amount; SE_CultistBloodMend overrides this.
        /// </summary>
        protected virtual float UpFront(float skillLevel) => skillLevel;

        public override void Setup(Character character)
        {
            m_ttl = Integration.StatusEffectVfx.Duration("vfx_shared_health");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_shared_health");
            m_healthUpFront = 0f;
            base.Setup(character);
        }

        public override void ResetTime()
        {
            // This is zeroed before the refresh, so no amount from an earlier SetLevel remains for
            // it to use.
            m_healthUpFront = 0f;
            base.ResetTime();
            TriggerStartEffects();
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The amount is set just for StartupEffects and cleared right after.
            m_healthUpFront = UpFront(skillLevel);
            StartupEffects();
            m_healthUpFront = 0f;
        }
    }
}
