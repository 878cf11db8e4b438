namespace Core
{
    /// <summary>
    /// Detects a rise in total talent points since they were last marked seen, stored locally per player.
    /// </summary>
    public static class TalentPointsNotice
    {
        private const string Key = "talents.seen_points";

        /// <summary>
        /// True if total points are above the last recorded total. A drop is recorded at once
        /// and reports nothing.
        /// </summary>
        public static bool HasNew(Player player)
        {
            // Total points come from the runtime service, so this call may create or rebuild the
            // runtime.
            if (player?.m_customData == null) return false;

            int current = TalentPointBudgetService.GetTotalPoints(player);
            int seen = GetSeen(player);

            if (current < seen)
            {
                // When points drop, for example after losing a bonus, the lower total is stored,
                // so a later rise is reported again.
                SetSeen(player, current);
                return false;
            }

            return current > seen;
        }

        public static void MarkSeen(Player player)
        {
            if (player?.m_customData == null) return;
            SetSeen(player, TalentPointBudgetService.GetTotalPoints(player));
        }

        private static int GetSeen(Player player)
        {
            // A missing or unparsable value counts as 0, so any positive total shows as new.
            if (player.m_customData.TryGetValue(Key, out var raw) && int.TryParse(raw, out int seen)) return seen;
            return 0;
        }

        /// <summary>
        /// Invariant culture keeps the stored number parseable regardless of locale.
        /// </summary>
        private static void SetSeen(Player player, int points) =>
            player.m_customData[Key] = points.ToString(System.Globalization.CultureInfo.InvariantCulture);
    }
}
