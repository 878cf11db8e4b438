/*
 * A six-second health-bar effect that counts chill stacks and shows them on its icon.
 * SE_CultistFrozen removes it as soon as a freeze starts.
 */
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistChilled : SE_HealthBarStats
    {
        public const string EffectName = "TT_Cultist_Chilled";
        public static int Hash => EffectName.GetStableHashCode();

        public int Stacks { get; private set; }

        public override void Setup(Character character)
        {
            m_name = "$tt_cultist_chilled_name";
            m_tooltip = "$tt_cultist_chilled_desc";
            m_ttl = 6f;
            m_icon = Integration.IconRegistry.Get("se.cultist_chilled");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The stack count is the item level exactly as passed in; nothing clamps it to nine.
            Stacks = itemLevel;
        }

        /// <summary>
        /// Five stacks, for example, read "5/9".
        /// </summary>
        public override string GetIconText() => $"{Stacks}/9";
    }
}
