/*
 * Clears a player's committed and staged ranks, then commits and saves the emptied state.
 */
namespace Core
{
    public static class TalentResetService
    {
        public static void Reset(Player player)
        {
            if (player == null) return;

            var rt = TalentRuntimeService.Get(player);
            rt.State.Ranks?.Clear();
            rt.DraftRanks.Clear();

            TalentRuntimeService.CommitAndSave(rt);
        }
    }
}
