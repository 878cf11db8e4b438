using Integration;
using Jotunn.Managers;

namespace Talents.Warcaller.Effects
{
    // -----------------------------------------------------------------------
    // Frost Emperor slow on an enemy — plays the vanilla frost effect while
    // it runs. The caster's indicator is SE_WarcallerFrostEmperorAura.
    // -----------------------------------------------------------------------
    public class SE_WarcallerFrostEmperor : SE_Stats
    {
        public const string EffectName = "TT_Warcaller_FrostEmperor";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_frost_emperor_buff_name";
            m_ttl = 4f;
            m_icon = IconRegistry.Get("warcaller.frost_emperor");
            m_startEffects = new EffectList
            {
                m_effectPrefabs = new EffectList.EffectData[]
                {
                    new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("vfx_Frost"), m_enabled = true, m_attach = true },
                }
            };
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop()
        {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        // The level is the slow fraction, applied as a negative speed modifier.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Example: 0.3 gives a -0.3 speed modifier.
            m_speedModifier = -skillLevel;
        }

        public override string GetIconText() => "";
    }
}
