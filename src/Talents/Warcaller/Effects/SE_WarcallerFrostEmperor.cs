/*
 * Frost Emperor slow: a 4s effect that attaches the vfx_Frost prefab and lowers movement speed by
 * the fraction in skillLevel. It shows no icon text.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    public class SE_WarcallerFrostEmperor : SE_HealthBarStats
    {
        public const string EffectName = "TT_Warcaller_FrostEmperor";

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_frost_emperor_buff_name";
            m_ttl = 4f;
            m_icon = IconRegistry.Get("warcaller.frost_emperor");
            // The effect list is built from a prefab looked up through ZNetScene.instance, so the
            // scene must be loaded when Setup runs.
            m_startEffects = new EffectList
            {
                m_effectPrefabs = new[]
                {
                    new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("vfx_Frost"), m_enabled = true, m_attach = true }
                }
            };
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Negated, so a skillLevel of 0.3 gives a speed modifier of -0.3, a 30% slow.
            m_speedModifier = -skillLevel;
        }

        public override string GetIconText() => "";
    }
}
