/*
 * Builds one UI node per talent definition under a root rect and keeps each node drawn to match
 * tree state, the build preview, search marks, highlights and wave effects. Each public setter
 * writes fields on a per-node NodeView and then calls Redraw for colours and sprites, or Resize
 * for the animated scale target. The visual state therefore lives on the views, not on the Unity
 * components. Hit testing goes through a grid that is rebuilt lazily from node positions after
 * layout edits. Build drops the bound state, so UpdateVisuals has to run after it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Core;
using Core.Builds;
using M2Core.UI;

namespace UI
{
    sealed class TalentTreeView : ILearnWaveNodes
    {
        /// <summary>
        /// Per-node record: the components created once in BuildNode, plus the overlay inputs that
        /// Redraw and Resize combine each time they run.
        /// </summary>
        sealed class NodeView
        {
            public string Id;
            public bool Keystone;             // immutable
            public RectTransform Rt;          // immutable
            public float Size;                // immutable
            public NodeScaleAnimator Scale;   // immutable
            public ShieldNodeGraphic Shape;   // immutable
            public Image Icon;                // immutable
            public Sprite IconSprite;         // lazily cached plain sprite
            /// <summary>
            /// Last look taken from the bound state by UpdateVisuals; Redraw copies it to the
            /// shield.
            /// </summary>
            public NodeLook Look;
            /// <summary>
            /// Border colour from a highlight or a route; in Redraw it outranks both Mark and the
            /// preview colour.
            /// </summary>
            public Color? Highlight;
            public Color? Mark;
            public BuildPreviewMark Preview;
            public float HighlightScale = 1f;
            /// <summary>
            /// True only while SetHighlighted has the node on. An inspected node is never faded and
            /// always shows the unlocked icon colour.
            /// </summary>
            public bool Inspected;
            public float WaveLight;           // light burst: 0..1
            public float WavePop = 1f;        // scale factor (1 = none)
            public int SiblingIndex = -1;     // parent position while fronted; -1 = not promoted
        }

        /// <summary>
        /// Eases the node's uniform scale toward a clamped target, then switches its own Update off
        /// once settled, so idle nodes do no per-frame work.
        /// </summary>
        internal sealed class NodeScaleAnimator : MonoBehaviour
        {
            float _speed, _min, _max;
            float _target = 1f, _current = 1f;

            public void Init(float speed, float min, float max)
            {
                _speed = speed; _min = min; _max = max;
                _target = _current = 1f;
                transform.localScale = Vector3.one;
                // Starts idle; SetTarget enables it again only when the target differs from the
                // current scale.
                enabled = false;
            }

            public void SetTarget(float s)
            {
                // Targets outside min..max are clamped. For example, with a max of 1.5, a request
                // for 1.56 settles at 1.5.
                _target = Mathf.Clamp(s, _min, _max);
                if (!Mathf.Approximately(_current, _target)) enabled = true;
            }

            void Update()
            {
                // Exponential smoothing driven by unscaled time, so it is independent of frame
                // rate and Time.timeScale. With speed 10 and a 0.016 s frame, it closes about 15%
                // of the remaining gap (1 - e^-0.16).
                _current = Mathf.Lerp(_current, _target, 1f - Mathf.Exp(-_speed * Time.unscaledDeltaTime));
                // Snaps once within 0.001, so the lerp does not creep on forever and the component
                // can go back to sleep.
                if (Mathf.Abs(_current - _target) < 0.001f)
                {
                    _current = _target;
                    enabled = false;
                }
                transform.localScale = Vector3.one * _current;
            }
        }

        readonly TalentUiLayout _layout;
        readonly TalentUiTheme _theme;
        readonly NodeShieldStyle _shieldStyle;
        readonly INodeMarks _marks;
        /// <summary>
        /// Lookups by id. _order holds the same views in build order and is what the hit grid's
        /// indices refer to.
        /// </summary>
        readonly Dictionary<string, NodeView> _nodes = new(StringComparer.Ordinal);
        readonly Dictionary<string, RectTransform> _rects = new(StringComparer.Ordinal);
        readonly List<NodeView> _order = new();   // build order; hit priority comes from SiblingIndex
        readonly NodeHitGrid _hits;               // uniform grid over rect centres; cell = max reachable radius
        /// <summary>
        /// The grid callbacks get an index that matches _order only because the grid is filled by
        /// walking _order. Both read live transform state, so scale and fronting changes need no
        /// rebuild.
        /// </summary>
        readonly Func<int, float> _scaleOf;
        readonly Func<int, bool> _heldInFront;
        bool _hitsStale = true;                   // rebuild grid on next NodeAt; set by layout edits

        RectTransform _root;

        TalentTreeState _state;
        /// <summary>
        /// Non-null only while a build preview is active; _previewKeep is set alongside it.
        /// </summary>
        Dictionary<string, int> _previewRanks;
        HashSet<string> _previewKeep;
        /// <summary>
        /// True while a search is active, even one that matched nothing.
        /// </summary>
        bool _marked;

        public TalentTreeView(TalentUiLayout layout, TalentUiTheme theme, INodeMarks marks = null)
        {
            _layout = layout ?? throw new ArgumentNullException(nameof(layout));
            _theme = theme ?? throw new ArgumentNullException(nameof(theme));
            _shieldStyle = new NodeShieldStyle(theme, layout);
            _marks = marks;
            // The grid cell is budgeted with the largest node at its largest scale, so a scaled node
            // is always found from a neighbouring cell.
            float reachable = Mathf.Max(layout.NodeSize, Mathf.Max(layout.MidNodeSize, layout.MinorNodeSize));
            // For sizes 64, 48 and 32 and a NodeScaleMax of 1.5, the cell is 64 * 1.5 * 0.5 = 48.
            // The floor of 1 keeps the cell positive when the sizes are zero.
            _hits = new NodeHitGrid(Mathf.Max(1f, reachable * layout.NodeScaleMax * 0.5f));
            _scaleOf = i => _order[i].Rt.localScale.x;
            _heldInFront = i => _order[i].SiblingIndex >= 0;
        }

        public IReadOnlyDictionary<string, RectTransform> NodeRects => _rects;

        /// <summary>
        /// Lookups are cleared first, so a null root or null defs leaves an empty view on which
        /// NodeAt returns null.
        /// </summary>
        public void Build(RectTransform root, IEnumerable<TalentDefinition> defs)
        {
            _nodes.Clear();
            _rects.Clear();
            _order.Clear();
            _hitsStale = true;

            _state = null;   // the screen rebinds after building

            _root = root;
            if (root == null || defs == null)
                return;

            foreach (var def in defs)
            {
                var view = BuildNode(root, def);
                _nodes[def.Id] = view;
                _rects[def.Id] = view.Rt;
                _order.Add(view);
            }
        }

        NodeView BuildNode(RectTransform root, TalentDefinition def)
        {
            // Minor nodes get the smallest size and no icon, and Mid nodes get their own size.
            // Every other tier, Keystone included, uses NodeSize.
            bool minor = def.Tier == NodeTier.Minor;
            float size = minor ? _layout.MinorNodeSize
                       : def.Tier == NodeTier.Mid ? _layout.MidNodeSize
                       : _layout.NodeSize;

            var rt = UiFactory.CreateRect("Node_" + def.Id, root);
            UiFactory.SetCenter(rt, Vector2.zero, new Vector2(size, size));

            var go = rt.gameObject;
            var scale = go.AddComponent<NodeScaleAnimator>();
            scale.Init(_layout.NodeScaleAnimationSpeed, _layout.NodeScaleMin, _layout.NodeScaleMax);

            int sector = NodeShieldAtlas.SectorIndex(def.SectorId);
            var shield = go.AddComponent<ShieldNodeGraphic>();
            shield.Init(_shieldStyle, sector, minor);
            // Hits come from NodeAt's grid rather than Unity raycasts, so the shield is kept out
            // of raycasting.
            shield.raycastTarget = false;

            var view = new NodeView
            {
                Id = def.Id,
                Keystone = def.Tier == NodeTier.Keystone,
                Rt = rt,
                Size = size,
                Scale = scale,
                Shape = shield,
                Icon = minor ? null : AddIcon(rt, shield, def, sector, size)
            };
            return view;
        }

        // Two layers: a circular icon face, then the bezel drawn over it.
        Image AddIcon(RectTransform node, ShieldNodeGraphic shape, TalentDefinition def, int sector, float nodeSize)
        {
            // The icon spans a share of the node; for example, a 64 unit node with a share of 0.5
            // gets a 32 unit icon.
            float share = def.Tier == NodeTier.Mid ? _layout.MidIconShare : _layout.NodeIconShare;
            var iconRt = UiFactory.CreateRect("Icon", node);
            UiFactory.SetCenter(iconRt, Vector2.zero, Vector2.one * (nodeSize * share));
            var icon = iconRt.gameObject.AddComponent<Image>();
            // The face is baked through a circle mask at NodeIconZoom. This coloured sprite is the
            // one Redraw later caches and greys.
            icon.sprite = SpriteBaker.Clip(FaceOf(def), UiFactory.GetCircleMaskSprite(), _layout.NodeIconZoom);
            icon.raycastTarget = false;

            var bezelRt = UiFactory.CreateRect("Bezel", node);
            UiFactory.SetRectStretch(bezelRt, Vector2.zero, Vector2.zero);
            var bezel = bezelRt.gameObject.AddComponent<ShieldBezelGraphic>();
            bezel.raycastTarget = false;
            bezel.Init(_shieldStyle, sector, share);
            shape.Bezel = bezel;
            return icon;
        }

        /// <summary>
        /// Tries the talent's own icon first. Failing that, non-Mid tiers take a fixed shield
        /// sprite, while Mid tiers try an icon keyed by their sector and then a diamond.
        /// </summary>
        static Sprite FaceOf(TalentDefinition def)
        {
            var sprite = Integration.IconRegistry.Get(def.IconKey);
            if (sprite != null) return sprite;
            if (def.Tier != NodeTier.Mid) return UiSprites.Get("shield_wood0");

            var itemized = Integration.IconRegistry.Get("mid." + def.SectorId);
            return itemized != null ? itemized : UiFactory.GetDiamondSprite();
        }

        public void SetNodePosition(string id, Vector2 pos)
        {
            // Unknown ids are ignored.
            if (!_nodes.TryGetValue(id, out var n)) return;
            n.Rt.anchoredPosition = pos;
            // Layout edits land in batches; the rebuild is deferred to the next hit test so the per-frame
            // layout pass stays a field write per node.
            _hitsStale = true;
        }

        /// <summary>
        /// Returns the id of the node under a world point. Returns null when nothing is built or no
        /// node is hit.
        /// </summary>
        public string NodeAt(Vector3 world)
        {
            if (_root == null || _order.Count == 0)
                return null;

            // Moved into root-local space, where the grid stores each anchored position with half
            // the node size as its base radius.
            var p = (Vector2)_root.InverseTransformPoint(world);
            if (_hitsStale)
            {
                // The rebuild walks _order, so grid index i is _order[i], which the scale and
                // fronting callbacks depend on.
                _hits.Clear();
                foreach (var n in _order)
                    _hits.Add(n.Rt.anchoredPosition.x, n.Rt.anchoredPosition.y, n.Size * 0.5f);
                _hitsStale = false;
            }
            // Shifted by the root rect's centre so the point lines up with the anchored positions
            // stored in the grid.
            p -= _root.rect.center;
            // Hits take each node's current scale into account; nodes held in front win.
            int i = _hits.Find(p.x, p.y, _scaleOf, _heldInFront);
            return i < 0 ? null : _order[i].Id;
        }

        /// <summary>
        /// Binds the state and restyles every node from it. A null state only unbinds, leaving the
        /// current look on screen.
        /// </summary>
        public void UpdateVisuals(TalentTreeState state)
        {
            _state = state;
            if (state == null)
                return;

            foreach (var n in _nodes.Values)
            {
                // The preview mark is re-read as well, since it depends on the learned and
                // effective ranks in the state.
                n.Look = state[n.Id].Look;
                n.Preview = PreviewMarkFor(n.Id);
                Redraw(n);
            }
        }

        /// <summary>
        /// Starts or replaces a build preview, and null ranks end it. The ranks and keep list are
        /// copied, so later changes to the caller's collections have no effect until the next call.
        /// </summary>
        public void SetBuildPreview(IReadOnlyDictionary<string, int> buildRanks,
            IReadOnlyCollection<string> keepLearned = null)
        {
            if (buildRanks == null)
            {
                ClearBuildPreview();
                return;
            }

            _previewRanks = new Dictionary<string, int>(StringComparer.Ordinal);
            foreach (var pair in buildRanks)
                _previewRanks[pair.Key] = pair.Value;
            _previewKeep = new HashSet<string>(keepLearned ?? Array.Empty<string>(), StringComparer.Ordinal);

            foreach (var n in _nodes.Values)
            {
                n.Preview = PreviewMarkFor(n.Id);
                Redraw(n);
            }
        }

        public void ClearBuildPreview()
        {
            // Returns at once when no preview is active.
            if (_previewRanks == null)
                return;

            _previewRanks = null;
            _previewKeep = null;
            foreach (var n in _nodes.Values)
            {
                if (n.Preview == BuildPreviewMark.None && _marked) continue;
                n.Preview = BuildPreviewMark.None;
                Redraw(n);
            }
        }

        /// <summary>
        /// While a search is on, InFocus fades every unmarked node. Null or empty ids therefore
        /// fade the whole tree.
        /// </summary>
        public void SetSearchMark(IReadOnlyCollection<string> ids)
        {
            var set = new HashSet<string>(ids ?? Array.Empty<string>(), StringComparer.Ordinal);
            _marked = true;
            foreach (var n in _nodes.Values)
            {
                n.Mark = set.Contains(n.Id) ? _theme.SearchMarkColor : (Color?)null;
                Redraw(n);
            }
        }

        public void ClearSearchMark()
        {
            // Returns at once when no search is active.
            if (!_marked) return;
            _marked = false;
            foreach (var n in _nodes.Values)
            {
                if (!n.Mark.HasValue && n.Inspected) continue;
                n.Mark = null;
                Redraw(n);
            }
        }

        /// <summary>
        /// Ids missing from the preview count as a desired rank of 0. Without bound state, the node
        /// reads as default: no learned and no effective ranks.
        /// </summary>
        BuildPreviewMark PreviewMarkFor(string id)
        {
            if (_previewRanks == null) return BuildPreviewMark.None;
            _previewRanks.TryGetValue(id, out int desired);
            var state = _state == null ? default : _state[id];
            return BuildDiff.Mark(desired, state.Learned, state.Effective, _previewKeep.Contains(id));
        }

        /// <summary>
        /// Only ToLearn and Refund get a colour; every other mark adds no border.
        /// </summary>
        Color? PreviewColour(BuildPreviewMark mark)
        {
            switch (mark)
            {
                case BuildPreviewMark.ToLearn: return _theme.BuildPreviewColor;
                case BuildPreviewMark.Refund: return _theme.BuildLostColor;
                default: return null;
            }
        }

        /// <summary>
        /// Turning it on lifts the node to the front, scales it by the given factor and lights it.
        /// Turning it off restores the saved draw order and a scale of 1.
        /// </summary>
        public void SetHighlighted(string id, bool on, float scale)
        {
            if (!_nodes.TryGetValue(id, out var n))
                return;

            n.Highlight = on ? _theme.NodeHighlightColor : (Color?)null;
            n.HighlightScale = on ? scale : 1f;
            n.Inspected = on;
            if (on) BringToFront(n);
            else RestoreOrder(n);
            Redraw(n);
            Resize(n);
        }

        /// <summary>
        /// A route node only gets a border colour, with no scale, fronting or inspection.
        /// SetHighlighted or ClearAllHighlights replaces it.
        /// </summary>
        public void SetOnRoute(string id)
        {
            if (!_nodes.TryGetValue(id, out var n))
                return;
            n.Highlight = _theme.RouteColor;
            Redraw(n);
        }

        public void ClearAllHighlights()
        {
            foreach (var n in _nodes.Values)
            {
                // Nodes already in the default state are skipped, so they are not redrawn or
                // rescaled.
                if (!n.Highlight.HasValue && n.HighlightScale == 1f && n.SiblingIndex < 0 && !n.Inspected)
                    continue;
                n.Highlight = null;
                n.HighlightScale = 1f;
                n.Inspected = false;
                RestoreOrder(n);
                Redraw(n);
                Resize(n);
            }
        }

        /// <summary>
        /// Distance from the anchored origin; 0 for unknown ids.
        /// </summary>
        public float RadiusOf(string id) => _nodes.TryGetValue(id, out var n) ? n.Rt.anchoredPosition.magnitude : 0f;

        public bool IsKeystone(string id) => _nodes.TryGetValue(id, out var n) && n.Keystone;

        public void SetWaveLight(string id, float amount)
        {
            if (!_nodes.TryGetValue(id, out var n)) return;
            // Clamped to 0..1, and an unchanged value skips the redraw.
            amount = Mathf.Clamp01(amount);
            if (n.WaveLight == amount) return;
            n.WaveLight = amount;
            Redraw(n);
        }

        // The wave factor rides the node's animated scale: new targets ease in, fading targets ease back out.
        public void SetWavePop(string id, float factor)
        {
            // The factor is not clamped here; the animator clamps the combined scale.
            if (!_nodes.TryGetValue(id, out var n) || n.WavePop == factor) return;
            n.WavePop = factor;
            Resize(n);
        }

        void Redraw(NodeView n)
        {
            // A highlight beats a search mark, which beats the build preview.
            var preview = PreviewColour(n.Preview);
            var border = n.Highlight ?? n.Mark ?? preview;

            // Faded means neither inspected nor in focus. During a search, for example, an
            // unmarked, uninspected node is faded.
            bool faded = !n.Inspected && !InFocus(n);
            n.Shape.Look = n.Look;
            n.Shape.Lit = n.Inspected;
            n.Shape.Faded = faded;
            // With no border colour, white is used. The wave light then pulls it toward the wave
            // colour, so an amount of 0.5 lands halfway.
            n.Shape.BorderColor = Lit(border ?? Color.white, _theme.ApplyWaveLightColor, n.WaveLight);

            // When there is a preview colour, the external marks get it first and the search mark
            // second. Without one, the search mark goes first and the second is null.
            if (_marks != null) _marks.SetMark(n.Id, preview != null ? preview : n.Mark, preview == null ? null : n.Mark);

            if (n.Icon != null)
            {
                // The first redraw caches the coloured face, so greying always starts from the
                // original and a faded node can return to colour.
                if (n.IconSprite == null) n.IconSprite = n.Icon.sprite;
                var face = faded ? SpriteBaker.Grey(n.IconSprite) : n.IconSprite;
                // Assigned only on change, so the Image is not touched on every redraw.
                if (n.Icon.sprite != face) n.Icon.sprite = face;
                // An inspected node uses the unlocked icon colour; otherwise the colour follows
                // the look. The wave light then blends it toward the unlocked colour.
                n.Icon.color = Lit(n.Inspected ? _theme.NodeUnlockedIcon : IconColor(n.Look),
                    _theme.NodeUnlockedIcon, n.WaveLight);
            }
        }

        // A live search or a build preview decides what is in focus; with neither of them the whole tree
        // sits in its normal palette.
        bool InFocus(NodeView n)
        {
            // A search outranks the preview: only marked nodes are in focus. During a preview,
            // only nodes with a desired rank above 0 are in focus.
            if (_marked) return n.Mark.HasValue;
            if (_previewRanks != null) return _previewRanks.TryGetValue(n.Id, out int r) && r > 0;
            return true;
        }

        // A plan reads apart from what is already learned.
        Color IconColor(NodeLook look)
        {
            switch (look)
            {
                case NodeLook.Planned: return _theme.NodePlannedIcon;
                case NodeLook.Learned: return _theme.NodeUnlockedIcon;
                case NodeLook.Available: return _theme.NodeAvailableIcon;
                default: return _theme.NodeLockedIcon;
            }
        }

        /// <summary>
        /// An amount of zero or less returns the colour untouched.
        /// </summary>
        static Color Lit(Color c, Color light, float amount) => amount > 0f ? Color.Lerp(c, light, amount) : c;

        /// <summary>
        /// Highlight and wave scales multiply, e.g. 1.3 * 1.2 = 1.56, before the animator clamps
        /// the result.
        /// </summary>
        static void Resize(NodeView n) => n.Scale.SetTarget(n.HighlightScale * n.WavePop);

        // Push a node to the end of its sibling list so Unity draws (and walks hits) it last.
        static void BringToFront(NodeView n)
        {
            // The index is recorded only on the first promotion, so repeated calls keep the built
            // position.
            if (n.SiblingIndex < 0) n.SiblingIndex = n.Rt.GetSiblingIndex();
            n.Rt.SetAsLastSibling();
        }

        // Put it back where it was built. The index is clamped because the content may have shrunk meanwhile.
        static void RestoreOrder(NodeView n)
        {
            if (n.SiblingIndex < 0) return;
            var parent = n.Rt.parent;
            // For example, a saved index of 12 under a parent that now holds 8 children is
            // restored to 7.
            if (parent != null) n.Rt.SetSiblingIndex(Mathf.Clamp(n.SiblingIndex, 0, parent.childCount - 1));
            n.SiblingIndex = -1;
        }
    }
}
