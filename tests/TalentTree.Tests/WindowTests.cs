/*
 * Drives the talent window end to end the way a player would. Each test makes a new player, opens
 * the window from the inventory's Talents button, then sets mouse, key and gamepad state through
 * Input and ZInput and advances GameHost.Frames so the UI reacts before the asserts run. The
 * name-based helpers search under _root, which is set only once the window is open. Committed
 * ranks are read from TalentRuntimeService's State.Ranks and staged ones from DraftRanks. Dispose
 * returns input, window and inventory to a neutral state between tests in the shared "Game"
 * collection.
 */
using System.Linq;
using Core;
using Example;
using UI;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace TalentTree.Tests;

/// <summary>The talent window, opened from the inventory and driven with the mouse, the keys and a gamepad as a player would.</summary>
[Collection("Game")]
public sealed class WindowTests : System.IDisposable
{
    private const string First = "warrior.n_4279";                 // the warrior sector's first node: 1 point
    private const string Start = "bulwark.minor_hp_1", Keystone = "bulwark.immovable";   // 1 point, then 4 a rank (max 3)
    /// <summary>
    /// Null until Open, or the first test's inline copy of its steps, assigns it, so every helper
    /// that searches _root throws before then.
    /// </summary>
    private Transform _root;

    /// <summary>
    /// Releases held input first, then closes the window only if it is open, because Toggle would
    /// otherwise open it. The trailing frames let both closes take effect before the next test
    /// starts.
    /// </summary>
    public void Dispose()
    {
        // A test that fails while Shift or Ctrl is down would otherwise leave the key held for the
        // next test.
        foreach (KeyCode k in new[] { KeyCode.LeftShift, KeyCode.LeftControl, KeyCode.Escape, KeyCode.F }) Input.SetKey(k, false);
        Input.SetMouseButton(0, false);
        ZInput.SetGamepadActive(false);
        if (TalentWindow.IsOpen) TalentWindow.Toggle();
        InventoryGui.instance.Hide();
        GameHost.Frames(3);
    }

