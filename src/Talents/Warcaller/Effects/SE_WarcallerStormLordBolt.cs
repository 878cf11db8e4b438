/*
 * Sets no name, tooltip or icon and changes no stats. Its only work is the start effect list built
 * in Setup.
 */
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Short-lived 1s carrier that plays the chain-lightning hit effect attached to its target.
    /// </summary>
    public class SE_WarcallerStormLordBolt : StatusEffect
    {
        public const string EffectName = "TT_Warcaller_StormLord_Bolt";

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "";
            m_tooltip = "";
            m_ttl = 1f;
            // The prefab is looked up through ZNetScene.instance at every Setup, so the scene must
            // be loaded when this runs.
            m_startEffects = new EffectList
            {
                m_effectPrefabs = new[]
                {
                    new EffectList.EffectData { m_prefab = ZNetScene.instance.GetPrefab("fx_chainlightning_hit"), m_enabled = true, m_attach = true }
                }
            };
            base.Setup(character);
        }
    }
}
