using Integration;
using M2Core.UI;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    /// <summary>
    /// Lethal Patience: a short-lived effect kept alive while charging. It shows the current damage
    /// bonus as icon text and steps the hand glow through three stages as the charge builds.
    /// </summary>
    public class SE_ValkyrieLethalPatience : SE_HealthBarStats
    {
        public const string EffectName = "TT_Valkyrie_LethalPatience";

        // Hand glow keys, one per charge stage.
        private static readonly string[] GlowStageKeys =
        {
            "valkyrie_lethal_patience_glow1_vfx_active",
            "valkyrie_lethal_patience_glow2_vfx_active",
            "valkyrie_lethal_patience_glow3_vfx_active"
        };

        public static int Hash => EffectName.GetStableHashCode();

        private int _glowStage;

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_lethal_patience_name";
            m_tooltip = "$tt_valkyrie_lethal_patience_desc";
            // 0.1s ttl, so it ends almost at once unless it keeps being refreshed while charging.
            m_ttl = 0.1f;
            m_icon = UiSprites.Get("skill_sneak");
            base.Setup(character);
            // Reset after base.Setup, so the glows switch on once the charge reaches the first
            // stage.
            _glowStage = 0;
            TalentHandVfx.SetActive(character, "valkyrie_lethal_patience_charging_vfx_active", active: true);
        }

        /// <summary>
        /// Switches the hand glow only when the charge stage changes.
        /// </summary>
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            // Example: charge 0.5 × 3 = 1.5 gives stage 1. The 0.001 keeps a charge of 2/3, which
            // can compute to 1.9999, from flooring to stage 1 instead of 2.
            int stage = Mathf.FloorToInt(ValkyrieLethalPatienceEffect.ChargeFraction * GlowStageKeys.Length + 0.001f);
            if (stage == _glowStage)
                return;
            _glowStage = stage;
            SetGlowStage(m_character, stage);
        }

        public override void Stop()
        {
            TalentHandVfx.SetActive(m_character, "valkyrie_lethal_patience_charging_vfx_active", active: false);
            // Stage 0 turns every glow off.
            SetGlowStage(m_character, 0);
            base.Stop();
        }

        private static void SetGlowStage(Character character, int stage)
        {
            for (int i = 0; i < GlowStageKeys.Length; i++)
                TalentHandVfx.SetActive(character, GlowStageKeys[i], stage > i);
        }

        public override string GetIconText()
        {
            float pct = ValkyrieLethalPatienceEffect.CurrentBonus;
            // Example: 0.25 shows "+25%". A bonus near zero shows nothing.
            return pct > 0.001f ? $"+{pct * 100f:0}%" : "";
        }
    }
}
