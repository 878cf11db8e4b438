/// <summary>
/// BANNERBEARER — AMPLIFY
///
/// While the talent is unlocked, a shield is in the left hand and the right hand is empty or holds a
/// banner (torch-type item) or a bomb, IsActive is set and the banner-bearer buff is applied.
/// Other auras multiply their values by (1 + AmplifyPct) while IsActive is set.
/// </summary>

namespace Talents.Warcaller.Effects;

/// <summary>
/// The fields are static and shared by every aura. They hold whatever the last update or sync set.
/// </summary>
internal static class BannerBearerEffect
{
    internal static bool IsActive;
    internal static float AmplifyPct;

    public static void Register()
    {
        Core.SE_TalentPassives.RegisterSync(cache =>
        {
            if (!cache.HasFlag("warcaller_banner_bearer"))
            {
                // Losing the talent clears both fields, so other auras stop amplifying at once.
                AmplifyPct = 0;
                IsActive = false;
                return;
            }

            AmplifyPct = cache.GetFloat("warcaller_banner_bearer_amplify_pct");
        });

        Core.SE_TalentPassives.RegisterUpdate((Character character, float dt) =>
        {
            // An amplify of 0 or less counts as inactive, whatever gear is held.
            if (AmplifyPct <= 0f) { IsActive = false; return; }

            if (character is not Player player) { IsActive = false; return; }

            ItemDrop.ItemData leftItem  = player.GetLeftItem();
            ItemDrop.ItemData rightItem = player.GetRightItem();

            bool leftIsShield = leftItem != null && leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield;
            bool rightEmpty   = rightItem == null;
            // Any torch-type item counts as a banner.
            bool rightIsBanner = rightItem != null && rightItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch;
            bool rightIsBomb   = rightItem != null && Shared.BombHelper.IsBomb(rightItem);
            bool isActive = leftIsShield && (rightEmpty || rightIsBanner || rightIsBomb);

            IsActive = isActive;

            // The buff is refreshed on every update while the gear condition holds.
            if (isActive) player.GetSEMan().AddStatusEffect(SE_WarcallerBannerBearerBuff.Hash, true, 0, AmplifyPct);
        });
    }
}
