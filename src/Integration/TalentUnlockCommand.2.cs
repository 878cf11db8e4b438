/*
 * Unlocks one talent by id for the local player through TalentUnlockService.TryUnlock. It prints
 * either the points still available or the reason TryUnlock gives for refusing. CommandOptionList
 * supplies every registered talent id to the console's argument completion.
 */
using System.Collections.Generic;
using Core;
using Jotunn.Entities;
using UnityEngine;

namespace Integration
{
    internal class TalentUnlockCommand : ConsoleCommand
    {
        public override string Name => "talent_unlock";
        public override string Help => "Unlock talent: talent_unlock <talentId>";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            if (args.Length < 1)
            {
                Console.instance.Print("Usage: talent_unlock <talentId>");
                return;
            }

            // Only the first argument is used, and it is passed exactly as typed, with no trimming
            // or change of case.
            string id = args[0];

            if (TalentUnlockService.TryUnlock(Player.m_localPlayer, id, out string reason))
            {
                // The runtime is read only after a successful TryUnlock, so the available count
                // shown is the count after the unlock.
                var runtime = TalentRuntimeService.Get(Player.m_localPlayer);
                int available = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, runtime);
                Console.instance.Print($"Unlocked {id}. Available now: {available}");
            }
            else
            {
                Console.instance.Print("Failed: " + reason);
            }
        }

        public override List<string> CommandOptionList()
        {
            // The list is rebuilt on every call, so it always matches the current contents of
            // TalentRegistry.All.
            var options = new List<string>();
            foreach (var talent in TalentRegistry.All)
                options.Add(talent.Id);
            return options;
        }
    }
}
