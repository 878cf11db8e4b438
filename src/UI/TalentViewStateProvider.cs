/*
 * Answers two talent-screen questions by delegating: whether any talent points remain, and whether
 * a definition's requirements are met for a player.
 */
using Core;
using M2Core.UI;

namespace UI
{
    /// <summary>Point and requirement queries for the talent screen.</summary>
    internal static class TalentViewStateProvider
    {
        /// <summary>
        /// True only for a positive count.
        /// </summary>
        public static bool HasAvailablePoints(Core.TalentRuntime rt) => TalentPointBudgetService.GetAvailablePoints(rt) > 0;

        public static bool RequirementsMet(Player player, Core.TalentRuntime rt, TalentDefinition def) => TalentConnectionService.AreMet(player, rt, def);
    }
}
