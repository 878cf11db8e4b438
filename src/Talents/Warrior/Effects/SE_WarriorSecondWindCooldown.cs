/*
 * Defines Second Wind's cooldown as a talent cooldown lasting 45 seconds, with its effect name and
 * stable hash exposed for lookups.
 */
using Talents.Shared;

namespace Talents.Warrior.Effects
{
    // Cooldown that blocks Second Wind from triggering again.
    public class SE_WarriorSecondWindCooldown : SE_TalentCooldown
    {
        public const string EffectName = "TT_Warrior_SecondWind_CD";
        public const float Cooldown    = 45f;

        /// <summary>
        /// The hash is recomputed from EffectName on each access. WarriorSecondWindEffect uses it
        /// to detect an active cooldown.
        /// </summary>
        public static int Hash => EffectName.GetStableHashCode();

        protected override string NameKey    => "$tt_warrior_second_wind_name";
        protected override string TooltipKey => "$tt_warrior_second_wind_desc";
        protected override string IconKey    => "warrior.second_wind";

        protected override float Seconds => Cooldown;
    }
}
