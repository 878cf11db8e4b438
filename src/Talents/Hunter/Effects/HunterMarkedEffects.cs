/*
 * Holds the two status effects of Hunters Mark. SE_HunterMarked is a timed debuff on the marked
 * target; its skill level is copied onto the target's ZDO under StaminaZdoKey, which other clients
 * can read. SE_HunterMarkStamina gives stamina equal to its skill level each time its level is
 * set. Each class exposes Hash, built from its EffectName, for lookups by hash.
 */
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter.Effects
{
    // Hunters Mark target SE: a 10s debuff shown beside the health bar.
    public class SE_HunterMarked : SE_HealthBarStats
    {
        public const string EffectName = "TT_Hunter_Marked";
        public const float Duration = 10f;

        // The mark's stamina value, stored on the target's ZDO.
        public const string StaminaZdoKey = "tt_hunter_mark_stamina";

        /// <summary>
        /// Built from the stable hash of the name, so each client computes the same value.
        /// </summary>
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_hunter_hunters_mark_name";
            m_tooltip = "$tt_hunter_hunters_mark_desc";
            m_ttl = Duration;
            m_icon = Integration.IconRegistry.Get("hunter.hunters_mark");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_hunter_marked");
            // The name, duration, icon and start effects are assigned before base.Setup runs.
            base.Setup(character);
            // Runs after base.Setup, once the start effect instances exist.
            Integration.StatusEffectVfx.MoveToTop(m_startEffectInstances, character);
        }

        // Re-marking refreshes the full Duration and restarts the visual.
        protected override bool RestartOnRefresh => true;

        public override void ResetTime()
        {
            base.ResetTime();
            // The refresh restarts the visual, so the new instances are moved to the top again.
            Integration.StatusEffectVfx.MoveToTop(m_startEffectInstances, m_character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The ZDO is null when the character or its network view is missing, and then nothing
            // is stored.
            var zdo = m_character != null && m_character.m_nview != null
                ? m_character.m_nview.GetZDO() : null;
            // Writes only on a change. For example, with 0 stored and a skill level of 25, 25 is
            // written; a second call with 25 skips the write.
            if (zdo != null && !Mathf.Approximately(zdo.GetFloat(StaminaZdoKey), skillLevel))
                zdo.Set(StaminaZdoKey, skillLevel);
        }
    }

    // The stamina of Hunters Mark, added to the character once per application.
    public class SE_HunterMarkStamina : SE_Stats
    {
        public const string EffectName = "TT_Hunter_MarkStamina";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            // The lifetime equals the length of the shared stamina visual.
            m_ttl = Integration.StatusEffectVfx.Duration("vfx_shared_stamina");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_shared_stamina");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Stamina is added on every SetLevel call; a level of zero or less adds nothing.
            if (skillLevel > 0f && m_character != null)
                m_character.AddStamina(skillLevel);
        }

        // Each re-application restarts the start effects.
        public override void ResetTime()
        {
            base.ResetTime();
            // Plays the stamina visual again on each refresh.
            TriggerStartEffects();
        }
    }
}
