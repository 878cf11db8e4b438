/*
 * Sets every registered talent to its MaxRank for the local player. It writes straight into the
 * runtime rank table instead of going through TalentUnlockService, then commits and saves the
 * state once.
 */
using Core;
using Jotunn.Entities;
using UnityEngine;

namespace Integration
{
    internal class TalentUnlockAllCommand : ConsoleCommand
    {
        public override string Name => "talent_unlockall";
        public override string Help => "Unlock all talents at max rank (debug): talent_unlockall";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            var player = Player.m_localPlayer;
            var runtime = TalentRuntimeService.Get(player);

            int count = 0;
            foreach (var def in TalentRegistry.All)
            {
                // Assigning through the indexer adds missing ids and overwrites existing ranks, so
                // running the command twice gives the same result.
                runtime.State.Ranks[def.Id] = def.MaxRank;
                count++;
            }

            // The count is the size of the registry, including talents that were already at max
            // rank.
            TalentRuntimeService.CommitAndSave(runtime);
            Console.instance.Print($"Unlocked {count} talents at max rank.");
        }
    }
}
