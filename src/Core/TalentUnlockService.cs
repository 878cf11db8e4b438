/*
 * Checks and performs talent unlocks against the player's runtime, and adjusts bonus points. The
 * string overload of CanUnlock resolves the definition and defers to the full overload, which runs
 * ordered checks and reports the first failure as a message. TryUnlock runs those checks, raises
 * the committed rank by one, and commits through TalentRuntimeService.
 */
namespace Core
{
    /// <summary>
    /// Validates and applies talent unlocks and bonus points.
    ///
    /// Unlocks end with TalentRuntimeService.CommitAndSave, which rebuilds the talent effects
    /// and persists the state.
    /// </summary>
    public static class TalentUnlockService
    {
        public static void AddPoints(Player player, int amount)
        {
            if (player == null) return;
            TalentRuntime rt = TalentRuntimeService.Get(player);
            // The total is clamped at zero, so 3 bonus points with an amount of -5 become 0; this
            // saves without a rebuild.
            int points = rt.State.BonusPoints + amount;
            if (points < 0) points = 0;
            rt.State.BonusPoints = points;
            TalentPersistence.SaveFrom(rt);
        }

        public static bool CanUnlock(Player player, string talentId, out string reason)
        {
            // A failed lookup is not returned here; the overload below reports a null def as
            // Talent not found.
            TalentRegistry.TryGet(talentId, out TalentDefinition def);
            return CanUnlock(player, null, def, out reason);
        }

        /// <summary>
        /// Checks, in order: sector, runtime, budget, max-rank, connections.
        /// </summary>
        public static bool CanUnlock(Player player, TalentRuntime rt, TalentDefinition def, out string reason)
        {
            reason = "";

            if (player == null) { reason = "No player."; return false; }
            if (def == null) { reason = "Talent not found."; return false; }
            if (SectorRegistry.IsLocked(def.SectorId)) { reason = "Sector is sealed."; return false; }

            if (rt == null) rt = TalentRuntimeService.Get(player);
            if (rt == null || rt.State == null) { reason = "No talent runtime."; return false; }

            // Compares available points to the cost of one rank at the talent's tier.
            if (TalentPointBudgetService.GetAvailablePoints(player, rt) < TalentPointBudgetService.CostFor(def.Tier))
            {
                reason = "No available points.";
                return false;
            }

            // Tests the effective rank, not only the committed one, against MaxRank.
            int current = rt.GetEffectiveRank(def.Id);
            if (current >= def.MaxRank) { reason = "Already at max rank."; return false; }

            if (!TalentConnectionService.AreMet(player, rt, def, out reason))
                return false;

            return true;
        }

        /// <summary>Validates, then commits one more rank of the talent and saves.</summary>
        public static bool TryUnlock(Player player, string talentId, out string reason)
        {
            TalentRegistry.TryGet(talentId, out TalentDefinition def);
            if (!CanUnlock(player, null, def, out reason))
                return false;

            TalentRuntime rt = TalentRuntimeService.Get(player);
            rt.State.Ranks.TryGetValue(def.Id, out int currentRank);
            // A talent not yet learned starts from 0, so its first unlock stores rank 1.
            rt.State.Ranks[def.Id] = currentRank + 1;

            TalentRuntimeService.CommitAndSave(rt);

            return true;
        }
    }
}
