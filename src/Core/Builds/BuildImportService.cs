using System.Collections.Generic;

namespace Core.Builds
{
    /// <summary>
    /// Applies a <see cref="ResolvedBuild"/> to a player's uncommitted draft (non-destructive).
    /// </summary>
    public static class BuildImportService
    {
        /// <summary>What applying <paramref name="build"/> would do.</summary>
        public static BuildDiffResult Compare(Player player, ResolvedBuild build)
        {
            // default has zero costs and AllLearned false.
            if (player == null || build == null)
                return default;

            TalentRuntime rt = TalentRuntimeService.Get(player);

            // Effective rank of every talent that is committed or drafted.
            var effective = new Dictionary<string, int>(System.StringComparer.Ordinal);
            // Talents that are neither committed nor drafted are absent here and count as rank 0.
            foreach (string id in rt.State.Ranks.Keys)
                effective[id] = rt.GetEffectiveRank(id);
            foreach (string id in rt.DraftRanks.Keys)
                effective[id] = rt.GetEffectiveRank(id);

            // The build's NotFitting talents are passed as kept learned, so they never count as
            // refunds.
            return BuildDiff.Compute(
                build.Ranks,
                rt.State.Ranks,
                effective,
                CostPerRank,
                build.NotFitting);
        }

        /// <summary>
        /// Stages the build's missing ranks on a fresh draft. Returns true when at least one rank
        /// was staged; otherwise the previous draft is restored and false is returned.
        /// Nothing is staged when applying the build would need a reset.
        /// </summary>
        public static bool TryStage(Player player, ResolvedBuild build)
        {
            if (player == null || build == null || Compare(player, build).NeedsReset)
                return false;

            TalentRuntime rt = TalentRuntimeService.Get(player);

            // Copied before the reset so the old draft can be put back if nothing stages.
            var snapshot = new Dictionary<string, int>(rt.DraftRanks);
            TalentDraftService.ResetDraft(player);

            var wanted = new List<string>();
            // Unregistered IDs are dropped, so TalentRegistry.Get below only sees known talents.
            foreach (string id in build.Ranks.Keys)
                if (TalentRegistry.TryGet(id, out _))
                    wanted.Add(id);

            int staged = BuildImportOrder.StageInsideOut(
                wanted,
                id => TalentRegistry.Get(id).Ring,
                id => rt.GetEffectiveRank(id) < build.Ranks[id],
                id => TalentDraftService.TryStage(player, id, out _));

            if (staged == 0)
            {
                // Writes the old draft back over the reset one.
                foreach (KeyValuePair<string, int> pair in snapshot)
                    rt.DraftRanks[pair.Key] = pair.Value;
                return false;
            }

            return true;
        }

        internal static int CostPerRank(string id)
        {
            // Unknown talents cost nothing.
            return TalentRegistry.TryGet(id, out TalentDefinition def)
                ? TalentPointBudgetService.CostFor(def.Tier)
                : 0;
        }
    }
}
