/*
 * Types console commands into the running game, captures every line each one prints, and asserts
 * both the exact text and the resulting talent state. A fresh player starts most tests. Cheat
 * commands rely on devcommands being on, and one test switches it off and back on in a finally
 * block so later tests keep it. The figures come from a player at level 3, which is worth 6 points
 * before bonus.
 */
using System.Collections.Generic;
using System.Linq;
using Core;
using Example;
using SkillsReworked.Api;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

/// <summary>The console commands, typed into the game console as a player with dev commands types them.</summary>
[Collection("Game")]
public class CommandTests
{
    /// <summary>
    /// Returns only the lines printed while this one command runs.
    /// </summary>
    private static List<string> Typed(string line) => World.Printed(() => GameHost.Type(line));

    [Fact]
    public void A_console_session_adds_points_learns_dumps_unlocks_all_and_resets()
    {
        Player player = World.NewPlayer();
        SkillsReworkedApi.SetLevel(player, 3);

        // 20 bonus points added to the 6 from level 3 make 26.
        Assert.Equal(new[] { "Added 20 bonus points. Available: 26 (spent 0 / total 26, bonus 20)." }, Typed("talent_points 20"));
        Assert.Equal(new[] { "Unlocked hunter.n_4296. Available now: 25" }, Typed("talent_unlock hunter.n_4296"));
        // Setrank also counts as spent, which is why the dump shows spent 2 and 24 available.
        Assert.Equal(new[] { "Set 'hunter.n_4297' to rank 1 (max 1)." }, Typed("talent_setrank hunter.n_4297 1"));
        Assert.Equal(new[]
        {
            "Level: 3 | Prestige: 0 | Effective level: 3",
            "Points: 24 available (spent 2 / total 26, bonus 20, state v1)",
            "--- Unlocked talents ---",
            "  hunter.n_4296: rank 1",
            "  hunter.n_4297: rank 1",
        }, Typed("talent_dump"));

        List<string> ids = Typed("talent_list");
        Assert.Equal(TalentRegistry.Count, ids.Count);
        Assert.Contains("warrior.last_bastion", ids);

        Assert.Equal(new[] { $"Unlocked {TalentRegistry.Count} talents at max rank." }, Typed("talent_unlockall"));
        // Unlock-all raises each talent to its own maximum, for example 4 for bulwark.ironclad.
        Assert.Contains("  bulwark.ironclad: rank 4", Typed("talent_dump"));
        Assert.Equal(new[] { "All talents reset." }, Typed("talent_resetall"));
        Assert.Equal(new[]
        {
            "Level: 3 | Prestige: 0 | Effective level: 3",
            "Points: 26 available (spent 0 / total 26, bonus 20, state v1)",
        }, Typed("talent_dump"));
        // Reset clears every rank but keeps the bonus points, so 26 are available again.
        Assert.Empty(TalentRuntimeService.Get(player).State.Ranks);
    }

    [Theory]
    [InlineData("talent_points", "Usage: talent_points <amount>")]
    [InlineData("talent_points many", "Usage: talent_points <amount>")]
    [InlineData("talent_unlock", "Usage: talent_unlock <talentId>")]
    [InlineData("talent_unlock hunter.n_4296", "Failed: No available points.")]
    [InlineData("talent_setrank hunter.n_4296", "Usage: talent_setrank <id> <rank>")]
    [InlineData("talent_setrank hunter.nothing x", "Talent 'hunter.nothing' not found. Use talent_list to see all IDs.")]
    [InlineData("talent_setrank hunter.n_4296 x", "Invalid rank.")]
    public void A_mistyped_command_prints_its_message_and_changes_nothing(string line, string message)
    {
        Player player = World.NewPlayer();
        Assert.Equal(new[] { message }, Typed(line));
        TalentRuntime runtime = TalentRuntimeService.Get(player);
        Assert.Empty(runtime.State.Ranks);
        Assert.Equal(0, runtime.State.BonusPoints);
    }

    [Fact]
    public void Setrank_clamps_to_the_talents_ranks_and_zero_removes_it()
    {
        Player player = World.NewPlayer();
        // 9 is clamped down to the maximum of 4, and -2 is clamped up to 0, which removes the
        // entry entirely.
        Assert.Equal(new[] { "Set 'bulwark.ironclad' to rank 4 (max 4)." }, Typed("talent_setrank bulwark.ironclad 9"));
        Assert.Equal(4, TalentRuntimeService.Get(player).State.Ranks["bulwark.ironclad"]);
        Assert.Equal(new[] { "Set 'bulwark.ironclad' to rank 0 (max 4)." }, Typed("talent_setrank bulwark.ironclad -2"));
        Assert.False(TalentRuntimeService.Get(player).State.Ranks.ContainsKey("bulwark.ironclad"));
        // Negative points take bonus points away, down to none.
        Typed("talent_points 3");
        // Bonus points cannot go below zero: 3 − 5 leaves 0, not −2.
        Assert.Equal(new[] { "Added -5 bonus points. Available: 0 (spent 0 / total 0, bonus 0)." }, Typed("talent_points -5"));
    }

    [Fact]
    public void Cheat_commands_need_devcommands_and_a_local_player()
    {
        World.NewPlayer();
        // The first call turns devcommands off, which shows they were on. The finally block turns
        // them back on even if the assert fails.
        Assert.Equal(new[] { "Dev commands: False" }, Typed("devcommands"));
        try
        {
            Assert.Equal(new[] { "'talent_points' is a cheat command; enable it with devcommands" }, Typed("talent_points 5"));
        }
        finally
        {
            Assert.Equal(new[] { "Dev commands: True" }, Typed("devcommands"));
        }
        Assert.Equal(0, TalentRuntimeService.Get(Player.m_localPlayer).State.BonusPoints);

        // Without a local player, every command that needs one prints the same refusal, while
        // talent_list still works.
        Object.Destroy(Player.m_localPlayer.gameObject);
        GameHost.Frames(1);
        foreach (string command in new[] { "talent_points 5", "talent_unlock hunter.n_4296", "talent_dump", "talent_unlockall", "talent_resetall", "talent_setrank hunter.n_4296 1" })
            Assert.Equal(new[] { "No local player." }, Typed(command));
        Assert.Equal(TalentRegistry.Count, Typed("talent_list").Count);
        // A player is restored for the tests that follow.
        World.NewPlayer();
    }

    [Fact]
    public void Tab_completes_talent_ids_for_unlock_and_setrank()
    {
        // Completion must list the matching ids in registry order.
        var expected = TalentRegistry.All.Select(d => d.Id).Where(id => id.StartsWith("hunter.n_429")).ToList();
        Assert.Contains("hunter.n_4296", expected);
        Assert.Equal(expected, Console.instance.TabOptions("talent_unlock hunter.n_429"));
        Assert.Equal(expected, Console.instance.TabOptions("talent_setrank hunter.n_429"));
        Assert.Empty(Console.instance.TabOptions("talent_points 1"));
    }
}
