/*
 * Console cheat commands that read and change the local player's talent state. Each command class
 * supplies a name, help text and the cheat flag, and its Run forwards the parsed arguments to a
 * private overload. Commands that touch the player first check Player.m_localPlayer and stop with
 * a message when it is null. Commands that change ranks edit runtime.State.Ranks obtained from
 * TalentRuntimeService.Get and then call TalentRuntimeService.CommitAndSave, while talent_resetall
 * hands the work to TalentResetService.Reset instead.
 */
using System.Collections.Generic;
using BepInEx;
using HarmonyLib;
using M2Core.Commands;
using Core;
using UnityEngine;

namespace Integration
{
    // Minimal cheat/debug commands for the talent tree.
    //
    // Commands:
    //   talent_dump          — dump current talent state to the console
    //   talent_list          — list all registered talent IDs
    //   talent_unlockall     — unlock all talents at max rank (for testing)
    //   talent_resetall      — reset all talents
    //   talent_setrank <id> <rank> — set a talent to a specific rank
    //
    // For unlocking individual talents use the existing TalentUnlockCommand:
    //   talent_unlock <id>

    internal class TalentDumpCommand : ModCommand
    {
        public override string Name => "talent_dump";
        public override string Help => "Dump current talent state/cache: talent_dump";
        public override bool IsCheat => true;

        public override void Run(CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            // The runtime is fetched once and passed to every budget call that takes it, so total,
            // spent and available points are all computed from the same state.
            TalentRuntime runtime = TalentRuntimeService.Get(Player.m_localPlayer);
            int level = TalentPointBudgetService.GetLevel(Player.m_localPlayer);
            int prestige = TalentPointBudgetService.GetPrestigeLevel(Player.m_localPlayer);
            int effectiveLevel = TalentPointBudgetService.GetEffectiveLevel(Player.m_localPlayer);
            int total = TalentPointBudgetService.GetTotalPoints(Player.m_localPlayer, runtime);
            int spent = TalentPointBudgetService.GetSpentPoints(runtime);
            int available = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, runtime);

            Console.instance.Print($"Level: {level} | Prestige: {prestige} | Effective level: {effectiveLevel}");
            Console.instance.Print($"Points: {available} available (spent {spent} / total {total}, bonus {runtime.State.BonusPoints}, state v{runtime.State.Version})");

            if (runtime.State.Ranks.Count > 0)
            {
                Console.instance.Print("--- Unlocked talents ---");
                foreach (KeyValuePair<string, int> kv in runtime.State.Ranks)
                {
                    // Ranks of zero or below are skipped, so an entry still held at rank 0 does
                    // not show up as unlocked.
                    if (kv.Value > 0)
                        Console.instance.Print($"  {kv.Key}: rank {kv.Value}");
                }
            }
        }
    }

    internal class TalentListCommand : ModCommand
    {
        public override string Name => "talent_list";
        public override string Help => "List all registered talents: talent_list";
        public override bool IsCheat => true;

        public override void Run(CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            // Prints ids in the order TalentRegistry.All yields them, one per line, with no
            // filtering.
            foreach (TalentDefinition def in TalentRegistry.All)
                Console.instance.Print(def.Id);
        }
    }

    internal class TalentUnlockAllCommand : ModCommand
    {
        public override string Name => "talent_unlockall";
        public override string Help => "Unlock all talents at max rank (debug): talent_unlockall";
        public override bool IsCheat => true;

        public override void Run(CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            TalentRuntime runtime = TalentRuntimeService.Get(Player.m_localPlayer);
            int count = 0;

            // Every registered talent is set to its MaxRank by writing the rank map directly
            // rather than through TalentUnlockService.TryUnlock, and any existing rank is
            // overwritten, so count equals the number of registered talents.
            foreach (TalentDefinition def in TalentRegistry.All)
            {
                runtime.State.Ranks[def.Id] = def.MaxRank;
                count++;
            }

            // CommitAndSave is called once after the whole loop rather than once per talent.
            TalentRuntimeService.CommitAndSave(runtime);
            Console.instance.Print($"Unlocked {count} talents at max rank.");
        }
    }

    internal class TalentResetAllCommand : ModCommand
    {
        public override string Name => "talent_resetall";
        public override string Help => "Reset all talents (debug): talent_resetall";
        public override bool IsCheat => true;

        public override void Run(CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            TalentResetService.Reset(Player.m_localPlayer);
            Console.instance.Print("All talents reset.");
        }
    }

    internal class TalentSetRankCommand : ModCommand
    {
        public override string Name => "talent_setrank";
        public override string Help => "Set a talent to a specific rank (debug): talent_setrank <id> <rank>";
        public override bool IsCheat => true;

        public override void Run(CommandInput input) => Run(input.Args);

        private void Run(string[] args)
        {
            if (Player.m_localPlayer == null)
            {
                Console.instance.Print("No local player.");
                return;
            }

            // Both the id and the rank are required; any arguments after the second are ignored.
            if (args.Length < 2)
            {
                Console.instance.Print("Usage: talent_setrank <id> <rank>");
                return;
            }

            // The id is looked up as given through TalentRegistry.TryGet, and this check runs
            // before the rank is parsed.
            if (!TalentRegistry.TryGet(args[0], out TalentDefinition def))
            {
                Console.instance.Print($"Talent '{args[0]}' not found. Use talent_list to see all IDs.");
                return;
            }

            if (!int.TryParse(args[1], out int rank))
            {
                Console.instance.Print("Invalid rank.");
                return;
            }

            // Out-of-range ranks are clamped instead of rejected: with MaxRank 3, an input of 7
            // becomes 3 and -2 becomes 0, and the printed message reports the clamped value.
            rank = Mathf.Clamp(rank, 0, def.MaxRank);
            TalentRuntime runtime = TalentRuntimeService.Get(Player.m_localPlayer);

            // Rank 0 removes the entry instead of storing a zero, so the talent no longer appears
            // in the rank map at all.
            if (rank == 0)
                runtime.State.Ranks.Remove(def.Id);
            else
                runtime.State.Ranks[def.Id] = rank;

            TalentRuntimeService.CommitAndSave(runtime);
            Console.instance.Print($"Set '{def.Id}' to rank {rank} (max {def.MaxRank}).");
        }

        /// <summary>
        /// Returns every registered talent id as the command's options, built fresh on each call.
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
