/*
 * Chain-lightning shock: a 10s effect, restarted on refresh, that plays the shocked visual and
 * tags the target with a custom attribute bit. SetLevel publishes an armor debuff under the
 * chain-lightning key, and Stop publishes 0 for that key.
 */
using Balance;
using M2Core.UI;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerChainLightning : SE_HealthBarStats
    {
        public const string EffectName = "TT_Warcaller_ChainLightning";
        public const float Duration = 10f;

        public static int Hash => EffectName.GetStableHashCode();

        protected override bool RestartOnRefresh => true;

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_chain_lightning_se_name";
            m_tooltip = "$tt_warcaller_chain_lightning_se_desc";
            m_ttl = Duration;
            m_icon = Integration.IconRegistry.Get("warcaller.chain_lightning");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warcaller_shocked");
            // Bit 30 is added with OR, so the attributes already set are kept.
            m_attributes |= (StatusEffect.StatusAttribute)(1 << 30);
            base.Setup(character);
        }

        /// <summary>
        /// Clears the published chain-lightning armor debuff when the shock ends.
        /// </summary>
        public override void Stop()
        {
            CreatureArmor.PublishDebuff(m_character, CreatureArmor.ChainLightningDebuffKey, 0f);
            base.Stop();
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // A skillLevel of zero or less falls back to 0.20, so a debuff is always published.
            // Example: 0 gives 0.20, and 0.35 gives 0.35.
            CreatureArmor.PublishDebuff(m_character, CreatureArmor.ChainLightningDebuffKey,
                skillLevel > 0f ? skillLevel : 0.20f);
        }
    }
}
