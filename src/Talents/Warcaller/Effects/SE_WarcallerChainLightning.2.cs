using Core;
using Integration;
using Jotunn.Managers;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    // -----------------------------------------------------------------------
    // Chain Lightning debuff SE. Carries the debuff attribute that Storm
    // Lord's detonation looks for and publishes the creature armour debuff
    // for its level while it runs.
    // -----------------------------------------------------------------------
    public class SE_WarcallerChainLightning : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_ChainLightning";
        public static int Hash => EffectName.GetStableHashCode();

        public const float Duration = 10f;

        // Attribute flag marking a creature as carrying this debuff.
        public const StatusEffect.StatusAttribute DebuffAttribute = (StatusEffect.StatusAttribute)(1 << 30);

        // Armour debuff used when the level is zero.
        private const float DefaultArmorPct = 0.2f;

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_chain_lightning_se_name";
            m_tooltip = "$tt_warcaller_chain_lightning_se_desc";
            m_ttl = Duration;
            m_icon = IconRegistry.Get("warcaller.chain_lightning");
            m_startEffects = StatusEffectVfx.StartEffects("vfx_warcaller_shocked");
            // The flag is set before base.Setup so the attribute is present for the whole run.
            m_attributes |= DebuffAttribute;
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        // Re-application resets the ttl; replay the start effects with it.
        public override void ResetTime()
        {
            base.ResetTime();
            TriggerStartEffects();
        }

        public override void Stop()
        {
            // Clear the published armour debuff.
            Balance.CreatureArmor.PublishDebuff(m_character,
                Balance.CreatureArmor.ChainLightningDebuffKey, 0f);
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        // A zero level falls back to the default armour debuff.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Republished on every level change, so a repeated hit updates the debuff to the
            // newest percentage.
            Balance.CreatureArmor.PublishDebuff(m_character,
                Balance.CreatureArmor.ChainLightningDebuffKey,
                skillLevel > 0f ? skillLevel : DefaultArmorPct);
        }
    }
}
