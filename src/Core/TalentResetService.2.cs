namespace Core
{
    public static class TalentResetService
    {
        public static void Reset(Player player)
        {
            if (player == null) return;
            var rt = TalentRuntimeService.Get(player);

            // BonusPoints is left alone, so a reset refunds spent points but keeps bonuses.
            rt.State.Ranks?.Clear();

            // Staged ranks belong to the same respec decision: leaving them behind would
            // resurrect the old tree over a reset one.
            rt.DraftRanks.Clear();

            TalentRuntimeService.CommitAndSave(rt);
        }
    }
}
