/*
 * Sets the cooldown that follows the weapon swap burst: it reuses the burst's name, tooltip and
 * icon keys, and the base cooldown class makes it last 20 seconds.
 */
using Integration;
using Talents.Shared;

namespace Talents.Valkyrie
{
    public class SE_ValkyrieWeaponSwapCooldown : SE_TalentCooldown
    {
        public const string EffectName = "TT_Valkyrie_WeaponSwap_CD";
        public const float Cooldown = 20f;

        protected override string NameKey => "$tt_valkyrie_weapon_swap_name";
        protected override string TooltipKey => "$tt_valkyrie_weapon_swap_desc";
        protected override string IconKey => "valkyrie.weapon_swap";
        protected override float Seconds => Cooldown;
    }
}
