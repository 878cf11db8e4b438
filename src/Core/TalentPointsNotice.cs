namespace Core
{
    /// <summary>
    /// Remembers the last seen total points to detect when new points were gained.
    /// Survives server restarts by persisting in Player custom data.
    /// </summary>
    public static class TalentPointsNotice
    {
        private const string Key = "talents.seen_points";

        public static bool HasNew(Player player)
        {
            if (player?.m_customData == null) return false;

            // The total comes from level, bonus and bosses; spending never changes it.
            int total = TalentPointBudgetService.GetTotalPoints(player);
            int seen  = GetSeen(player);

            // Total BELOW seen is a real state, not "not new": the character lost points
            // (respec, rebalanced budget). Lower seen to match so the badge clears instead
            // of staying lit for the rest of the session.
            if (total < seen)
            {
                SetSeen(player, total);
                return false;
            }

            return total > seen;
        }

        public static void MarkSeen(Player player)
        {
            if (player?.m_customData == null) return;

            int total = TalentPointBudgetService.GetTotalPoints(player);
            SetSeen(player, total);
        }

        private static int GetSeen(Player player)
        {
            // A missing or unparsable value reads as 0, so any positive total counts as new.
            return player.m_customData.TryGetValue(Key, out string val) && int.TryParse(val, out int seen) ? seen : 0;
        }

        private static void SetSeen(Player player, int points)
        {
            // Invariant culture keeps the stored text parseable by int.TryParse.
            player.m_customData[Key] = points.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
