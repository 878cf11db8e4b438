/*
 * Computes the talent points a player has earned, has spent and has left. The total is base points
 * plus level times points per level, plus stored bonus points, plus a per-boss bonus, with each
 * term clamped to zero or more. Spent points sum each known talent's effective rank (committed
 * plus staged) times its tier cost. Available is total minus spent, floored at zero. The public
 * static fields are read on every call, so changing them changes budgets immediately.
 */
using UnityEngine;

namespace Core
{
    /// <summary>Points the player may invest in talents.</summary>
    public static class TalentPointBudgetService
    {
        public static int BasePoints      = 0;
        public static int PointsPerLevel  = 2;
        public static int PointsPerBoss   = 0;

        /// <summary>
        /// A node's cost is its tier, and only its tier.
        /// </summary>
        public static int MinorPointCost    = 1;
        public static int MidPointCost      = 2;
        public static int KeystonePointCost = 4;

        /// <summary>
        /// Any tier other than Minor and Mid falls to the default and costs KeystonePointCost. For
        /// example, three ranks of a Mid node cost 3 × 2 = 6 points.
        /// </summary>
        public static int CostFor(NodeTier tier)
        {
            switch (tier)
            {
                case NodeTier.Minor: return MinorPointCost;
                case NodeTier.Mid:   return MidPointCost;
                default:             return KeystonePointCost;
            }
        }

        public static int GetLevel(Player player)
        {
            if (!player) return 0;
            int total = SkillsReworked.Api.SkillsReworkedApi.GetLevel(player);
            // A negative level from the API counts as level 0.
            return Mathf.Max(0, total);
        }

        public static int GetPrestigeLevel(Player player)
        {
            if (!player) return 0;
            // An exception from the API counts as prestige 0 rather than propagating.
            try
            {
                return Mathf.Max(0, SkillsReworked.Api.SkillsReworkedApi.GetPrestigeLevel(player));
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Extra talent points granted per distinct boss the player has defeated.
        /// </summary>
        public static int GetBossBonusPoints(Player player)
        {
            if (!player) return 0;
            try
            {
                int bosses = Mathf.Max(0, SkillsReworked.Api.SkillsReworkedApi.GetDefeatedBossCount(player));
                // With the default PointsPerBoss of 0 this is always 0. At 2 points per boss,
                // three defeated bosses give 6.
                return bosses * Mathf.Max(0, PointsPerBoss);
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>The level the budget uses.</summary>
        public static int GetEffectiveLevel(Player player) => GetLevel(player);

        public static int GetTotalPoints(Player player)
        {
            if (player == null) return 0;
            var rt = TalentRuntimeService.Get(player);
            return GetTotalPoints(player, rt);
        }

        public static int GetTotalPoints(Player player, TalentRuntime rt)
        {
            if (player == null || rt == null) return 0;
            int level = GetEffectiveLevel(player);
            int basePts = Mathf.Max(0, BasePoints);
            int ptsPerLevel = Mathf.Max(0, PointsPerLevel);
            // With BasePoints 0, PointsPerLevel 2 and level 10, this gives 20. Adding 3 bonus
            // points and no boss bonus makes a total of 23.
            int fromLevel = basePts + level * ptsPerLevel;
            int bonus = Mathf.Max(0, rt.State.BonusPoints);
            int bossBonus = GetBossBonusPoints(player);
            return Mathf.Max(0, fromLevel + bonus + bossBonus);
        }

        public static int GetSpentPoints(Player player)
        {
            if (player == null) return 0;
            var rt = TalentRuntimeService.Get(player);
            return GetSpentPoints(rt);
        }

        public static int GetSpentPoints(TalentRuntime rt)
        {
            if (rt == null) return 0;
            // Staged entries are invested for budget purposes even before commit - otherwise
            // the shop would let a draft exceed the point budget.
            var talents = new System.Collections.Generic.HashSet<string>(rt.State.Ranks.Keys);
            // The union lets a talent that is staged but never committed be charged.
            // GetEffectiveRank adds both sources, so each talent is counted once.
            talents.UnionWith(rt.DraftRanks.Keys);
            int spent = 0;
            foreach (var tid in talents)
            {
                // Ids missing from the registry, such as orphans from old saves, cost nothing.
                if (!TalentRegistry.TryGet(tid, out var def)) continue;
                int effective = rt.GetEffectiveRank(tid);
                if (effective > 0) spent += effective * CostFor(def.Tier);
            }
            return Mathf.Max(0, spent);
        }

        public static int GetAvailablePoints(Player player)
        {
            if (player == null) return 0;
            var rt = TalentRuntimeService.Get(player);
            return GetAvailablePoints(player, rt);
        }

        public static int GetAvailablePoints(Player player, TalentRuntime rt)
        {
            int total = GetTotalPoints(player, rt);
            int spent = GetSpentPoints(rt);
            // Spent can exceed total, for example after the budget values are lowered. A total of
            // 23 against 25 spent reports 0, not -2.
            return Mathf.Max(0, total - spent);
        }

        public static int GetAvailablePoints(TalentRuntime rt)
        {
            if (rt == null || rt.Player == null) return 0;
            return GetAvailablePoints(rt.Player, rt);
        }
    }
}
