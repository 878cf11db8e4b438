/*
 * A debug console command that sets one talent of the local player to a given rank and saves the
 * result. Run checks the player, the argument count, the id and the number in turn, clamps the
 * rank, writes it into the runtime state and commits it. CommandOptionList offers every registered
 * id for completion.
 */
using System;
using System.Collections.Generic;
using Core;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Utils;
using UnityEngine;

namespace Integration;

/// <summary>
/// Console command to set a talent to a specific rank (debug).
/// </summary>
class TalentSetRankCommand : ConsoleCommand
{
    public override string Name => "talent_setrank";
    public override string Help => "Set a talent to a specific rank (debug): talent_setrank <id> <rank>";
    /// <summary>
    /// Marks the command as a cheat for Jotunn's console handling.
    /// </summary>
    public override bool IsCheat => true;

    public override void Run(string[] args)
    {
        if (Player.m_localPlayer == null) { Console.instance.Print("No local player."); return; }
        if (args.Length < 2) { Console.instance.Print("Usage: talent_setrank <id> <rank>"); return; }

        // The lookup uses the typed id, and the rest of the method uses def.Id.
        if (!TalentRegistry.TryGet(args[0], out var def)) { Console.instance.Print("Talent '" + args[0] + "' not found. Use talent_list to see all IDs."); return; }
        if (!int.TryParse(args[1], out int rank)) { Console.instance.Print("Invalid rank."); return; }

        // Example: with MaxRank 3, an input of 7 becomes 3 and −2 becomes 0.
        int clamped = Mathf.Clamp(rank, 0, def.MaxRank);
        var runtime = TalentRuntimeService.Get(Player.m_localPlayer);
        // Rank 0 removes the entry instead of storing a zero.
        if (clamped == 0) runtime.State.Ranks.Remove(def.Id);
        else runtime.State.Ranks[def.Id] = clamped;

        // Without this commit the change to State.Ranks would stay in memory and not be saved.
        TalentRuntimeService.CommitAndSave(runtime);
        Console.instance.Print($"Set '{def.Id}' to rank {clamped} (max {def.MaxRank}).");
    }

    public override List<string> CommandOptionList()
    {
        var list = new List<string>();
        foreach (var t in TalentRegistry.All) list.Add(t.Id);
        return list;
    }
}
