/*
 * Provides the name, tooltip, icon and 20s length that the shared cooldown base reads through its
 * overrides. The name, tooltip and icon keys are the Weapon Flow talent's own.
 */
namespace Talents.Valkyrie
{
    /// <summary>
    /// Cooldown SE started when <see cref="SE_ValkyrieFlow"/> stops.
    /// </summary>
    public class SE_ValkyrieFlowCooldown : Talents.Shared.SE_TalentCooldown
    {
        public const string EffectName = "TT_Valkyrie_WeaponFlow_Cooldown";
        public const float Cooldown = 20f;

        public static int Hash => EffectName.GetStableHashCode();

        protected override string NameKey => "$tt_valkyrie_weapon_flow_name";
        protected override string TooltipKey => "$tt_valkyrie_weapon_flow_desc";
        protected override string IconKey => "valkyrie.weapon_flow";
        protected override float Seconds => Cooldown;
    }
}
