using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warcaller.Effects
{
    /// <summary>
    /// Storm Lord overcharge: carries the stack count (up to 8), shown as the icon text, and turns
    /// off the overcharged hand effect when it ends.
    /// </summary>
    public class SE_WarcallerStormLord : StatusEffect
    {
        public const string EffectName = "TT_Warcaller_StormLord_Overcharge";
        public const float StackDuration = 10f;

        public static int Hash => EffectName.GetStableHashCode();

        public int Stacks { get; private set; }

        public override void Setup(Character character)
        {
            m_name = "$tt_warcaller_storm_lord_se_name";
            // The stack count is shown through the icon text below.
            m_tooltip = "";
            // Each stack refresh holds the effect for another 10s.
            m_ttl = StackDuration;
            m_icon = IconRegistry.Get("warcaller.storm_lord");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The stack count arrives through itemLevel, not skillLevel.
            Stacks = itemLevel;
        }

        /// <summary>
        /// Switches the overcharged hand effect on or off.
        /// </summary>
        internal static void SetOverchargedVfx(Character character, bool active) =>
            TalentHandVfx.SetActive(character, "warcaller_storm_lord_vfx_active", active);

        public override void Stop()
        {
            // Turning the hand effect off here clears it however the overcharge ends, expiry
            // included.
            SetOverchargedVfx(m_character, active: false);
            base.Stop();
        }

        /// <summary>
        /// Example: 3 stacks shows "3/8"; 8 or more shows MAX.
        /// </summary>
        public override string GetIconText() => Stacks >= 8
            ? "MAX"
            : $"{Stacks}/8";
    }
}
