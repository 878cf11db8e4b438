using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Selection, draft mutations and the Apply/Reset pass. <c>Pinned</c> (preview pin, not talent
    /// selection) and <c>SelectedId</c> live here; the hover controller owns the rest.
    /// </summary>
    internal sealed class TalentWindowSelectionController
    {
        private readonly TalentWindowHoverController _hover;
        private readonly Action<string, bool> _showPreview;
        private readonly Action _hidePreview;
        private readonly Action<string> _centerOnNode;
        private readonly Action _refresh;
        /// <summary>
        /// Called after an apply with the talent ids that gained a rank.
        /// </summary>
        private readonly Action<IReadOnlyCollection<string>> _onApplied;
        public event Action Changed;

        public bool Pinned { get; private set; }
        public string SelectedId { get; private set; }

        /// <summary>
        /// The frame in which <see cref="OnNodeClicked"/> last pinned a node. <see cref="OnPanelClicked"/> is
        /// a panel-background click, so it must not close a pin a node click in the same frame just opened.
        /// </summary>
        private int _nodeClickedFrame = -1;

        public TalentWindowSelectionController(
            TalentWindowHoverController hover,
            Action<string, bool> showPreview,
            Action hidePreview,
            Action<string> centerOnNode,
            Action refresh,
            Action<IReadOnlyCollection<string>> onApplied)
        {
            _hover = hover;
            _showPreview = showPreview;
            _hidePreview = hidePreview;
            _centerOnNode = centerOnNode;
            _refresh = refresh;
            _onApplied = onApplied;
        }

        /// <summary>
        /// Resets the preview state when the window opens.
        /// </summary>
        public void ResetOnOpen()
        {
            Pinned = false;
            SelectedId = null;
            Changed?.Invoke();
        }

        public void OnNodeClicked(string id)
        {
            if (Player.m_localPlayer == null) return;
            if (!TalentRegistry.TryGet(id, out _)) return;

            // Ctrl is checked first, so holding both modifiers clears ranks.
            if (QuickSkillInput.IsDeselectHeld()) UnstageAllById(id);
            else if (QuickSkillInput.IsSelectAllHeld()) StageAllById(id);
            else
            {
                Pinned = true;
                SelectedId = id;
                _hover.AdoptClick(id);
                // The frame is recorded so a background click in this same frame does not close
                // the new pin.
                _nodeClickedFrame = Time.frameCount;
                _showPreview(id, true);
                // Unlike Focus, a click also refreshes the map.
                _refresh();
                Changed?.Invoke();
            }
        }

        /// <summary>
        /// Pins a node's preview without staging anything and without refreshing the map.
        /// </summary>
        public void Focus(string id)
        {
            if (Player.m_localPlayer == null) return;
            if (!TalentRegistry.TryGet(id, out _)) return;

            Pinned = true;
            SelectedId = id;
            _hover.AdoptClick(id);
            _showPreview(id, true);
            Changed?.Invoke();
        }

        /// <summary>
        /// Switches the preview to another node, centering the map on it first.
        /// </summary>
        public void SelectTalent(string id)
        {
            if (string.IsNullOrEmpty(id)) return;
            _hidePreview();
            _centerOnNode(id);
            // This goes through OnNodeClicked, so a held modifier stages or clears ranks instead
            // of only selecting.
            OnNodeClicked(id);
        }

        /// <summary>
        /// Stages one rank of the talent.
        /// </summary>
        public void StageById(string id)
        {
            if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
            // The map refreshes only when the draft actually changed.
            if (TalentDraftService.TryStage(Player.m_localPlayer, id, out _)) _refresh();
        }

        public void StageAllById(string id)
        {
            if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
            if (TalentDraftService.StageWithWay(Player.m_localPlayer, id)) _refresh();
        }

        public void UnstageById(string id)
        {
            if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
            if (TalentDraftService.TryUnstage(Player.m_localPlayer, id)) _refresh();
        }

        public void UnstageAllById(string id)
        {
            if (Player.m_localPlayer == null || string.IsNullOrEmpty(id)) return;
            if (TalentDraftService.TryUnstageAll(Player.m_localPlayer, id)) _refresh();
        }

        /// <summary>
        /// Applies the pending draft and refreshes, then reports which talents gained a rank.
        /// </summary>
        public void ApplyDraft()
        {
            Player player = Player.m_localPlayer;
            if (player == null) return;

            // Before applying, snapshot the current rank of every talent with a positive draft. A
            // talent without a rank counts as 0.
            TalentRuntime rt = TalentRuntimeService.GetCached(player);
            Dictionary<string, int> before = new Dictionary<string, int>();
            if (rt != null)
            {
                foreach (KeyValuePair<string, int> pair in rt.DraftRanks)
                {
                    if (pair.Value <= 0) continue;
                    rt.State.Ranks.TryGetValue(pair.Key, out int current);
                    before[pair.Key] = current;
                }
            }

            // Order matters: the snapshot is taken, then the draft is applied, then the map
            // refreshes, and only then are the same runtime's ranks compared.
            TalentDraftService.ApplyDraft(player);

            _refresh();

            // When no talent was drafted, no callback is made.
            if (rt == null || before.Count == 0) return;

            var gained = new List<string>(before.Count);
            foreach (KeyValuePair<string, int> pair in before)
            {
                rt.State.Ranks.TryGetValue(pair.Key, out int now);
                // Only an increase counts. For example, rank 2 before and 3 after counts as
                // gained.
                if (now > pair.Value) gained.Add(pair.Key);
            }
            if (gained.Count > 0) _onApplied?.Invoke(gained);
        }

        public void ResetDraft()
        {
            if (Player.m_localPlayer == null) return;
            TalentDraftService.ResetDraft(Player.m_localPlayer);
            _refresh();
        }

        public static bool HasPendingDraft()
        {
            return Player.m_localPlayer != null && TalentDraftService.HasPendingDraft(Player.m_localPlayer);
        }

        public static bool CanUnlock(TalentRuntime rt, TalentDefinition def)
        {
            if (Player.m_localPlayer == null) return false;
            return TalentUnlockService.CanUnlock(Player.m_localPlayer, rt, def, out _);
        }

        /// <summary>
        /// A click on the map background closes the pinned preview, unless a node click pinned it this frame.
        /// </summary>
        public void OnPanelClicked()
        {
            if (!Pinned) return;
            if (_nodeClickedFrame == Time.frameCount) return; // a node click owns this frame
            CloseAndUnpin();
        }

        public void CloseAndUnpin()
        {
            Pinned = false;
            SelectedId = null;
            // The hover candidate is cleared too, so the old node's preview cannot come back on
            // the next tick.
            _hover.Reset();
            _hidePreview();
            _refresh();
            Changed?.Invoke();
        }
    }
}
