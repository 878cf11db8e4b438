/*
 * Reduces the point budget and connection services to the two yes/no checks UpdateVisuals uses to
 * mark a node plannable.
 */
using Core;
using UnityEngine;

namespace UI
{
    internal static class TalentViewStateProvider
    {
        public static bool HasAvailablePoints(TalentRuntime rt)
            => TalentPointBudgetService.GetAvailablePoints(rt) > 0;

        public static bool RequirementsMet(Player player, TalentRuntime rt, TalentDefinition def)
            => TalentConnectionService.AreMet(player, rt, def);
    }
}
