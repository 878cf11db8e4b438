/*
 * Grants talent points and unlocks talent ranks for a player. AddPoints changes the bonus point
 * pool and saves straight away. TryUnlock runs CanUnlock's checks in order (player, talent,
 * runtime, points against the tier's cost, max rank, connections), then adds one rank and commits.
 * CanUnlock puts the first failing check into reason.
 */
namespace Core
{
    public static class TalentUnlockService
    {
        public static void AddPoints(Player player, int amount)
        {
            if (player == null) return;

            var rt = TalentRuntimeService.Get(player);
            // A negative amount removes points, but the pool never drops below 0: 3 bonus points
            // minus 5 leaves 0.
            int next = rt.State.BonusPoints + amount;
            if (next < 0) next = 0;

            rt.State.BonusPoints = next;
            TalentPersistence.SaveFrom(rt);
        }

        public static bool CanUnlock(Player player, string talentId, out string reason)
        {
            TalentRegistry.TryGet(talentId, out var def);
            return CanUnlock(player, null, def, out reason);
        }

        public static bool CanUnlock(Player player, TalentRuntime rt, TalentDefinition def, out string reason)
        {
            reason = "";
            if (player == null) { reason = "No player."; return false; }
            if (def == null) { reason = "Talent not found."; return false; }
            if (rt == null) rt = TalentRuntimeService.Get(player);
            if (rt == null || rt.State == null) { reason = "No talent runtime."; return false; }
            if (TalentPointBudgetService.GetAvailablePoints(player, rt) < TalentPointBudgetService.CostFor(def.Tier))
            {
                reason = "No available points.";
                return false;
            }

            int currentRank = rt.GetEffectiveRank(def.Id);
            if (currentRank >= def.MaxRank) { reason = "Already at max rank."; return false; }

            if (!TalentConnectionService.AreMet(player, rt, def, out reason))
                return false;

            return true;
        }

        public static bool TryUnlock(Player player, string talentId, out string reason)
        {
            TalentRegistry.TryGet(talentId, out var def);
            if (!CanUnlock(player, null, def, out reason)) return false;

            var rt = TalentRuntimeService.Get(player);

            // A talent with no entry yet reads 0 and becomes rank 1; CanUnlock has already refused
            // a null def, so def.Id is set here.
            rt.State.Ranks.TryGetValue(def.Id, out int cur);
            rt.State.Ranks[def.Id] = cur + 1;
            TalentRuntimeService.CommitAndSave(rt);

            return true;
        }
    }
}
