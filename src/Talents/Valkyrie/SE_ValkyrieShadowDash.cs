/*
 * Shadow Dash: a 2s speed buff with a start visual whose timer restarts on each refresh. The speed
 * bonus is read from the player's talent cache.
 */
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    public class SE_ValkyrieShadowDash : SE_HealthBarStats
    {
        public const string EffectName = "TT_Valkyrie_ShadowDash";
        public const float Duration = 2f;

        public static int Hash => EffectName.GetStableHashCode();

        protected override bool RestartOnRefresh => true;

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_shadow_dash_name";
            m_tooltip = "$tt_valkyrie_shadow_dash_desc";
            m_ttl = Duration;
            m_icon = IconRegistry.Get("valkyrie.shadow_dash");
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_valkyrie_shadow_dash");
            // Only players with a talent runtime get the bonus. Creatures, and players without a
            // runtime, keep the default m_speedModifier. The value is read here in Setup only.
            if (character is Player player)
            {
                TalentRuntime runtime = TalentRuntimeService.Get(player);
                if (runtime != null)
                    m_speedModifier = runtime.Cache.GetFloat("valkyrie_shadow_dash_speed_pct", 0f);
            }
            base.Setup(character);
        }
    }
}
