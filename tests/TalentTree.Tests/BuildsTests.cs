/*
 * Drives the builds panel the way a player would, stepping the game a frame at a time between each
 * mouse move, button change and key press. State is read from two places: the panel's in-memory
 * library, reached by reflection, and a fresh library loaded from the same file, which shows what
 * a later start would see. The constructor resets the window and player and snapshots the library,
 * and Dispose undoes every build and input change. The last two tests call the code, CRC, diff and
 * import-order helpers directly, with no UI involved.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Core;
using Core.Builds;
using Example;
using Integration;
using UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TalentTree.Tests;

/// <summary>The builds panel as a player uses it: opened from the inventory's Talents button, then Builds.</summary>
[Collection("Game")]
public sealed class BuildsTests : IDisposable
{
    /// <summary>
    /// Inner and Next are both warrior nodes, so saving them yields a build named "Warrior". Other
    /// is a berserker node, and the preview test learns it so the plan would have to refund it.
    /// </summary>
    private const string Inner = "warrior.n_4279", Next = "warrior.n_4280", Other = "berserker.n_4286";
    /// <summary>
    /// Taken after EnsureBuilt, so it holds the builds already in the library. Dispose removes only
    /// what a test added on top of these.
    /// </summary>
    private readonly List<SavedBuild> _before;
    /// <summary>
    /// A field initializer, so it runs before the constructor body and captures the clipboard
    /// before any test writes to it.
    /// </summary>
    private readonly string _clipboard = GUIUtility.systemCopyBuffer;

    public BuildsTests(GameFixture _)
    {
        // Toggle flips the window, so it is guarded by IsOpen to guarantee every test starts with
        // the window closed.
        if (TalentWindow.IsOpen) TalentWindow.Toggle();
        World.NewPlayer();
        // The panel must exist before the snapshot, because Library reads it through a static
        // field and would fail on a null panel.
        TalentWindow.EnsureBuilt();
        _before = Library.Builds.ToList();
    }

    // Builds a test added leave the library again; the window, inventory, gamepad and clipboard are put back.
    public void Dispose()
    {
        // ToList materialises the difference first, because Remove changes the collection that
        // Except is still enumerating.
        foreach (SavedBuild build in Library.Builds.Except(_before).ToList()) Library.Remove(build);
        if (TalentWindow.IsOpen) TalentWindow.Toggle();
        InventoryGui.instance.Hide();
        ZInput.SetGamepadActive(false);
        GUIUtility.systemCopyBuffer = _clipboard;
        // Two frames let the hide and input resets take effect before the next test constructs.
        GameHost.Frames(2);
    }

    // The panel's own library (the one the file is written from), for the clean-up only.
    private static BuildLibrary Library => (BuildLibrary)typeof(BuildsPanelView)
        .GetField("_library", BindingFlags.NonPublic | BindingFlags.Instance)
        .GetValue(typeof(TalentWindow).GetField("_buildsPanel", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null));

    // What the next start reads: a new library on the same file.
    private static IReadOnlyList<SavedBuild> Saved()
    {
        // A new instance holds only what was written to disk, so asserting on it proves the panel
        // saved the change.
        var library = new BuildLibrary(BuildLibraryLocation.FilePath);
        library.Load();
        return library.Builds;
    }

    /// <summary>
    /// Searches inactive objects too, but keeps only those active in the hierarchy, so a hidden
    /// duplicate never wins. The result is null when no active object carries the name.
    /// </summary>
    private static GameObject Find(string name) =>
        M2Core.UI.UiRoot.Front.GetComponentsInChildren<Transform>(true)
            .Concat(InventoryGui.instance.transform.GetComponentsInChildren<Transform>(true))
            .FirstOrDefault(t => t.name == name && t.gameObject.activeInHierarchy)?.gameObject;

    private static void Click(GameObject target)
    {
        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order.
        // Averaging corners 0 and 2 therefore gives the element's centre.
        var corners = new Vector3[4];
        ((RectTransform)target.transform).GetWorldCorners(corners);
        Input.mousePosition = (corners[0] + corners[2]) * 0.5f;
        // The hover, the press and the release each get their own frame, so the UI sees a complete
        // click rather than a single-frame state change.
        GameHost.Frames(1);
        Input.SetMouseButton(0, true);
        GameHost.Frames(1);
        Input.SetMouseButton(0, false);
        GameHost.Frames(1);
    }

    private static void Press(KeyCode key, bool ctrl = false)
    {
        // Control goes down in the same frame as the key, so the panel sees the pair as a shortcut
        // such as Ctrl+S.
        if (ctrl) Input.SetKey(KeyCode.LeftControl, true);
        Input.SetKey(key, true);
        GameHost.Frames(1);
        Input.SetKey(key, false);
        // Released unconditionally, which is harmless when ctrl was false.
        Input.SetKey(KeyCode.LeftControl, false);
        GameHost.Frames(1);
    }

    private static void Pad(string button)
    {
        ZInput.SetButton(button, true);
        GameHost.Frames(1);
        ZInput.SetButton(button, false);
        GameHost.Frames(1);
    }

    private static void OpenWindow()
    {
        InventoryGui.instance.Show(null);
        // Find only matches active objects, so the inventory needs a frame to show its Talents
        // button before the search.
        GameHost.Frames(1);
        Click(Find("TalentTree_Talents"));
    }

    private static void OpenBuilds()
    {
        OpenWindow();
        Click(Find("BuildsButton"));
    }

    // Closing and opening the panel reads the tree again, as a player does after changing it elsewhere.
    private static void ReopenBuilds()
    {
        // The first click closes the panel and the second reopens it, which makes it read the
        // current tree again.
        Click(Find("BuildsButton"));
        Click(Find("BuildsButton"));
    }

    private static GameObject Row(int index) => Find("Builds_Row" + index);
    /// <summary>
    /// Rows are indexed in library order, so the last row is the newest build.
    /// </summary>
    private static GameObject LastRow => Row(Library.Builds.Count - 1);
    private static string RowName(GameObject row) => row.transform.Find("Name").GetComponent<Text>().text;
    private static Text Status => Find("Builds_Status")?.GetComponent<Text>();
    private static Color Border(string id) => Find("Node_" + id).GetComponent<ShieldNodeGraphic>().BorderColor;
    /// <summary>
    /// An absent id reads as rank 0, which matches a node that talent_setrank 0 has removed from
    /// Ranks.
    /// </summary>
    private static int Rank(string id) => TalentRuntimeService.Get(Player.m_localPlayer).State.Ranks.TryGetValue(id, out int r) ? r : 0;

    // Saves the tree with Ctrl+S and keeps the generated name (Enter in the rename field).
    private static SavedBuild SaveTree()
    {
        // Ctrl+S saves and opens the rename field holding a generated name, and Return keeps that
        // name. The result is read back from the file.
        Press(KeyCode.S, ctrl: true);
        Press(KeyCode.Return);
        return Saved().Last();
    }

    [Fact]
    public void SavedTreePastedBackAndPlanned_IsLearnedOnApply()
    {
        World.Learn(Inner, Next);
        OpenWindow();
        SavedBuild saved = SaveTree();
        Assert.True(TalentWindow.IsBuildsPanelOpen);
        Assert.Equal("Warrior", saved.Name);
        // One entry per learned node: Inner and Next.
        Assert.Equal(BuildCodeError.None, BuildCode.TryDecode(saved.Code, out List<BuildEntry> entries));
        Assert.Equal(2, entries.Count);

        Press(KeyCode.C, ctrl: true);
        // The copied text is the build name, a colon and a space, then the code.
        Assert.Equal("Warrior: " + saved.Code, GUIUtility.systemCopyBuffer);
        Assert.Equal(TalentLocalization.T("tt_ui_builds_copied"), Status.text);

        // Unlearning both nodes and granting exactly 2 points makes the later plan cost everything
        // available, so the final point check can expect 0.
        GameHost.Type($"talent_setrank {Inner} 0");
        GameHost.Type($"talent_setrank {Next} 0");
        GameHost.Type("talent_points 2");
        // The pasted clipboard still holds "Warrior: code", so the new build takes that name. The
        // file's last two entries are then the saved build and the pasted one.
        Press(KeyCode.V, ctrl: true);
        Assert.Equal(new[] { "Warrior", "Warrior" }, Saved().Skip(Saved().Count - 2).Select(b => b.Name));
        // With both nodes unlearned, previewing the pasted build marks Inner as a node it would
        // learn.
        Assert.Equal(TalentUiTheme.Default.BuildPreviewColor, Border(Inner));

        // A second click on the same row plans it: the panel closes and 2 points are pending, but
        // nothing is learned yet.
        Click(LastRow);
        Click(LastRow);
        Assert.False(TalentWindow.IsBuildsPanelOpen);
        Assert.Equal(2, TalentDraftService.GetPendingCost(Player.m_localPlayer));
        Assert.Equal(0, Rank(Inner));

        // Only Apply followed by Confirm turns the pending draft into real ranks.
        Click(Find("ApplyButton"));
        Click(Find("ConfirmButton"));
        Assert.Equal(1, Rank(Inner));
        Assert.Equal(1, Rank(Next));
        Assert.Equal(0, TalentPointBudgetService.GetAvailablePoints(Player.m_localPlayer));
    }

    [Fact]
    public void LibraryFile_KeepsTheRenamedBuildForTheNextStart_AndAnUnreadableFileLoadsNone()
    {
        World.Learn(Inner);
        OpenBuilds();
        // Builds_Top0 saves the current tree and opens the rename field for the new build.
        Click(Find("Builds_Top0"));
        var field = Find("Builds_RenameField").GetComponent<InputField>();
        // The tab and the doubled space must each collapse to one space in the stored name.
        field.text = "Kept\tacross  starts";
        Press(KeyCode.Return);
        SavedBuild saved = Saved().Last();
        Assert.Equal("Kept across starts", saved.Name);
        // The file and the panel's in-memory library agree on the code.
        Assert.Equal(Library.Builds.Last().Code, saved.Code);

        // A uniquely named temp file keeps this check away from the real library file.
        string path = Path.Combine(Path.GetTempPath(), "tt-builds-" + Guid.NewGuid() + ".json");
        // Malformed JSON must load as an empty library rather than throw.
        File.WriteAllText(path, "{ not a list");
        var broken = new BuildLibrary(path);
        broken.Load();
        Assert.Empty(broken.Builds);
        File.Delete(path);
    }

    public static TheoryData<string, string> Refusals()
    {
        // A valid one-entry code that the second case damages.
        string code = BuildCode.Encode(new[] { new BuildEntry(Inner.GetStableHashCode(), (byte)NodeTier.Minor, 1) });
        // The cases, in order: a TT2 prefix reported as another version; the valid code with its
        // last character swapped for another legal one, so the check fails; a code with no
        // entries; plain text; and an entry carrying an arbitrary hash.
        return new TheoryData<string, string>
        {
            { "TT2-AQAAAA", "tt_ui_builds_other_version" },
            { code.Substring(0, code.Length - 1) + (code.EndsWith("A") ? "B" : "A"), "tt_ui_builds_invalid_code" },
            { BuildCode.Encode(new List<BuildEntry>()), "tt_ui_builds_invalid_code" },
            { "a talent build, honestly", "tt_ui_builds_invalid_code" },
            { BuildCode.Encode(new[] { new BuildEntry(12345, 1, 1) }), "tt_ui_builds_invalid_code" },
        };
    }

    [Theory]
    [MemberData(nameof(Refusals))]
    public void Paste_RefusesWhatIsNoUsableCode_WithItsMessage(string clipboard, string message)
    {
        OpenBuilds();
        int count = Saved().Count;
        GUIUtility.systemCopyBuffer = clipboard;
        // Builds_Top1 pastes from the clipboard.
        Click(Find("Builds_Top1"));
        // A refused paste adds nothing to the file and shows its message in the refund colour.
        Assert.Equal(count, Saved().Count);
        Assert.Equal(TalentLocalization.T(message), Status.text);
        Assert.Equal(TalentUiTheme.Default.BuildRefundColor, Status.color);
    }

    [Fact]
    public void RenameAndDelete_ChangeTheLibrary_EscapeEmptyAndNoStayOut()
    {
        OpenBuilds();
        string code = BuildCode.Encode(new[] { new BuildEntry(Inner.GetStableHashCode(), (byte)NodeTier.Minor, 1) });
        // The two spaces after the colon must not survive into the name.
        GUIUtility.systemCopyBuffer = "Tank:  " + code;
        Press(KeyCode.V, ctrl: true);
        Assert.Equal("Tank", Saved().Last().Name);

        // Escape discards the typed name, and an all-blank name is ignored, so the build stays
        // "Tank" until a real name is entered.
        Click(Find("Builds_Block2"));
        Find("Builds_RenameField").GetComponent<InputField>().text = "Dropped";
        Press(KeyCode.Escape);
        Click(Find("Builds_Block2"));
        Find("Builds_RenameField").GetComponent<InputField>().text = "  ";
        Press(KeyCode.Return);
        Assert.Equal("Tank", Saved().Last().Name);
        Click(Find("Builds_Block2"));
        Find("Builds_RenameField").GetComponent<InputField>().text = "Shield wall";
        Press(KeyCode.Return);
        Assert.Equal("Shield wall", Saved().Last().Name);
        Assert.Equal("Shield wall", RowName(LastRow));

        int count = Saved().Count;
        // Delete asks first, naming the build in the dialog. Cancel keeps the build, and only
        // Confirm removes it from the file.
        Click(Find("Builds_Block3"));
        Assert.Equal(TalentLocalization.Format("tt_ui_builds_delete_confirm", "Shield wall"),
            Find("ConfirmDialog").GetComponentsInChildren<Text>().First(t => t.name == "Text").text);
        Click(Find("CancelButton"));
        Assert.Equal(count, Saved().Count);
        Click(Find("Builds_Block3"));
        Click(Find("ConfirmButton"));
        Assert.Equal(count - 1, Saved().Count);
        Assert.DoesNotContain(Saved(), b => b.Code == code);
    }

    [Fact]
    public void GamepadRename_PicksAChoiceOrTypesInTheGamesTextDialog()
    {
        World.Learn(Inner);
        OpenWindow();
        SaveTree();
        // SaveTree left the panel open. This click closes it, so JoyStart can be shown to open it.
        Click(Find("BuildsButton"));
        ZInput.SetGamepadActive(true);
        GameHost.Frames(1);
        Pad("JoyStart");
        Assert.True(TalentWindow.IsBuildsPanelOpen);
        Click(LastRow);
        Pad("JoyButtonA");              // into the row's buttons, on Plan
        Pad("JoyDPadDown");             // Rename
        Pad("JoyButtonA");
        // On a gamepad, Rename offers a menu of name choices. Its last item opens the text dialog.
        var items = Find("M2Core_ContextMenu").GetComponentsInChildren<Button>().ToList();
        Assert.Equal(TalentLocalization.T("tt_ui_builds_type_name"), items.Last().GetComponentInChildren<Text>().text);
        Click(items.Last().gameObject);
        Assert.True(ValheimTextDialog.IsOpen);
        // Submits the typed name as the dialog's Enter would.
        TextInput.instance.OnEnter("Dragon");
        GameHost.Frames(1);
        Assert.Equal("Dragon", Saved().Last().Name);

        // The first menu item restores the generated name.
        Pad("JoyButtonA");
        Click(Find("M2Core_ContextMenu").GetComponentsInChildren<Button>().First().gameObject);
        Assert.Equal("Warrior", Saved().Last().Name);
    }

    [Fact]
    public void Preview_MarksNodesToLearnAndToRefund_AndPlanWaitsForAFreeRefundlessUnlearnedBuild()
    {
        World.Learn(Inner, Next);
        GameHost.Type("talent_points 3");
        OpenWindow();
        SaveTree();
        // Fetched once and reused after each reopen, so the panel must keep the same button object
        // across reopens.
        Button plan = Find("Builds_Block0").GetComponent<Button>();
        Assert.False(plan.interactable);                      // all learned

        // With Next unlearned and Other learned, the preview marks Next to learn and Other as
        // lost. Because the plan would refund Other, it stays disabled and a double click plans
        // nothing.
        GameHost.Type($"talent_setrank {Next} 0");
        World.Learn(Other);
        ReopenBuilds();
        Assert.Equal(TalentUiTheme.Default.BuildPreviewColor, Border(Next));
        Assert.Equal(TalentUiTheme.Default.BuildLostColor, Border(Other));
        Assert.False(plan.interactable);                      // would refund Other
        Click(LastRow);
        Click(LastRow);
        Assert.True(TalentWindow.IsBuildsPanelOpen);
        Assert.Equal(0, TalentDraftService.GetPendingCost(Player.m_localPlayer));

        // After Other is cleared and points removed, planning waits for free points; granting 1
        // point enables it.
        GameHost.Type($"talent_setrank {Other} 0");
        GameHost.Type("talent_points -2");
        ReopenBuilds();
        Assert.False(plan.interactable);                      // no free points
        GameHost.Type("talent_points 1");
        ReopenBuilds();
        Assert.True(plan.interactable);
    }

    [Fact]
    public void BuildCode_RoundTripsSorted_AndChecksVersionCrcAndCount()
    {
        // Two entries share hash 300 with different tiers. Decoding must return all three entries,
        // ordered by hash and then tier.
        var entries = new[] { new BuildEntry(300, 2, 3), new BuildEntry(-5, 1, 1), new BuildEntry(300, 1, 2) };
        string code = BuildCode.Encode(entries);
        Assert.StartsWith("TT1-", code);
        Assert.Equal(BuildCodeError.None, BuildCode.TryDecode(code, out List<BuildEntry> decoded));
        Assert.Equal(entries.OrderBy(e => e.IdHash).ThenBy(e => e.Tier).Select(e => (e.IdHash, e.Tier, e.Rank)),
            decoded.Select(e => (e.IdHash, e.Tier, e.Rank)));

        // Pins Crc16 to a fixed result for a fixed input.
        Assert.Equal(0x29B1, BuildCode.Crc16(System.Text.Encoding.ASCII.GetBytes("123456789"), 9));
        byte[] one = { 1, 1, 0x2C, 0x01, 0, 0, 0x23 };
        ushort crc = BuildCode.Crc16(one, one.Length);
        // The CRC is appended high byte first, after the payload, and the result is base64url text
        // behind the TT1- prefix.
        Assert.Equal("TT1-" + BuildCode.ToBase64Url(one.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray()),
            BuildCode.Encode(new[] { new BuildEntry(300, 2, 3) }));

        // Changing the first payload byte gives OtherVersion. Changing the second byte to disagree
        // with the bytes that follow gives Damaged, and a payload ending at that byte gives Empty.
        Assert.Equal(BuildCodeError.OtherVersion, BuildCode.TryDecode(Framed(2, 1, 0x2C, 0x01, 0, 0, 0x23), out _));
        Assert.Equal(BuildCodeError.Damaged, BuildCode.TryDecode(Framed(1, 2, 0x2C, 0x01, 0, 0, 0x23), out _));
        Assert.Equal(BuildCodeError.Empty, BuildCode.TryDecode(Framed(1, 0), out _));
        // A truncated code and a character outside the base64url alphabet both count as Damaged. A
        // TT prefix with any digits counts as another version, and one with no digits is not a
        // code at all.
        Assert.Equal(BuildCodeError.Damaged, BuildCode.TryDecode(code.Substring(0, code.Length - 2), out _));
        Assert.Equal(BuildCodeError.Damaged, BuildCode.TryDecode("TT1-a*b", out _));
        Assert.Equal(BuildCodeError.OtherVersion, BuildCode.TryDecode("TT10-x", out _));
        Assert.Equal(BuildCodeError.NotACode, BuildCode.TryDecode("TT-x", out _));
        // A tier of 16 is refused when encoding, instead of producing a code.
        Assert.Throws<ArgumentOutOfRangeException>(() => BuildCode.Encode(new[] { new BuildEntry(1, 16, 1) }));
    }

    private static string Framed(params byte[] payload)
    {
        // Builds a correctly checksummed TT1 code around any payload, so each case tests only the
        // field it changes.
        ushort crc = BuildCode.Crc16(payload, payload.Length);
        return "TT1-" + BuildCode.ToBase64Url(payload.Concat(new[] { (byte)(crc >> 8), (byte)crc }).ToArray());
    }

    [Fact]
    public void BuildDiffAndImportOrder_CountPointsRefundsAndStageInnerRingsFirst()
    {
        var diff = BuildDiff.Compute(
            new Dictionary<string, int> { ["a"] = 3, ["b"] = 1 },
            new Dictionary<string, int> { ["a"] = 1, ["c"] = 2, ["k"] = 2 },
            new Dictionary<string, int> { ["a"] = 2, ["c"] = 2, ["k"] = 2 },
            _ => 2, new[] { "k" });
        // The expected tuple is PointsToLearn 4, TalentsToRefund 1, AllLearned false and
        // NeedsReset true.
        Assert.Equal((4, 1, false, true), (diff.PointsToLearn, diff.TalentsToRefund, diff.AllLearned, diff.NeedsReset));
        // With the per-node function returning 1, rank 1 counts as fully learned even though the
        // build's map says 2.
        Assert.True(BuildDiff.Compute(new Dictionary<string, int> { ["a"] = 1 }, new Dictionary<string, int> { ["a"] = 2 },
            new Dictionary<string, int> { ["a"] = 2 }, _ => 1, new[] { "a" }).AllLearned);
        Assert.Equal(BuildPreviewMark.ToLearn, BuildDiff.Mark(3, 4, 2, false));
        Assert.Equal(BuildPreviewMark.Refund, BuildDiff.Mark(1, 3, 3, false));
        // The last flag suppresses the Refund mark, yielding None.
        Assert.Equal(BuildPreviewMark.None, BuildDiff.Mark(1, 3, 3, true));

        var rings = new Dictionary<string, int> { ["a"] = 0, ["b"] = 1, ["c"] = 1 };
        // Sorted by ring first. Ties are ordered by id, so "b" comes before "c" even though the
        // input lists "c" first.
        Assert.Equal(new[] { "a", "b", "c" }, BuildImportOrder.Sort(new[] { "c", "b", "a" }, id => rings[id]));
        // a needs b (an outer ring), c needs a and wants two ranks: later passes pick them up.
        var wanted = new Dictionary<string, int> { ["a"] = 1, ["b"] = 1, ["c"] = 2 };
        var needs = new Dictionary<string, string> { ["a"] = "b", ["c"] = "a" };
        var ranks = new Dictionary<string, int>();
        var staged = new List<string>();
        // Pass 1 fails on "a", because "b" is still 0, stages "b", then fails on "c". Pass 2
        // stages "a" and then "c", now that "a" is 1. Pass 3 stages "c" again to reach rank 2. The
        // call returns 4.
        int levels = BuildImportOrder.StageInsideOut(wanted.Keys, id => rings[id],
            id => ranks.GetValueOrDefault(id) < wanted[id],
            id =>
            {
                if (needs.TryGetValue(id, out string need) && ranks.GetValueOrDefault(need) == 0) return false;
                ranks[id] = ranks.GetValueOrDefault(id) + 1;
                staged.Add(id);
                return true;
            });
        Assert.Equal(4, levels);
        Assert.Equal(new[] { "b", "a", "c", "c" }, staged);
    }
}
