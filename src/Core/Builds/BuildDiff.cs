using System;
using System.Collections.Generic;

namespace Core.Builds
{
    /// <summary>
    /// What applying a build would cost. <see cref="NeedsReset"/> means it would wipe learned ranks,
    /// and the build has to be learned by resetting first.
    /// </summary>
    public readonly struct BuildDiffResult
    {
        public readonly int PointsToLearn;
        public readonly int TalentsToRefund;
        /// <summary>True when every committed rank the build needs is at least its wanted value.</summary>
        public readonly bool AllLearned;

        public bool NeedsReset => TalentsToRefund > 0;

        public BuildDiffResult(int pointsToLearn, int talentsToRefund, bool allLearned)
        {
            PointsToLearn = pointsToLearn;
            TalentsToRefund = talentsToRefund;
            AllLearned = allLearned;
        }
    }

    /// <summary>
    /// Pure cost model for build import.
    ///
    /// Every committed talent above a build's wanted rank counts as a refund, unless it is kept learned.
    /// </summary>
    public static class BuildDiff
    {
        /// <summary>
        /// One node's mark. <see cref="BuildPreviewMark.ToLearn"/> when the effective rank falls short of the
        /// wanted rank, so applying would spend. <see cref="BuildPreviewMark.Refund"/> when a higher
        /// rank is learned and not kept. ToLearn takes precedence over Refund.
        /// </summary>
        public static BuildPreviewMark Mark(int wanted, int learned, int effective, bool keptLearned)
        {
            // Example: wanted 3, learned 1, effective 2 gives ToLearn. Wanted 1, learned 3, not
            // kept gives Refund.
            if (wanted > effective)
                return BuildPreviewMark.ToLearn;
            if (learned > wanted && !keptLearned)
                return BuildPreviewMark.Refund;
            return BuildPreviewMark.None;
        }

        /// <param name="build">Wanted rank per talent.</param>
        /// <param name="committed">What the character actually has learned, Committed only.</param>
        /// <param name="effective">Committed + Draft, i.e. what the tree shows.</param>
        /// <param name="costPerRank">Points one rank of this talent costs at its tier.</param>
        /// <param name="keepLearned">
        /// Talents kept learned even when the build no longer takes them to that rank. When one of
        /// these is committed above the wanted rank it is not counted as a refund.
        /// </param>
        public static BuildDiffResult Compute(
            IReadOnlyDictionary<string, int> build,
            IReadOnlyDictionary<string, int> committed,
            IReadOnlyDictionary<string, int> effective,
            Func<string, int> costPerRank,
            IEnumerable<string> keepLearned = null)
        {
            // Ordinal, case-sensitive matching on talent IDs.
            var keep = new HashSet<string>(keepLearned ?? Array.Empty<string>(), System.StringComparer.Ordinal);

            int points = 0;
            bool allLearned = true;
            foreach (KeyValuePair<string, int> wanted in build)
            {
                effective.TryGetValue(wanted.Key, out int eff);
                // Points are priced against the effective rank, so drafted ranks count as already
                // paid. Example: wanted 3, effective 1, cost 2 per rank gives 4 points.
                int delta = wanted.Value - eff;
                if (delta > 0)
                    points += delta * costPerRank(wanted.Key);

                // AllLearned uses committed ranks only, so a build that is fully drafted but not
                // committed still reports false.
                committed.TryGetValue(wanted.Key, out int have);
                if (have < wanted.Value)
                    allLearned = false;
            }

            int refund = 0;
            // Counts talents, not ranks. A committed talent missing from the build has wanted 0
            // and counts, unless it is kept.
            foreach (KeyValuePair<string, int> have in committed)
            {
                if (have.Value <= 0 || keep.Contains(have.Key))
                    continue;
                build.TryGetValue(have.Key, out int wanted);
                if (wanted < have.Value)
                    refund++;
            }

            return new BuildDiffResult(points, refund, allLearned);
        }
    }
}