    /// <summary>
    /// Passing true includes inactive objects, so hidden parts such as a closed ConfirmDialog can
    /// still be found and checked. A name that is absent yields null, and callers dereference it
    /// directly.
    /// </summary>
    private static Transform Find(Transform root, string name) =>
        root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);

    /// <summary>
    /// Gives the world-space centre of the rect, which callers assign to Input.mousePosition, so
    /// these tests rely on world and screen positions lining up.
    /// </summary>
    private static Vector2 Center(Transform t)
    {
        var rt = (RectTransform)t;
        return rt.TransformPoint(rt.rect.center);
    }

    private Vector2 NodeAt(string id) => Center(Find(_root, "Node_" + id));
    private ShieldNodeGraphic Node(string id) => Find(_root, "Node_" + id).GetComponent<ShieldNodeGraphic>();
    private Transform Tooltip => Find(_root, "TalentHoverTooltip");
    /// <summary>
    /// Takes the first Text on or under the object, which for a button is its caption.
    /// </summary>
    private string Label(string name) => Find(_root, name).GetComponentInChildren<Text>().text;
    /// <summary>
    /// Uses activeInHierarchy, so it is false when any parent is inactive. The checks on Tooltip
    /// and the dot use activeSelf instead.
    /// </summary>
    private bool Shown(string name) => Find(_root, name).gameObject.activeInHierarchy;
    /// <summary>
    /// Static and searched from the inventory rather than _root, so it works before the window is
    /// open.
    /// </summary>
    private static Transform TalentsButton => Find(InventoryGui.instance.transform, "TalentTree_Talents");

    /// <summary>
    /// Ten frames is enough to pass the hover delay: the hover test shows no tooltip after three
    /// frames and one after ten.
    /// </summary>
    private static void Hover(Vector2 at) { Input.mousePosition = at; GameHost.Frames(10); }

    /// <summary>
    /// The pointer moves a frame before the press so the UI sees it hovering first. Press and
    /// release fall on separate frames so each edge is seen, and the two trailing frames let the
    /// click's effects settle.
    /// </summary>
    private static void Click(Vector2 at)
    {
        Input.mousePosition = at;
        GameHost.Frames(1);
        Input.SetMouseButton(0, true);
        GameHost.Frames(1);
        Input.SetMouseButton(0, false);
        GameHost.Frames(2);
    }

    private void Click(string name) => Click(Center(Find(_root, name)));

    /// <summary>
    /// The modifier goes down before the key and comes up after it, so a chord such as Ctrl+F is
    /// seen with the modifier already held.
    /// </summary>
    private static void Press(KeyCode key, KeyCode held = KeyCode.None)
    {
        Input.SetKey(held, true);
        Input.SetKey(key, true);
        GameHost.Frames(1);
        Input.SetKey(key, false);
        Input.SetKey(held, false);
        GameHost.Frames(2);
    }

    private static void Pad(string button)
    {
        ZInput.SetButton(button, true);
        GameHost.Frames(2);
        ZInput.SetButton(button, false);
        GameHost.Frames(2);
    }

    /// <summary>Turns the wheel over the node, one notch a frame.</summary>
    private void ZoomOnto(string id, int notches)
    {
        // The position is set once, so every notch zooms about the node's starting point. Later
        // NodeAt calls recompute the node's position after the zoom.
        Input.mousePosition = NodeAt(id);
        for (int i = 0; i < notches; i++) { Input.mouseScrollDelta = new Vector2(0f, 1f); GameHost.Frames(1); }
    }

    /// <summary>A new character at level 5 (ten points), the inventory shown and the window opened from its Talents button.</summary>
    private Player Open()
    {
        Player player = World.NewPlayer();
        SkillsReworked.Api.SkillsReworkedApi.SetLevel(player, 5);
        InventoryGui.instance.Show(null);
        GameHost.Frames(2);
        // Unlike the first test, this waits only two frames because the marker dot is not checked
        // here.
        Click(Center(TalentsButton));
        // Read after the click, once the window has been built under the front UI root.
        _root = M2Core.UI.UiRoot.Front;
        Assert.True(TalentWindow.IsOpen);
        return player;
    }

    /// <summary>
    /// A node that was never learned has no entry and reads as 0.
    /// </summary>
    private static int Rank(Player player, string id) =>
        TalentRuntimeService.Get(player).State.Ranks.TryGetValue(id, out int r) ? r : 0;

    /// <summary>
    /// Sums draft ranks over all nodes; with Start at 1 and Keystone at 2 it gives 3.
    /// </summary>
    private static int Staged(Player player) => TalentRuntimeService.Get(player).DraftRanks.Values.Sum();

    [Fact]
    public void LearnsATalentThroughTheInventoryButtonTheTooltipAndTheConfirmDialog()
    {
        Player player = World.NewPlayer();
        SkillsReworked.Api.SkillsReworkedApi.SetLevel(player, 5);
        InventoryGui.instance.Show(null);
        // The dot is fetched before the window opens so the later check can see whether opening
        // the window cleared it.
        GameHost.Frames(30);                    // the dot is checked twice a second
        GameObject dot = Find(TalentsButton, "TalentTree_Marker").gameObject;
        Assert.True(dot.activeSelf);            // ten new points, unseen

        Click(Center(TalentsButton));
        _root = M2Core.UI.UiRoot.Front;
        Assert.True(TalentWindow.IsOpen);
        Assert.Equal("10", Label("Points"));
        Assert.Equal(NodeLook.Available, Node(First).Look);
        Assert.Equal(NodeLook.Locked, Node(Keystone).Look);

        Hover(NodeAt(First));
        Assert.True(Tooltip.gameObject.activeSelf);
        Assert.Equal("Increases your base armor.", Label("Description"));
        Assert.Equal("1", Label("CostToken"));
        // Clicking the node pins its tooltip, and UnlockButton stages a rank. Points drop to 9
        // while the committed rank stays 0.
        Click(NodeAt(First));
        Click("UnlockButton");
        Assert.Equal("9", Label("Points"));
        Assert.Equal(NodeLook.Planned, Node(First).Look);
        Assert.Equal(0, Rank(player, First));

        Click("ApplyButton");
        Assert.Equal("Apply 1 point(s) to your talents?\nYou currently have 10 available.", Label("ConfirmDialog"));
        Click("ConfirmButton");
        Assert.False(Shown("ConfirmDialog"));
        Assert.Equal(1, Rank(player, First));
        // Confirming also writes the ranks into the player's custom data under "talents.state".
        Assert.Contains("\"" + First + "\":1", player.m_customData["talents.state"]);
        Assert.Equal("9", Label("Points"));
        Assert.Equal(NodeLook.Planned, Node(First).Look);   // until the light wave reaches it
        // A hundred frames gives the wave time to reach the node.
        GameHost.Frames(100);
        Assert.Equal(NodeLook.Learned, Node(First).Look);
        Assert.False(Shown("ApplyButton"));     // nothing left to apply

        // The points were seen when the window opened: no dot when the inventory shows again.
        Click("CloseButton");
        Assert.False(TalentWindow.IsOpen);
        InventoryGui.instance.Hide();
        InventoryGui.instance.Show(null);
        GameHost.Frames(2);
        Assert.False(dot.activeSelf);
    }

    [Fact]
    public void HoverPreviewsAfterAPauseButNotUnderAModifierAClickPinsAndAClickOnEmptySpaceUnpins()
    {
        Open();
        // Three hundred pixels off on both axes is treated as empty space that hits no node.
        Vector2 node = NodeAt(First), empty = node + new Vector2(300f, 300f);
        Input.mousePosition = node;
        // Three frames falls short of the delay. The seven more below bring the total to ten, the
        // same as Hover.
        GameHost.Frames(3);
        Assert.False(Tooltip.gameObject.activeSelf);   // not before 0.15 s
        GameHost.Frames(7);
        Assert.True(Tooltip.gameObject.activeSelf);
        Hover(empty);
        Assert.False(Tooltip.gameObject.activeSelf);   // a preview follows the mouse
        // With Shift held, hovering over the node must not open a preview.
        Input.SetKey(KeyCode.LeftShift, true);
        Hover(node);
        Input.SetKey(KeyCode.LeftShift, false);
        Assert.False(Tooltip.gameObject.activeSelf);

        // A click pins the tooltip, which then survives moving away. Only a click on empty space
        // removes it.
        Click(node);
        Hover(empty);
        Assert.True(Tooltip.gameObject.activeSelf);    // a pinned one stays
        Click(empty);
        Assert.False(Tooltip.gameObject.activeSelf);
    }

    [Fact]
    public void BackClosesTheDialogThenThePinThenTheSearchMarkThenTheWindow()
    {
        Open();
        Click(NodeAt(First));
        Click("UnlockButton");
        Click("ApplyButton");
        // The first Back closes only the dialog and leaves the pinned tooltip. The second removes
        // the pin.
        Press(KeyCode.Escape);
        Assert.False(Shown("ConfirmDialog"));
        Assert.True(Tooltip.gameObject.activeSelf);
        Press(KeyCode.Escape);
        Assert.False(Tooltip.gameObject.activeSelf);

        // Ctrl+F focuses the search box. The text is set directly instead of typed, and the click
        // elsewhere ends editing.
        Press(KeyCode.F, KeyCode.LeftControl);
        Find(_root, "SearchBox").GetComponent<InputField>().text = "armo";
        Click(NodeAt(First) + new Vector2(300f, 300f));   // typing ends; the mark stays
        Assert.False(Shown("SearchDropdown"));
        // Start does not match "armo", so it stays faded after the dropdown closes. The third Back
        // clears the mark and the fourth closes the window.
        Assert.True(Node(Start).Faded);
        Press(KeyCode.Escape);
        Assert.False(Node(Start).Faded);
        Assert.True(TalentWindow.IsOpen);
        Press(KeyCode.Escape);
        Assert.False(TalentWindow.IsOpen);
    }

    [Fact]
    public void ShiftStagesTheWayAndEveryAffordableRankCtrlTakesThemBack()
    {
        Player player = Open();
        var draft = TalentRuntimeService.Get(player).DraftRanks;
        ZoomOnto(Start, 50);
        // With Shift held, clicking the keystone also stages the way to it, Start, and as many
        // keystone ranks as the points allow.
        Input.SetKey(KeyCode.LeftShift, true);
        Click(NodeAt(Keystone));
        Input.SetKey(KeyCode.LeftShift, false);
        // 1 point for Start plus 2 × 4 for the keystone spends 9 of the ten points, leaving the 1
        // shown below. A third rank would bring the total to 13.
        Assert.Equal(1, draft[Start]);
        Assert.Equal(2, draft[Keystone]);       // a third rank would overspend the ten points
        Assert.Equal("1", Label("Points"));

        // Pins the keystone, so its tooltip's stat row shows ranks 1 and 2 bright and the third
        // greyed.
        Click(NodeAt(Keystone));
        // The stat row is bright up to the planned rank.
        Assert.EndsWith("\n+5% / +10% / <color=#6F6F6F>+15%</color>", Label("RankRow_1"));
        // The extra frame lets the window see Ctrl before the click, so UnlockButton takes a rank
        // back, from 2 to 1.
        Input.SetKey(KeyCode.LeftControl, true);
        GameHost.Frames(1);
        Click("UnlockButton");
        Input.SetKey(KeyCode.LeftControl, false);
        Assert.Equal(1, draft[Keystone]);

        Press(KeyCode.Escape);                  // unpinned, the keystone shrinks back off its neighbour
        Input.SetKey(KeyCode.LeftControl, true);
        Click(NodeAt(Start));                   // Ctrl+click: the whole node, and what hung on it
        Input.SetKey(KeyCode.LeftControl, false);
        // Zero staged and all ten points back shows that removing Start also dropped the keystone
        // rank that depended on it.
        Assert.Equal(0, Staged(player));
        Assert.Equal("10", Label("Points"));
    }

    [Fact]
    public void NoKeepsTheDraftAndTheFooterResetClearsIt()
    {
        Player player = Open();
        var blink = Find(_root, "Points").GetComponentInChildren<Text>();
        Click(NodeAt(First));
        Click("UnlockButton");
        Assert.True(blink.GetComponent<BlinkingTextEffect>().enabled);   // a draft is pending
        Click("ApplyButton");
        // Cancel closes the dialog but keeps the draft, so points stay at 9 and nothing is
        // committed.
        Click("CancelButton");
        Assert.False(Shown("ConfirmDialog"));
        Assert.Equal(0, Rank(player, First));
        Assert.Equal("9", Label("Points"));

        // Reset clears the draft, which stops the blinking and hides both footer buttons.
        Click("ResetButton");
        Assert.Equal("10", Label("Points"));
        Assert.Equal(0, Staged(player));
        Assert.False(blink.GetComponent<BlinkingTextEffect>().enabled);
        Assert.False(Shown("ApplyButton"));
        Assert.False(Shown("ResetButton"));
    }

    [Fact]
    public void SearchListsMatchesMarksThemOnTheTreeAndEnterOpensTheChosenTalent()
    {
        Open();
        Press(KeyCode.F, KeyCode.LeftControl);
        var box = Find(_root, "SearchBox").GetComponent<InputField>();
        // Ctrl+F must leave the box focused so typing goes straight into it.
        Assert.True(box.isFocused);
        box.text = "slam";
        // Fifteen frames passes the delay before the marks update.
        GameHost.Frames(15);                    // marks follow typing after 0.2 s
        Assert.True(Shown("SearchDropdown"));
        // The dropdown lists the match with the typed part coloured.
        Assert.Contains(Find(_root, "SearchDropdown").GetComponentsInChildren<Text>(), t => t.text == "Shield <color=#FFD959>Slam</color>");
        ShieldNodeGraphic slam = Node("bulwark.shield_slam");
        Assert.False(slam.Faded);
        Assert.Equal(TalentUiTheme.Default.SearchMarkColor, slam.BorderColor);
        Assert.True(Node(First).Faded);

        // Enter closes the list and opens the chosen talent's tooltip. The marks and fading stay
        // as they were.
        Press(KeyCode.Return);
        Assert.False(Shown("SearchDropdown"));
        Assert.Equal("Shield Slam", Find(Tooltip, "Title").GetComponent<Text>().text);
        Assert.False(slam.Faded);
        Assert.True(Node(First).Faded);
    }

    [Fact]
    public void BattleHardenedTooltipNamesItsStats()
    {
        Open();
        ZoomOnto("bulwark.battle_hardened", 50);
        Hover(NodeAt("bulwark.battle_hardened"));
        Assert.Equal("Battle Hardened", Find(Tooltip, "Title").GetComponent<Text>().text);
        // Nothing is planned on this node, so every rank value is greyed.
        Assert.Equal("<color=#FFA13C>Stagger resistance</color>\n<color=#6F6F6F>+3% per enemy</color> / "
            + "<color=#6F6F6F>+6% per enemy</color> / <color=#6F6F6F>+9% per enemy</color>", Label("RankRow_1"));
        Assert.StartsWith("<color=#FFA13C>Max Enemies</color>\n", Label("RankRow_2"));
    }

    [Fact]
    public void StatsPanelShowsThePlannedValueBlinkingUntilItIsApplied()
    {
        Open();
        Click(NodeAt(First));
        Click("UnlockButton");
        Click("StatsButton");
        Assert.True(Shown("StatsPanelView"));
        // Skips rows showing the dash placeholder, so Single asserts that exactly one stat has a
        // value.
        Text[] Values() => Find(_root, "StatsPanelView").GetComponentsInChildren<Text>()
            .Where(t => t.name.StartsWith("Stats_Value") && t.text != "–").ToArray();
        Text armour = Assert.Single(Values());
        Assert.Equal("+0.75%", armour.text);
        Assert.True(armour.GetComponent<BlinkingTextEffect>().enabled);   // planned, not learned yet

        Click("ApplyButton");
        Click("ConfirmButton");
        // The value stays the same once committed, but it stops blinking because it is now learned
        // rather than planned.
        Assert.Equal("+0.75%", Assert.Single(Values()).text);
        Assert.False(armour.GetComponent<BlinkingTextEffect>().enabled);
        Click("StatsButton");
        Assert.False(Shown("StatsPanelView"));
    }

    [Fact]
    public void ALanguageChangeRelocalizesTheOpenWindow()
    {
        Open();
        Click(NodeAt(First));
        TMPro.TMP_Text warrior = Find(_root, "SectorLabel_warrior").GetComponentInChildren<TMPro.TMP_Text>();
        // The finally restores English even if an assert fails, so later tests in the collection
        // do not run in German.
        try
        {
            Localization.instance.SetLanguage("German");
            GameHost.Frames(1);
            Assert.Equal("Talente", Label("Title"));
            Assert.Equal("Werte", Label("StatsButton"));
            Assert.Equal("Auswählen", Label("UnlockButton"));
            // The sector label is a TextMeshPro text, so it is read directly rather than through
            // Label.
            Assert.Equal("KRIEGER", warrior.text);
        }
        finally { Localization.instance.SetLanguage("English"); }
        GameHost.Frames(1);
        Assert.Equal("Talents", Label("Title"));
        Assert.Equal("WARRIOR", warrior.text);
    }

    [Fact]
    public void KeyHintStripFollowsTheWindowAndTheInputDevice()
    {
        Open();
        KeyHints hints = KeyHints.instance;
        Transform keys = Find(hints.transform, "TalentTree_KeyHints"), pad = Find(hints.transform, "TalentTree_KeyHints_Gamepad");
        // While the window is open, the inventory's own hints are hidden in favour of the window's
        // strip.
        Assert.False(hints.m_inventoryHints.activeSelf);
        Assert.True(keys.gameObject.activeSelf);
        Assert.Contains(keys.GetComponentsInChildren<Text>(), t => t.text == "Show talent");
        ZInput.SetGamepadActive(true);
        GameHost.Frames(2);
        Assert.False(keys.gameObject.activeSelf);
        Assert.True(pad.gameObject.activeSelf);
        // Gamepad mode is turned off before Click, which drives the mouse. Closing the window must
        // bring the inventory hints back.
        ZInput.SetGamepadActive(false);
        Click("CloseButton");
        Assert.False(keys.gameObject.activeSelf);
        Assert.True(hints.m_inventoryHints.activeSelf);
    }

    [Fact]
    public void TheWheelZoomsAtTheCursorWithinItsLimitsAndDraggingPans()
    {
        Open();
        var content = (RectTransform)Find(_root, "Content");
        float fit = content.localScale.x;
        ZoomOnto(First, 1);
        // One notch scales the content by 1.05, compared to five decimal places.
        Assert.Equal(fit * 1.05f, content.localScale.x, 5);
        Vector2 under = Input.mousePosition;
        ZoomOnto(First, 80);
        // Eighty more notches are enough for the scale to stop at MaxZoom.
        Assert.Equal(TalentUiLayout.Default.MaxZoom, content.localScale.x, 5);

        // The drag starts 150 pixels off the zoomed node on each axis.
        Vector2 before = content.anchoredPosition, at = under + new Vector2(150f, 150f);
        Input.mousePosition = at;
        GameHost.Frames(1);
        Input.SetMouseButton(0, true);
        // Ten frames of 10 pixels move the pointer 100 pixels left, and the assert asks for more
        // than 50 of that.
        for (int i = 1; i <= 10; i++) { Input.mousePosition = at + new Vector2(-10f * i, 0f); GameHost.Frames(1); }
        Input.SetMouseButton(0, false);
        GameHost.Frames(1);
        Assert.True(content.anchoredPosition.x < before.x - 50f);
    }

    [Fact]
    public void AGamepadStepsPlansTheWayWithAUnstagesWithYAppliesWithXAndBHandsTheSelectionBack()
    {
        World.NewPlayer();
        InventoryGui.instance.Show(null);
        GameHost.Frames(2);
        // Selecting the Talents button first lets the test check that opening clears the selection
        // and that B hands it back.
        EventSystem.current.SetSelectedGameObject(TalentsButton.gameObject);
        Player player = Open();
        Assert.Null(EventSystem.current.currentSelectedGameObject);
        ZInput.SetGamepadActive(true);
        GameHost.Frames(2);
        // D-pad up moves from the node nearest the centre to one out of reach, so A stages its way
        // and more than one rank.
        Pad("JoyDPadUp");                       // from the node nearest the centre to one out of reach: A plans the way
        Pad("JoyButtonA");
        int staged = Staged(player);
        Assert.True(staged > 1);
        Pad("JoyButtonY");                      // takes the focused node's rank back
        Assert.Equal(staged - 1, Staged(player));
        Pad("JoyButtonX");
        Assert.True(Shown("ConfirmDialog"));
        // A confirms the dialog X opened, so the committed total matches the draft after Y took
        // back one rank.
        Pad("JoyButtonA");
        Assert.Equal(staged - 1, TalentRuntimeService.Get(player).State.Ranks.Values.Sum());

        Pad("JoyButtonB");
        Assert.False(TalentWindow.IsOpen);
        Assert.Equal(TalentsButton.gameObject, EventSystem.current.currentSelectedGameObject);
    }
}
