namespace UI;
using System;
using Core;

/// <summary>
///     Click / pin / quick-select logic for the talent tree window. Owns <see cref="Pinned"/>,
///     <see cref="SelectedId"/> and the click-frame sentinel, and gives the hover path one place
///     to adopt a click result from.
/// </summary>
internal sealed class TalentWindowSelectionController
{
    private readonly TalentWindowHoverController _hover;
    private readonly Action<string, bool>        _showPreview;
    private readonly Action                      _hidePreview;
    private readonly Action<string>              _centerOnNode;
    private readonly Action                      _refresh;

    /// <summary>True while a left-click has pinned a selection that survives hover events.</summary>
    public bool   Pinned     { get; private set; }

    /// <summary>Id of the pinned node, or null when nothing is pinned.</summary>
    public string SelectedId { get; private set; }

    /// <summary>Guards against pin + outside-click race on the same frame.</summary>
    private int _nodeClickedFrame = -1;

    public TalentWindowSelectionController(TalentWindowHoverController hover,
        Action<string, bool> showPreview,
        Action               hidePreview,
        Action<string>       centerOnNode,
        Action               refresh)
    {
        _hover        = hover;
        _showPreview  = showPreview;
        _hidePreview  = hidePreview;
        _centerOnNode = centerOnNode;
        _refresh      = refresh;
    }

    /// <summary>Drops the pin; call on window Show so stale focus never carries across sessions.</summary>
    public void ResetOnOpen()
    {
        Pinned     = false;
        SelectedId = null;
    }

    /// <summary>
    ///     Handles a node click. Held-modifier actions still run immediately and do not pin;
    ///     plain clicks pin and refresh so the shared panel reflects the pinned selection.
    /// </summary>
    public void OnNodeClicked(string id)
    {
        if (Player.m_localPlayer == null) return;
        if (!TalentRegistry.TryGet(id, out TalentDefinition def)) return;

        // Ctrl is checked before Shift, so holding both unstages.
        if (QuickSkillInput.IsDeselectHeld())
        {
            UnstageAllById(id);
            return;
        }

        if (QuickSkillInput.IsSelectAllHeld())
        {
            StageAllById(id);
            return;
        }

        // A plain left-click pins the selection so the conditions and unlock state stay on screen.
        Pinned     = true;
        SelectedId = id;
        _hover.AdoptClick(id);
        // OnPanelClicked compares against this frame, so the same click reaching the panel doesn't
        // undo the pin.
        _nodeClickedFrame = UnityEngine.Time.frameCount; // prevents same-frame unpin (pin vs outside-click race)
        _showPreview(id, true);
        _refresh();
    }

    /// <summary>Focus/pin <paramref name="id"/> without any draft action, rebuilding, or repanning — the
    ///     gamepad walks by this and glides on its own. Does NOT set <see cref="_nodeClickedFrame"/>, so the
    ///     panel's outside-click can still dismiss the focus.</summary>
    public void Focus(string id)
    {
        if (Player.m_localPlayer == null) return;
        if (!TalentRegistry.TryGet(id, out TalentDefinition _)) return;

        // Without a refresh, the gamepad can step every tick without rebuilding the whole window.
        Pinned     = true;
        SelectedId = id;
        _hover.AdoptClick(id);
        _showPreview(id, true);
    }

    /// <summary>Hides the preview, centers on the node, then runs it through the normal click path so it
    ///     pins again.</summary>
    public void SelectTalent(string id)
    {
        if (string.IsNullOrEmpty(id)) return;
        _hidePreview();
        // Centering runs before the click path, and that path can return early (no player, unknown
        // id), which would leave the view centred but unpinned.
        _centerOnNode(id);
        OnNodeClicked(id);
    }

    /// <summary>Stages <paramref name="id"/>, live-rebuilding on success so the stage counter updates.</summary>
    public void StageById(string id)
    {
        if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
        // Only a successful stage triggers a rebuild. StageAll always rebuilds because it reports
        // no result.
        if (TalentDraftService.TryStage(Player.m_localPlayer, id, out _)) _refresh();
    }

    /// <summary>Runs a stage-all from <paramref name="id"/> and rebuilds.</summary>
    public void StageAllById(string id)
    {
        if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
        TalentDraftService.StageAll(Player.m_localPlayer, id);
        _refresh();
    }

    /// <summary>Removes a staged talent from the pending draft.</summary>
    public void UnstageById(string id)
    {
        if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
        if (TalentDraftService.TryUnstage(Player.m_localPlayer, id)) _refresh();
    }

    /// <summary>Runs an unstage-all from <paramref name="id"/>, rebuilding on success.</summary>
    public void UnstageAllById(string id)
    {
        if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
        if (TalentDraftService.TryUnstageAll(Player.m_localPlayer, id)) _refresh();
    }

    /// <summary>Applies the entire pending draft now.</summary>
    public void ApplyDraft()
    {
        if (Player.m_localPlayer == null) return;
        TalentDraftService.ApplyDraft(Player.m_localPlayer);
        _refresh();
    }

    /// <summary>Discards the whole pending draft.</summary>
    public void ResetDraft()
    {
        if (Player.m_localPlayer == null) return;
        TalentDraftService.ResetDraft(Player.m_localPlayer);
        _refresh();
    }

    /// <summary>Whether there is anything staged for <see cref="ApplyDraft"/> /
    ///     <see cref="ResetDraft"/>.</summary>
    public static bool HasPendingDraft()
        => Player.m_localPlayer != null && TalentDraftService.HasPendingDraft(Player.m_localPlayer);

    /// <summary>True when the local player can unlock the talent.</summary>
    public static bool CanUnlock(TalentRuntime rt, TalentDefinition def)
    {
        if (Player.m_localPlayer == null) return false;
        return TalentUnlockService.CanUnlock(Player.m_localPlayer, rt, def, out _);
    }

    /// <summary>
    ///     Called by the panel on every left-click that reaches it. Unpinning on "panel"
    ///     rather than "background" means clicking gaps between nodes or scrolling never
    ///     throws the selection away.
    /// </summary>
    public void OnPanelClicked()
    {
        // Clicks on an unpinned panel do nothing, so this never forces a rebuild.
        if (!Pinned || _nodeClickedFrame == UnityEngine.Time.frameCount) return;
        CloseAndUnpin();
    }

    /// <summary>Unpins, clears the hover candidate, hides the preview, and rebuilds.</summary>
    public void CloseAndUnpin()
    {
        Pinned     = false;
        SelectedId = null;
        _hover.Reset();
        _hidePreview();
        _refresh();
    }
}
