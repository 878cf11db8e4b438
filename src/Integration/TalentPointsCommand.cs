/*
 * Gives the local player bonus talent points through TalentUnlockService.AddPoints. It then reads
 * the runtime state again and prints the budget that results.
 */
using Core;
using Jotunn.Entities;
using UnityEngine;

namespace Integration
{
    internal class TalentPointsCommand : ConsoleCommand
    {
        public override string Name => "talent_points";
        public override string Help => "Add BONUS talent points: talent_points <amount>";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            // A missing or non-integer argument prints the usage text. Any parsed integer,
            // including zero or a negative one, goes to AddPoints unchanged.
            if (args.Length < 1 || !int.TryParse(args[0], out int amount))
            {
                Console.instance.Print("Usage: talent_points <amount>");
                return;
            }

            TalentUnlockService.AddPoints(Player.m_localPlayer, amount);

            // Print updated budget
            var runtime = TalentRuntimeService.Get(Player.m_localPlayer);
            // The runtime is fetched only after AddPoints returns, so the totals printed here
            // include any change it made to the bonus.
            int total = TalentPointBudgetService.GetTotalPoints(Player.m_localPlayer, runtime);
            int spent = TalentPointBudgetService.GetSpentPoints(runtime);
            int available = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, runtime);
            Console.instance.Print($"Added {amount} bonus points. Available: {available} (spent {spent} / total {total}, bonus {runtime.State.BonusPoints}).");
        }
    }
}
