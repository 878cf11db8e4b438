using Core;
using Talents.Bulwark.Effects;
using Talents.Warcaller.Effects;
using Talents.Warrior.Effects;

namespace Talents.Shared;

// The order armor bonuses compose in.
public static class ArmorPot
{
    /// <summary>
    /// Every stage below builds on this one, adding one more bonus each time.
    /// </summary>
    public static float Passive(Player player) =>
        TalentRuntimeService.GetValue(player, "passive_armor_multiplier", 0f);

    /// <summary>
    /// Passive plus Even Ground; the name gives the bonus that is added next.
    /// </summary>
    public static float BeforeIronSkin(Player player)
    {
        var total = Passive(player);
        if (player.GetSEMan().GetStatusEffect(SE_WarriorEvenGround.Hash) is SE_WarriorEvenGround evenGround) total += evenGround.ArmorBonus;

        return total;
    }

    public static float BeforeRampart(Player player)
    {
        var total = BeforeIronSkin(player);
        if (player.GetSEMan().GetStatusEffect(SE_BulwarkIronSkin.Hash) is SE_BulwarkIronSkin ironSkin) total += ironSkin.ArmorBonus;

        return total;
    }

    public static float BeforeBannerBearer(Player player)
    {
        var total = BeforeRampart(player);
        if (player.GetSEMan().GetStatusEffect(SE_BulwarkRampart.Hash) is SE_BulwarkRampart rampart) total += rampart.ArmorBonus;

        return total;
    }

    // The full armor talent total, minus whatever Rampart's stand is holding.
    //
    // (1 + others) is where things stand with Rampart applied; the stand's own share is
    // divided back out of the armor.
    public static float WithoutRampart(Player player, float armor)
    {
        var statusEffects = player.GetSEMan();
        // Without Rampart active, the armor is returned unchanged.
        if (statusEffects.GetStatusEffect(SE_BulwarkRampart.Hash) is not SE_BulwarkRampart rampart) return armor;

        // others includes Rampart's own bonus, because BeforeBannerBearer adds it.
        var others = BeforeBannerBearer(player);
        if (statusEffects.GetStatusEffect(SE_WarcallerBannerBearerBuff.Hash) is SE_WarcallerBannerBearerBuff banner)
            others += banner.ArmorBonus;

        // Example: others 0.5 with Rampart at 0.2 and armor 150 gives 150 * 1.3 / 1.5 = 130.
        return armor * (1f + others - rampart.ArmorBonus) / (1f + others);
    }

    /// <summary>
    /// The extra fraction that bonus adds on top of a sum already at 1 + alreadyInProduct. Example:
    /// 0.1 on 0.25 gives 0.08, since 1.35 / 1.25 = 1.08.
    /// </summary>
    public static float Multiplier(float bonus, float alreadyInProduct) =>
        bonus / (1f + alreadyInProduct);
}
