/*
 * Registers the talent debug console commands with ModCommand. The talent_points command parses
 * one integer, adds it as bonus talent points for the local player, and then prints the recomputed
 * point budget. It is flagged as a cheat.
 */
using HarmonyLib;
using M2Core.Commands;
using Core;
using UnityEngine;

namespace Integration;

public static class DebugCommands
{
    public static void Register()
    {
        ModCommand.Register(new TalentPointsCommand());
        ModCommand.Register(new TalentUnlockCommand());
        ModCommand.Register(new TalentDumpCommand());
        ModCommand.Register(new TalentListCommand());
        ModCommand.Register(new TalentUnlockAllCommand());
        ModCommand.Register(new TalentResetAllCommand());
        ModCommand.Register(new TalentSetRankCommand());
    }
}

/// <summary>Grant BONUS talent points: talent_points &lt;amount&gt;.</summary>
internal class TalentPointsCommand : ModCommand
{
    public override string Name => "talent_points";
    public override string Help => "Add BONUS talent points: talent_points <amount>";
    public override bool IsCheat => true;

    /// <summary>
    /// Forwards only the parsed argument array to the private overload, which does the work.
    /// </summary>
    public override void Run(CommandInput input) => Run(input.Args);

    private void Run(string[] args)
    {
        if (Player.m_localPlayer == null) { Console.instance.Print("No local player."); return; }
        // Only the first argument is read and extra ones are ignored; negative integers parse too
        // and are passed to AddPoints unchanged.
        if (args.Length < 1 || !int.TryParse(args[0], out int add)) { Console.instance.Print("Usage: talent_points <amount>"); return; }

        TalentUnlockService.AddPoints(Player.m_localPlayer, add);

        // The budget is read after AddPoints, so the printed total, spent and available figures
        // already include the added points.
        TalentRuntime runtime = TalentRuntimeService.Get(Player.m_localPlayer);
        int total = TalentPointBudgetService.GetTotalPoints(Player.m_localPlayer, runtime);
        int spent = TalentPointBudgetService.GetSpentPoints(runtime);
        int available = TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer, runtime);
        Console.instance.Print($"Added {add} bonus points. Available: {available} (spent {spent} / total {total}, bonus {runtime.State.BonusPoints}).");
    }
}
