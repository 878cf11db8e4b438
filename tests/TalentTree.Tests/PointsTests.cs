/*
 * Exercises the talent point services in the running game. It covers the budget from level, bosses
 * and bonus points; unlocking and the order of its refusals; and the draft that stages ranks
 * before they are applied. It also covers resets by rebirth and prestige, and the state kept in
 * the character's custom data and loaded again. Facts make a new player and then reach its runtime
 * through Player.m_localPlayer, and Respawn saves and rebuilds the character so that the facts can
 * check what survives a save.
 */
using System;
using System.IO;
using System.Linq;
using Core;
using Example;
using SkillsReworked.Api;
using SkillsReworked.Systems.Prestige;
using SkillsReworked.Systems.Rebirth;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace TalentTree.Tests;

/// <summary>Talent points, unlocking, the draft, reset and the state saved with the character.</summary>
[Collection("Game")]
public class PointsTests
{
    // The hunter spine from its root: minors on rings 1, 3, 5 and 7, a mid on ring 10, ... the keystone on ring 16.
    private const string Root = "hunter.n_4296";
    private const string Second = "hunter.n_4297";
    private const string Third = "hunter.n_4298";
    private const string Fourth = "hunter.n_4299";
    private const string Mid = "hunter.n_4300";
    /// <summary>
    /// A keystone, which costs 4 points.
    /// </summary>
    private const string Keystone = "hunter.staggering_shot";

