/*
 * Console cheat command that unlocks one talent for the local player by id through
 * TalentUnlockService.TryUnlock and reports either the points left afterwards or the service's
 * failure message.
 */
using System.Collections.Generic;
using M2Core.Commands;
using Core;

namespace Integration
{
    internal class TalentUnlockCommand : ModCommand
    {
        public override string Name => "talent_unlock";
        public override string Help => "Unlock talent: talent_unlock <talentId>";
        public override bool IsCheat => true;

        public override void Run(CommandInput input) => Run(input.Args!);

        private void Run(string[] args)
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

            // Only the first argument is used as the id; extra arguments are ignored.
            string id = args[0];
            
            if (TalentUnlockService.TryUnlock(Player.m_localPlayer, id, out string msg))
            {
                // Available points are read after TryUnlock has returned, so the printed number
                // shows the budget as it stands after the unlock.
                TalentRuntime runtime = TalentRuntimeService.Get(Player.m_localPlayer);
                int remaining = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, runtime);
                Console.instance.Print($"Unlocked {id}. Available now: {remaining}");
            }
            else
            {
                Console.instance.Print("Failed: " + msg);
            }
        }

        /// <summary>
        /// Offers every registered talent id as an option, the same list talent_setrank builds.
        /// </summary>
        public override List<string> Options()
        {
            List<string> list = new List<string>();
            foreach (var def in TalentRegistry.All)
                list.Add(def.Id);

            return list;
        }
    }
}
