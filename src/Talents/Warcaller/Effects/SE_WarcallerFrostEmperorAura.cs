/*
 * Carrier effect with no name or icon that plays the Frost Emperor aura visual for 3.5s through
 * its start effects. It sets no stat changes.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerFrostEmperorAura : StatusEffect
    {
        public const string EffectName = "TT_Warcaller_FrostEmperor_Aura";
        private const float Duration = 3.5f;

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_ttl = Duration;
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warcaller_frost_emperor_aura");
            base.Setup(character);
        }
    }
}
