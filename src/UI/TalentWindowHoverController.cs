using System;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Hover preview timing and state. Shows a node's preview once the hover delay has passed, and holds it
    /// back while a Select/Deselect-all modifier is held down.
    /// </summary>
    internal sealed class TalentWindowHoverController
    {
        private readonly TalentUiLayout _layout;
        private readonly Func<bool> _isPinned;
        private readonly Action<string> _showPreview;
        private readonly Action _hidePreview;

        /// <summary>
        /// The delay runs on unscaled time, so previews still appear while the game is paused.
        /// </summary>
        private float _enterAt;
        private bool _previewShown;

        public string CandidateId { get; private set; }

        public TalentWindowHoverController(TalentUiLayout layout, Func<bool> isPinned, Action<string> showPreview, Action hidePreview)
        {
            _layout = layout;
            _isPinned = isPinned;
            _showPreview = showPreview;
            _hidePreview = hidePreview;
        }

        public void OnNodeHoverEnter(string id)
        {
            // While a preview is pinned the hover channel is frozen — another node's hover no longer
            // steals focus from the pinned one.
            if (_isPinned()) return;
            // Hiding first keeps the previous node's preview from lingering through the new delay.
            _hidePreview();
            CandidateId = id;
            _enterAt = Time.unscaledTime;
            _previewShown = false;
        }

        public void OnNodeHoverExit(string id)
        {
            if (_isPinned()) return;
            // An exit from a node other than the current candidate is ignored, so it cannot clear
            // a newer candidate.
            if (CandidateId != id) return;
            Reset();
            _hidePreview();
        }

        public void Tick()
        {
            if (_isPinned()) return;
            if (string.IsNullOrEmpty(CandidateId)) return;
            if (_previewShown) return;
            // The delay keeps counting while a modifier is held, so the preview shows as soon as
            // it is released if the delay has passed.
            if (QuickSkillInput.IsAnyHeld()) return;
            if (Time.unscaledTime - _enterAt >= _layout.HoverDelaySeconds)
            {
                _showPreview(CandidateId);
                _previewShown = true;
            }
        }

        public void Reset()
        {
            CandidateId = null;
            _previewShown = false;
        }

        /// <summary>
        /// Marking the preview as shown stops Tick from showing it again over the pinned one.
        /// </summary>
        public void AdoptClick(string id)
        {
            CandidateId = id;
            _previewShown = true;
        }
    }
}