    /// <summary>
    /// Read again on every use, so after a respawn it returns the new runtime.
    /// </summary>
    private static TalentRuntime Runtime => TalentRuntimeService.Get(Player.m_localPlayer);
    private static int Available => TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer);

    /// <summary>
    /// Returns only the reason, and an allowed unlock really takes place, so it is called only
    /// where a refusal is expected.
    /// </summary>
    private static string Refusal(string id)
    {
        TalentUnlockService.TryUnlock(Player.m_localPlayer, id, out string reason);
        return reason;
    }

    /// <summary>The character is saved and spawns again from its save.</summary>
    private static Player Respawn()
    {
        // The profile is saved before the player object is destroyed. One frame lets the destroy
        // complete, and two frames after spawning pass before the new player is used.
        Game.instance.SavePlayerProfile();
        Object.Destroy(Player.m_localPlayer.gameObject);
        GameHost.Frames(1);
        Player player = Game.instance.SpawnPlayer(Vector3.zero);
        GameHost.Frames(2);
        return player;
    }

    /// <summary>The plug-in's log lines written while the action runs.</summary>
    private static string Logged(Action action)
    {
        // The console writer is swapped for a StringWriter and restored in finally, so a failing
        // action never leaves output captured.
        TextWriter console = System.Console.Out;
        var log = new StringWriter();
        System.Console.SetOut(log);
        try { action(); }
        finally { System.Console.SetOut(console); }
        return log.ToString();
    }

    [Fact]
    public void Learn_draft_apply_save_load_and_reset()
    {
        Player player = World.NewPlayer();
        SkillsReworkedApi.SetLevel(player, 5);
        // 5 levels × 2 points each gives 10.
        Assert.Equal(10, TalentPointBudgetService.GetTotalPoints(player));

        Assert.True(TalentUnlockService.TryUnlock(player, Root, out _));
        Assert.Equal(9, Available);

        Assert.True(TalentDraftService.TryStage(player, Second, out _));
        Assert.True(TalentDraftService.TryStage(player, Third, out _));
        // Staged ranks already count as spent: 10 − 1 − 2 = 7.
        Assert.Equal(7, Available);
        Assert.Equal(2, TalentDraftService.GetPendingCost(player));
        TalentDraftService.ApplyDraft(player);
        // Applying moves the staged ranks into the saved state and empties the draft.
        Assert.Empty(Runtime.DraftRanks);
        Assert.Equal(1, Runtime.State.Ranks[Third]);

        TalentUnlockService.AddPoints(player, 3);
        TalentRuntime before = Runtime;
        // 3 bonus points raise the total to 13, and after the respawn 13 − 3 ranks leaves 10.
        player = Respawn();
        Assert.NotSame(before, Runtime);
        Assert.Equal(new[] { Root, Second, Third }, Runtime.State.Ranks.Keys.OrderBy(k => k).ToArray());
        Assert.Equal(10, Available);

        TalentResetService.Reset(player);
        Assert.Empty(Runtime.State.Ranks);
        // Reset clears every rank but keeps the bonus, so all 13 points are free.
        Assert.Equal(13, Available);
    }

    [Fact]
    public void Unlock_refusals_come_in_their_order()
    {
        Player player = World.NewPlayer();
        Assert.Equal("Talent not found.", Refusal("hunter.nothing"));

        // A sealed sector refuses before the budget is looked at.
        SectorRegistry.Get("hunter").Locked = true;
        // Locked is restored in finally, so a failed assert never leaves the sector sealed for
        // later tests.
        try { Assert.Equal("Sector is sealed.", Refusal(Root)); }
        finally { SectorRegistry.Get("hunter").Locked = false; }

        // The new player has no points at all yet.
        Assert.Equal("No available points.", Refusal(Root));
        TalentUnlockService.AddPoints(player, 3);
        // The budget must cover the tier cost: a keystone costs 4.
        Assert.Equal("No available points.", Refusal(Keystone));
        // 3 points cover a minor, but Second has no unlocked neighbour.
        Assert.Equal("No unlocked neighbor talent.", Refusal(Second));

        Assert.True(TalentUnlockService.TryUnlock(player, Root, out _));
        Assert.Equal("Already at max rank.", Refusal(Root));
        // A staged rank counts toward the maximum too.
        Assert.True(TalentDraftService.TryStage(player, Second, out _));
        // Second is already staged at its one rank, so a second stage is refused.
        Assert.False(TalentDraftService.TryStage(player, Second, out string reason));
        Assert.Equal("Already at max rank.", reason);

        // Skill gates come after the rank and before the neighbours; a placeholder never unlocks.
        var gated = new TalentDefinition { Id = "hunter.gated", SectorId = "hunter", Ring = 5, Tier = NodeTier.Minor,
            ConnectionRoot = Req.Skill(Skills.SkillType.Bows, 20f) };
        // CanUnlock is called directly on a definition built here, with null as the second
        // argument.
        Assert.False(TalentUnlockService.CanUnlock(player, null, gated, out reason));
        Assert.Equal("Missing skill: Bows level 20", reason);
        player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 20f);
        Assert.True(TalentUnlockService.CanUnlock(player, null, gated, out _));
        // Its only effect is the NoOpEffect, which makes it a placeholder that is refused even
        // though the skill requirement is now met.
        gated.Effects = new ITalentEffect[] { NoOpEffect.Instance };
        Assert.False(TalentUnlockService.CanUnlock(player, null, gated, out reason));
        Assert.Equal("Content follows in a later version.", reason);
    }

    [Fact]
    public void Budget_follows_the_level_bonus_and_bosses_and_never_goes_below_zero()
    {
        Player player = World.NewPlayer();
        SkillsReworkedApi.SetLevel(player, 3);
        SkillsReworkedApi.SetDefeatedBossCount(player, 2);
        TalentUnlockService.AddPoints(player, 2);
        // 3 levels x 2, bonus 2; bosses give nothing until PointsPerBoss is raised.
        Assert.Equal(8, TalentPointBudgetService.GetTotalPoints(player));
        TalentPointBudgetService.PointsPerBoss = 5;
        // With 5 per boss, 8 + 2 × 5 = 18, and the field is set back to 0 in finally.
        try { Assert.Equal(18, TalentPointBudgetService.GetTotalPoints(player)); }
        finally { TalentPointBudgetService.PointsPerBoss = 0; }

        // Spent is ranks x tier cost: four minors and a mid.
        World.Learn(Root, Second, Third, Fourth, Mid);
        // 1 + 1 + 1 + 1 + 2 = 6, which leaves 8 − 6 = 2.
        Assert.Equal(6, TalentPointBudgetService.GetSpentPoints(player));
        Assert.Equal(2, Available);

        // Taking away more bonus than exists stops at 0.
        TalentUnlockService.AddPoints(player, -10);
        Assert.Equal(0, Runtime.State.BonusPoints);
        SkillsReworkedApi.SetLevel(player, 1);
        // Level 1 gives a total of 2 against 6 spent, and available is held at 0 rather than −4.
        Assert.Equal(0, Available);
    }

    [Fact]
    public void Stage_with_way_takes_the_cheapest_route_and_unstaging_prunes_what_it_cut_off()
    {
        Player player = World.NewPlayer();
        World.Learn(Root);
        // Enough bonus points are added that the whole way can be staged.
        TalentUnlockService.AddPoints(player, 100);

        // Root .. keystone: six minors, one mid and the keystone on top of the learned root.
        Assert.True(TalentDraftService.StageWithWay(player, Keystone));
        // 6 minors at 1, the mid at 2 and the keystone at 4 make 12.
        Assert.Equal(12, TalentDraftService.GetPendingCost(player));
        Assert.Equal(1, Runtime.DraftRanks[Keystone]);
        Assert.False(Runtime.State.Ranks.ContainsKey(Keystone));
        // Staging the same target again finds nothing left to stage and returns false.
        Assert.False(TalentDraftService.StageWithWay(player, Keystone));

        // Taking the mid back strands everything beyond it.
        Assert.True(TalentDraftService.TryUnstage(player, Mid));
        // The three minors before the mid stay, while the minors after it and the keystone are
        // dropped.
        Assert.Equal(new[] { Second, Third, Fourth }, Runtime.DraftRanks.Keys.OrderBy(k => k).ToArray());
        // Unstaging Third with everything beyond it leaves only Second, and Third then cannot be
        // unstaged alone.
        Assert.True(TalentDraftService.TryUnstageAll(player, Third));
        Assert.Equal(new[] { Second }, Runtime.DraftRanks.Keys.ToArray());
        Assert.False(TalentDraftService.TryUnstage(player, Third));

        TalentDraftService.ResetDraft(player);
        Assert.False(TalentDraftService.HasPendingDraft(player));

        // A staged rank whose way in was taken back is pruned on apply, not committed.
        TalentDraftService.TryStage(player, Second, out _);
        // The console command takes the committed root back to rank 0 while Second is still
        // staged.
        GameHost.Type($"talent_setrank {Root} 0");
        TalentDraftService.ApplyDraft(player);
        Assert.Empty(Runtime.State.Ranks);
        Assert.False(TalentDraftService.HasPendingDraft(player));
        World.Learn(Root);

        // Without the points for the whole way, the stage stops where the budget does.
        TalentUnlockService.AddPoints(player, -96);
        Assert.True(TalentDraftService.StageWithWay(player, Keystone));
        // The three points buy only the three minors before the mid, which would cost 2 more, and
        // StageWithWay still returns true.
        Assert.Equal(new[] { Second, Third, Fourth }, Runtime.DraftRanks.Keys.OrderBy(k => k).ToArray());
        TalentDraftService.ApplyDraft(player);
        // The root plus three minors are committed, with nothing left over.
        Assert.Equal(4, Runtime.State.Ranks.Count);
        Assert.Equal(0, Available);
    }

    [Fact]
    public void Rebirth_and_prestige_reset_ranks_and_draft_and_keep_bonus_points()
    {
        Player player = World.NewPlayer();
        TalentUnlockService.AddPoints(player, 5);
        World.Learn(Root);
        // One learned rank and one staged rank, both to be cleared by the rebirth.
        TalentDraftService.TryStage(player, Second, out _);

        RebirthFlow.Execute(player);
        Assert.Empty(Runtime.State.Ranks);
        Assert.Empty(Runtime.DraftRanks);
        // Rebirth empties both ranks and draft, and the 5 bonus points stay free.
        Assert.Equal(5, Available);

        World.Learn(Root);
        PrestigeFlow.Execute(player);
        Assert.Empty(Runtime.State.Ranks);
        Assert.Equal(5, Runtime.State.BonusPoints);
        // The reset is saved with the character.
        Respawn();
        Assert.Empty(Runtime.State.Ranks);
        // Prestige level 1 after one prestige confirms that the respawned character came from the
        // save.
        Assert.Equal(1, SkillsReworkedApi.GetPrestigeLevel(Player.m_localPlayer));
    }

    [Fact]
    public void Loading_a_save_migrates_drops_clamps_and_prunes_with_a_log_line_each()
    {
        Player player = World.NewPlayer();
        // A version 0 save with an old-style id, an over-max rank, an unknown id, a renamed id,
        // and Fourth sitting behind Third saved at rank 0.
        player.m_customData["talents.state"] =
            "{\"Version\":0,\"BonusPoints\":4,\"Ranks\":{\"hunter.r1.n_4296\":5,\"hunter.n_4297\":1,\"hunter.gone\":2," +
            "\"valkyrie.duelseries\":1,\"hunter.n_4299\":1,\"hunter.n_4298\":0}}";
        string log = Logged(() => Respawn());

        Assert.Contains("Removed obsolete/unknown talents from save: hunter.gone", log);
        Assert.Contains("Clamped saved talent ranks: hunter.n_4296 (5 -> 1)", log);
        // The renamed id is carried over, then pruned like the rank whose way in is gone.
        string pruned = log.Split('\n').Single(l => l.Contains("Removed unreachable talents after graph update: "));
        Assert.Contains("valkyrie.duel_series", pruned);
        Assert.Contains(Fourth, pruned);
        Assert.Equal(new[] { Root, Second }, Runtime.State.Ranks.Keys.OrderBy(k => k).ToArray());
        Assert.Equal(1, Runtime.State.Version);
        // The 4 bonus points less the two kept minors.
        Assert.Equal(4 - 2, Available);

        // Broken JSON is logged and loads as an empty state rather than stopping the spawn.
        Player.m_localPlayer.m_customData["talents.state"] = "{not json";
        log = Logged(() => Respawn());
        Assert.Contains("Failed to load talent state: ", log);
        Assert.Empty(Runtime.State.Ranks);
    }

    [Fact]
    public void Commit_syncs_the_passives_effect_and_the_zdo_values()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.n_4279", "warrior.hamstring");
        // The effect is found by the stable hash of its name, and as gives null if the type
        // differs, which NotNull catches.
        var passives = player.GetSEMan().GetStatusEffect("TT_TalentPassives".GetStableHashCode()) as SE_TalentPassives;
        Assert.NotNull(passives);
        // 0.0075 is +0.75 % armour from the one learned warrior minor.
        Assert.Equal(0.0075f, passives.m_armorMultiplier, 5);
        ZDO zdo = player.m_nview.GetZDO();
        Assert.True(zdo.GetBool("warrior_hamstring"));
        Assert.Equal(0.3f, zdo.GetFloat("warrior_hamstring_speed_pct"), 5);

        // Reset writes back to the same effect object and ZDO, so the references taken above see
        // the zeros.
        TalentResetService.Reset(player);
        Assert.Equal(0f, passives.m_armorMultiplier);
        Assert.False(zdo.GetBool("warrior_hamstring"));
        Assert.Equal(0f, zdo.GetFloat("warrior_hamstring_speed_pct"));
    }

    [Fact]
    public void New_points_notice_follows_the_total()
    {
        Player player = World.NewPlayer();
        // A new player's total has not risen past what was seen, so there is nothing new.
        Assert.False(TalentPointsNotice.HasNew(player));
        SkillsReworkedApi.SetLevel(player, 2);
        Assert.True(TalentPointsNotice.HasNew(player));
        TalentPointsNotice.MarkSeen(player);
        Assert.False(TalentPointsNotice.HasNew(player));
        // Spending changes nothing; a lower total lowers what was seen, so regaining it is new again.
        World.Learn(Root);
        Assert.False(TalentPointsNotice.HasNew(player));
        SkillsReworkedApi.SetLevel(player, 1);
        Assert.False(TalentPointsNotice.HasNew(player));
        SkillsReworkedApi.SetLevel(player, 2);
        Assert.True(TalentPointsNotice.HasNew(player));
        // Player converts to bool through UnityEngine.Object, which is true while the object
        // exists, and the unseen state survives the save.
        Assert.True(Respawn() && TalentPointsNotice.HasNew(Player.m_localPlayer));
    }
}
