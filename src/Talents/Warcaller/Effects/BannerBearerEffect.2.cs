using Core;
using Talents.Shared;
using UnityEngine;
using Jotunn.Managers;

namespace Talents.Warcaller.Effects;

// =======================================================================
// Banner Bearer — active while a shield is held in the left hand and the
// right hand is empty or holds a torch or a bomb. While active, the player
// carries the Banner Bearer buff, and other Warcaller effects amplify their
// values by AmplifyPct.
// =======================================================================
internal static class BannerBearerEffect
{
    internal static bool IsActive;
    internal static float AmplifyPct;

    // The sync callback reads the talent's amplify percentage; the per-tick
    // update re-evaluates the equipment condition and refreshes the buff.
    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache =>
        {
            // Without the talent, state is cleared so the other effects stop amplifying at once.
            if (!cache.HasFlag("warcaller_banner_bearer"))
            {
                AmplifyPct = 0f;
                IsActive = false;
            }
            else
                AmplifyPct = cache.GetFloat("warcaller_banner_bearer_amplify_pct", 0f);
        });
        SE_TalentPassives.RegisterUpdate((character, dt) =>
        {
            // IsActive is updated every tick, so a gear change switches amplification off within
            // one update.
            if (AmplifyPct <= 0f)
            {
                IsActive = false;
                return;
            }
            if (character is not Player player)
            {
                IsActive = false;
                return;
            }

            ItemDrop.ItemData left = player.GetLeftItem();
            ItemDrop.ItemData right = player.GetRightItem();
            bool leftIsShield = left != null && left.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield;
            bool rightEmpty = right == null;
            bool rightIsTorch = right != null && right.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Torch;
            bool rightIsBomb = right != null && BombHelper.IsBomb(right);
            // A shield with an empty right hand, a torch or a bomb counts; any other right-hand
            // item breaks the condition.
            bool satisfied = leftIsShield && (rightEmpty || rightIsTorch || rightIsBomb);
            IsActive = satisfied;
            // The 2s buff is refreshed while the condition holds and lapses on its own afterwards.
            if (satisfied)
                player.GetSEMan().AddStatusEffect(SE_WarcallerBannerBearerBuff.Hash,
                                                  resetTime: true,
                                                  itemLevel: 0,
                                                  skillLevel: AmplifyPct,
                                                  overrideTTL: -1);
        });
    }
}
