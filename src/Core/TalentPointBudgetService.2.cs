/*
 * Computes a player's talent point budget. Total points come from level, stored bonus points and
 * defeated bosses. Spent points come from committed plus staged ranks, priced by tier, and
 * available points are the difference between the two. Level, prestige and boss counts come from
 * SkillsReworkedApi. The overloads that take only a Player first resolve the runtime through
 * TalentRuntimeService.Get, which can create, load and rebuild it.
 */
using UnityEngine;

namespace Core
{
    /// <summary>Points per priced tier, and where the budget comes from.</summary>
    public static class TalentPointBudgetService
    {
        public static int BasePoints = 0;

        public static int PointsPerLevel = 1;

        public static int PointsPerBoss = 5;

        public static int MinorPointCost = 1;
        public static int MidPointCost = 2;
        public static int KeystonePointCost = 3;

        /// <summary>
        /// Any tier other than Minor or Mid, Keystone included, is priced at KeystonePointCost.
        /// </summary>
        public static int CostFor(NodeTier tier)
        {
            switch (tier)
            {
                case NodeTier.Minor:
                    return MinorPointCost;

                case NodeTier.Mid:
                    return MidPointCost;

                default:
                    return KeystonePointCost;
            }
        }

        public static int GetLevel(Player player)
        {
            // Unity's object bool check also treats a destroyed Player as missing.
            if (!player) return 0;

            int level = SkillsReworked.Api.SkillsReworkedApi.GetLevel(player);
            return Mathf.Max(0, level);
        }

        public static int GetPrestigeLevel(Player player)
        {
            if (!player) return 0;
            // An API failure here yields 0 instead of an exception, unlike GetLevel.
            try
            {
                int p = SkillsReworked.Api.SkillsReworkedApi.GetPrestigeLevel(player);
                return Mathf.Max(0, p);
            }
            catch { return 0; }
        }

        public static int GetBossBonusPoints(Player player)
        {
            if (!player) return 0;
            try
            {
                int bosses = SkillsReworked.Api.SkillsReworkedApi.GetDefeatedBossCount(player);
                bosses = Mathf.Max(0, bosses);
                int ppb = Mathf.Max(0, PointsPerBoss);
                return bosses * ppb;
            }
            catch { return 0; }
        }

        public static int GetEffectiveLevel(Player player)
        {
            return GetLevel(player);
        }

        public static int GetTotalPoints(Player player)
        {
            if (player == null) return 0;
            var rt = TalentRuntimeService.Get(player);
            return GetTotalPoints(player, rt);
        }

        public static int GetTotalPoints(Player player, TalentRuntime rt)
        {
            if (player == null || rt == null) return 0;

            int effLevel = GetEffectiveLevel(player);
            int basePts = Mathf.Max(0, BasePoints);
            int perLevel = Mathf.Max(0, PointsPerLevel);

            // Negative config values are clamped to 0 before use. Example: BasePoints 0,
            // PointsPerLevel 1, level 10, BonusPoints 2 and 3 bosses at 5 each give 10 + 2 + 15 =
            // 27.
            int fromLevel = basePts + (effLevel * perLevel);

            int fromState = Mathf.Max(0, rt.State.BonusPoints);

            int fromBosses = GetBossBonusPoints(player);

            return Mathf.Max(0, fromLevel + fromState + fromBosses);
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

            // Committed + staged: spending is spending whether or not it is applied yet.
            var combined = new System.Collections.Generic.HashSet<string>(rt.State.Ranks.Keys);
            // The union counts a talent that is only staged or only committed, and counts each id
            // once; GetEffectiveRank then adds its committed and staged ranks together.
            combined.UnionWith(rt.DraftRanks.Keys);

            int spent = 0;
            foreach (var id in combined)
            {
                // Ids with no registered definition cost nothing.
                if (!TalentRegistry.TryGet(id, out var def)) continue;
                int r = rt.GetEffectiveRank(id);
                // Example: a Minor at effective rank 3 costs 3 × 1 = 3, and a Keystone at rank 1
                // costs 1 × 3 = 3, so 6 points are spent.
                if (r > 0) spent += r * CostFor(def.Tier);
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
            // Overspending, for example after total points drop, shows as 0 available rather than
            // a negative number.
            return Mathf.Max(0, total - spent);
        }

        public static int GetAvailablePoints(TalentRuntime rt)
        {
            if (rt == null || rt.Player == null) return 0;
            return GetAvailablePoints(rt.Player, rt);
        }
    }
}
