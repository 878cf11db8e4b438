namespace Core.Builds
{
    /// <summary>What a code reads as against today's tree.</summary>
    public enum BuildReading { Ok, OtherVersion, Invalid }

    /// <summary>A node's mark in a build preview (see <see cref="BuildDiff.Mark"/>).</summary>
    public enum BuildPreviewMark { None, ToLearn, Refund }

    /// <summary>The builds panel's rules: when a tree may be saved, how a code reads, when a build may be planned.</summary>
    public static class BuildStatus
    {
        /// <summary>An empty tree is not saved.</summary>
        public static bool CanSave(int talentCount) => talentCount > 0;

        /// <summary>
        /// A code that decodes reads Ok only when some of it resolves to today's tree. A code from
        /// another generation says so; every other fault reads as invalid.
        /// </summary>
        public static BuildReading Read(BuildCodeError error, int resolvedRanks)
        {
            if (error == BuildCodeError.None) return resolvedRanks > 0 ? BuildReading.Ok : BuildReading.Invalid;
            return error == BuildCodeError.OtherVersion ? BuildReading.OtherVersion : BuildReading.Invalid;
        }

        /// <summary>
        /// The same gate as <see cref="BuildImportService.TryStage"/>: a readable build that needs no
        /// refund, is not all learned yet, and has points to spend.
        /// </summary>
        public static bool CanPlan(bool hasReading, BuildReading kind, int talentsToRefund, bool allLearned, bool pointsFree)
            => hasReading && kind == BuildReading.Ok && talentsToRefund == 0 && !allLearned && pointsFree;
    }
}
