/*
 * Prints the local player's level, prestige, effective level and talent point budget to the game
 * console, then lists each talent that holds a rank above zero. The runtime talent state comes
 * from TalentRuntimeService. The level and point figures come from TalentPointBudgetService, and
 * the same runtime object is passed to each budget call.
 */
using Core;
using Jotunn.Entities;
using UnityEngine;

namespace Integration
{
    internal class TalentDumpCommand : ConsoleCommand
    {
        public override string Name => "talent_dump";
        public override string Help => "Dump current talent state/cache: talent_dump";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            // The budget calls need a player, so without a local player the command prints a
            // message and stops.
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            var runtime = TalentRuntimeService.Get(Player.m_localPlayer);
            int level = TalentPointBudgetService.GetLevel(Player.m_localPlayer);
            int prestige = TalentPointBudgetService.GetPrestigeLevel(Player.m_localPlayer);
            int effectiveLevel = TalentPointBudgetService.GetEffectiveLevel(Player.m_localPlayer);
            int total = TalentPointBudgetService.GetTotalPoints(Player.m_localPlayer, runtime);
            int spent = TalentPointBudgetService.GetSpentPoints(runtime);
            int available = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, runtime);

            Console.instance.Print($"Level: {level} | Prestige: {prestige} | Effective level: {effectiveLevel}");
            Console.instance.Print($"Points: {available} available (spent {spent} / total {total}, bonus {runtime.State.BonusPoints}, state v{runtime.State.Version})");

            // The section header is printed whenever Ranks has any entry, even if every entry is
            // at rank 0.
            if (runtime.State.Ranks.Count > 0)
            {
                Console.instance.Print("--- Unlocked talents ---");
                foreach (var pair in runtime.State.Ranks)
                {
                    // Ranks can hold entries at rank 0, and those are skipped so that only held
                    // talents are listed.
                    if (pair.Value > 0)
                        Console.instance.Print($"  {pair.Key}: rank {pair.Value}");
                }
            }
        }
    }
}
