namespace UI;
using System;

/// <summary>
///     Tracks which talent node the pointer is over and decides when the hover preview may
///     show. The hover delay and the quick-select key check live here so the window only
///     wires events instead of hiding this timing logic inside the UI class.
/// </summary>
internal sealed class TalentWindowHoverController
{
    private readonly TalentUiLayout _layout;
    private readonly Func<bool>     _isPinned;
    private readonly Action<string> _showPreview;
    private readonly Action         _hidePreview;

    private float _enterAt;
    private bool  _previewShown;

    /// <summary>Node id of the current hover candidate, or null if the pointer has left.</summary>
    public string CandidateId { get; private set; }

    public TalentWindowHoverController(TalentUiLayout layout,
        Func<bool>     isPinned,
        Action<string> showPreview,
        Action         hidePreview)
    {
        _layout      = layout;
        _isPinned    = isPinned;
        _showPreview = showPreview;
        _hidePreview = hidePreview;
    }

    /// <summary>Pointer entered a node. Hides any stale preview and starts the delay timer.</summary>
    public void OnNodeHoverEnter(string id)
    {
        // While something is pinned, hover never replaces it.
        if (_isPinned()) return;

        _hidePreview();
        CandidateId = id;
        // Unscaled time keeps the delay running when the game's time scale is 0.
        _enterAt    = UnityEngine.Time.unscaledTime;
        _previewShown = false;
    }

    /// <summary>Pointer left a node. Clears candidate state and hides the preview.</summary>
    public void OnNodeHoverExit(string id)
    {
        if (_isPinned()) return;
        // An exit for an older node can arrive after the enter for a new one. Ignoring it keeps
        // the new candidate.
        if (CandidateId != id) return;

        Reset();
        _hidePreview();
    }

    /// <summary>
    ///     Called every frame from the window's Update loop. Once the delay elapses with no
    ///     quick-select key held, the non-pinning preview shows exactly once.
    /// </summary>
    public void Tick()
    {
        if (_isPinned()) return;
        if (string.IsNullOrEmpty(CandidateId)) return;
        if (_previewShown) return;
        // The check runs every frame, so letting go of the modifier after the delay shows the
        // preview right away.
        if (QuickSkillInput.IsAnyHeld()) return;
        if (UnityEngine.Time.unscaledTime - _enterAt >= _layout.HoverDelaySeconds)
        {
            _showPreview(CandidateId);
            _previewShown = true;
        }
    }

    /// <summary>Clears candidate and preview-shown state without hiding anything — caller does that.</summary>
    public void Reset()
    {
        CandidateId   = null;
        _previewShown = false;
    }

    /// <summary>
    ///     Left-click path: the window already shows the pinned preview itself, so just adopt
    ///     the id and suppress the hover path from swapping it out.
    /// </summary>
    public void AdoptClick(string id)
    {
        CandidateId   = id;
        // Marking the preview as shown stops Tick from replacing the pinned preview with the hover
        // one once the pin is dropped.
        _previewShown = true;
    }
}
