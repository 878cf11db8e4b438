using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace UI
{
    // The faint halo behind every learned node and the ember behind the keystones.
    internal sealed class TalentNodeHalos
    {
        private readonly TalentUiLayout _layout;
        private readonly TalentUiTheme _theme;
        private readonly List<(string id, RectTransform rt, bool keystone)> _nodes =
            new List<(string, RectTransform, bool)>();
        /// <summary>
        /// The ids each layer currently draws, compared with a fresh collection before any rebuild.
        /// </summary>
        private readonly HashSet<string> _faintLit = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _emberLit = new HashSet<string>(StringComparer.Ordinal);
        // Rebuilt into and compared instead of allocated and left to the collector, so the
        // visuals pass that runs whenever the tree changes is not a couple of allocations.
        private readonly HashSet<string> _now = new HashSet<string>(StringComparer.Ordinal);
        private readonly List<(Vector2 centre, float radius)> _spots =
            new List<(Vector2, float)>();
        private readonly List<(Vector2 centre, float radius, float phase)> _embers =
            new List<(Vector2, float, float)>();

        private TalentGlowSpots _faint;
        private TalentEmberGlows _keystones;
        private bool _searching;

        public TalentNodeHalos(TalentUiLayout layout, TalentUiTheme theme)
        {
            _layout = layout ?? throw new ArgumentNullException(nameof(layout));
            _theme = theme ?? throw new ArgumentNullException(nameof(theme));
        }

        public void Build(RectTransform root, IEnumerable<TalentDefinition> defs,
            IReadOnlyDictionary<string, RectTransform> nodes)
        {
            _nodes.Clear();
            _faintLit.Clear();
            _emberLit.Clear();
            // Definitions without a live node rect are left out and never get a halo.
            foreach (TalentDefinition d in defs)
                if (nodes.TryGetValue(d.Id, out RectTransform rt) && rt != null)
                    _nodes.Add((d.Id, rt, d.Tier == NodeTier.Keystone));
            _faint = UiFactory.CreateLayer<TalentGlowSpots>("Halos_Learned", root);
            _keystones = UiFactory.CreateAnimatedLayer<TalentEmberGlows>("Halos_Keystones", root);
            _keystones.color = _theme.KeystoneHaloColor;
            _keystones.Init(_layout.KeystoneGlimmerSpeed, _layout.KeystoneGlimmerIntensity);
        }

        /// <summary>
        /// Only stored, so the change shows on the next UpdateVisuals.
        /// </summary>
        public void SetSearchFocus(bool on) => _searching = on;

        public void UpdateVisuals(TalentTreeState state)
        {
            // Before Build there are no layers, and nothing is drawn.
            if (state == null || _faint == null) return;
            // Only a node changing on or off a halo rebuilds one, so a status refresh that changed
            // nothing does not reset the whole vertex buffer.
            if (Collect(state, false, _faintLit))
            {
                _spots.Clear();
                foreach ((string id, RectTransform rt, _) in _nodes)
                    if (_faintLit.Contains(id))
                        _spots.Add((rt.anchoredPosition, HalfSize(rt) * _layout.LearnedHaloRadiusFactor));
                _faint.SetSpots(_spots, _theme.LearnedHaloColor);
            }

            // Learned keystones get the pulsing ember instead, unless a search is focused.
            if (Collect(state, true, _emberLit))
            {
                _embers.Clear();
                foreach ((string id, RectTransform rt, _) in _nodes)
                    if (_emberLit.Contains(id))
                        _embers.Add((rt.anchoredPosition, HalfSize(rt) * _layout.KeystoneHaloRadiusFactor, TreeFx.PhaseOf(id)));
                _keystones.SetGlows(_embers);
            }
        }

        // A node takes a halo only when learned, and lands in the ember layer when it is a
        // keystone and no search is focused.
        private bool Collect(TalentTreeState state, bool ember, HashSet<string> lit)
        {
            _now.Clear();
            foreach ((string id, RectTransform rt, bool keystone) in _nodes)
                if (state[id].IsLearned && (keystone && !_searching) == ember) _now.Add(id);
            // An unchanged set leaves lit as it was and reports no change.
            if (_now.SetEquals(lit)) return false;
            lit.Clear();
            lit.UnionWith(_now);
            return true;
        }

        private static float HalfSize(RectTransform rt) =>
            Mathf.Max(rt.sizeDelta.x, rt.sizeDelta.y) * 0.5f;
    }
}
