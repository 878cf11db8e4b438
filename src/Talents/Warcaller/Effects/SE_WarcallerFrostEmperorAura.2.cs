using Integration;

namespace Talents.Warcaller.Effects
{
    // The caster's indicator for Frost Emperor. 3.5s, re-applied (reset: true) by
    // FrostEmperorEffect on each tick that finds an enemy in range — so it spans
    // the cast and lapses once nobody is. No attributes — a pure indicator.
    public class SE_WarcallerFrostEmperorAura : StatusEffect
    {
        public const string EffectName = "TT_Warcaller_FrostEmperor_Aura";
        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>
        /// The 3.5s duration exceeds the 3s tick, so the aura only lapses when a tick finds no
        /// enemy.
        /// </summary>
        private const float Duration = 3.5f;

        public override void Setup(Character character)
        {
            m_ttl = Duration;
            m_startEffects = StatusEffectVfx.StartEffects("vfx_warcaller_frost_emperor_aura");
            base.Setup(character);
        }
    }
}
