/*
 * Draws the connection lines between talent nodes and restyles them as the tree state changes.
 * Build turns each TalentRank connection into a sampled curve and groups the curves into one mesh
 * per sector, plus one shared mesh for lines that cross sectors. UpdateVisuals picks a look for
 * each edge from node state, the current route, the build preview and search focus, and only
 * dirties meshes whose edges changed. The learning animation gets edges through CollectLearning.
 * It then drives a fill layer and samples positions by edge index, so those indices hold only
 * until the next Build.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    internal sealed class TalentTreePathView : ILearnWavePaths
    {
        private readonly RectTransform _root;
        private readonly TalentUiLayout _layout;
        /// <summary>
        /// Indexed by (int)EdgeLook, so EdgeLook values must run from zero with no gaps.
        /// </summary>
        private readonly EdgeStyle[] _styles;
        private readonly EdgeStyle[] _fadedStyles;
        private bool _searching;

        private readonly List<Edge> _edges = new List<Edge>();
        private readonly List<GameObject> _made = new List<GameObject>();
        private readonly HashSet<string> _routeEdges = new HashSet<string>(StringComparer.Ordinal);
        private readonly HashSet<string> _previewIds = new HashSet<string>(StringComparer.Ordinal);
        private TalentEdgeFillMesh _fill;
        private TalentTreeState _state;

        /// <summary>
        /// The theme is only read here to precompute both style tables and is not kept.
        /// </summary>
        public TalentTreePathView(RectTransform root, TalentUiLayout layout, TalentUiTheme theme)
        {
            if (root == null) throw new ArgumentNullException("root");
            _root = root;
            _layout = layout ?? throw new ArgumentNullException("layout");
            if (theme == null) throw new ArgumentNullException("theme");
            _styles = StylesFrom(theme);
            _fadedStyles = FadedFrom(_styles, theme);
        }

        /// <summary>
        /// Learned and Planned edges keep EdgeFadedStateSaturation of their colour and use
        /// EdgeFadedStateAlpha. Every other look is fully desaturated and uses EdgeFadedAlpha.
        /// Dashing is copied, and the last two arguments match the Locked and Available styles.
        /// </summary>
        private static EdgeStyle[] FadedFrom(EdgeStyle[] styles, TalentUiTheme t)
        {
            EdgeStyle[] f = new EdgeStyle[styles.Length];
            for (int i = 0; i < styles.Length; i++)
            {
                EdgeLook look = (EdgeLook)i;
                bool hero = look == EdgeLook.Learned || look == EdgeLook.Planned;
                float sat = hero ? t.EdgeFadedStateSaturation : 0f;
                float alpha = hero ? t.EdgeFadedStateAlpha : t.EdgeFadedAlpha;
                f[i] = new EdgeStyle(Fade(styles[i].Core, sat, alpha),
                    Fade(styles[i].Side, sat, alpha), styles[i].Dashed, true, 0);
            }
            return f;
        }

        /// <summary>
        /// A saturation of 0 gives the desaturated colour and 1 the original. Alpha scales the
        /// original alpha, so alpha 0.5 on a colour with a of 0.8 gives 0.4.
        /// </summary>
        private static Color Fade(Color c, float saturation, float alpha)
        {
            Color neutral = SpriteBaker.Desaturate(c);
            Color toned = Color.Lerp(neutral, c, saturation);
            return new Color(toned.r, toned.g, toned.b, c.a * alpha);
        }

        /// <summary>
        /// Every EdgeLook member needs a slot set here, because FadedFrom reads each slot of the
        /// array.
        /// </summary>
        private static EdgeStyle[] StylesFrom(TalentUiTheme t)
        {
            EdgeStyle[] s = new EdgeStyle[System.Enum.GetValues(typeof(EdgeLook)).Length];
            s[(int)EdgeLook.Locked] = new EdgeStyle(t.EdgeLocked, t.EdgeLockedSide, false, true, 0);
            s[(int)EdgeLook.Available] = new EdgeStyle(t.EdgeAvailable, t.EdgeAvailableSide, false, true, 0);
            s[(int)EdgeLook.Planned] = new EdgeStyle(t.EdgePlanned, t.EdgePlannedSide, false, false, 1);
            s[(int)EdgeLook.Learned] = new EdgeStyle(t.EdgeLearned, t.EdgeLearnedSide, false, false, 1);
            s[(int)EdgeLook.Route] = new EdgeStyle(t.RouteColor, t.EdgeRouteSide, false, false, 2);
            s[(int)EdgeLook.RouteDash] = new EdgeStyle(t.RouteColor, t.EdgeRouteSide, true, false, 2);
            s[(int)EdgeLook.BuildPreview] = new EdgeStyle(t.BuildPreviewColor, t.EdgeRouteSide, false, false, 2);
            s[(int)EdgeLook.BuildPreviewDash] = new EdgeStyle(t.BuildPreviewColor, t.EdgeRouteSide, true, false, 2);
            s[(int)EdgeLook.Lost] = new EdgeStyle(t.BuildLostColor, t.EdgeLostSide, true, false, 2);
            return s;
        }

        /// <summary>
        /// Rebuilds from scratch: destroys the objects from the previous build and forgets the
        /// route, preview and state. Callers must set these again and call UpdateVisuals after a
        /// rebuild.
        /// </summary>
        public void Build(IEnumerable<TalentDefinition> defs, IReadOnlyDictionary<string, RectTransform> nodes)
        {
            foreach (GameObject g in _made) if (g != null) UnityEngine.Object.Destroy(g);
            _made.Clear();
            _edges.Clear();
            _routeEdges.Clear();
            _previewIds.Clear();
            _state = null;
            if (defs == null || nodes == null) return;

            List<EdgeGraphic> meshes = new List<EdgeGraphic>();
            Dictionary<string, TalentEdgeMesh> bySector = new Dictionary<string, TalentEdgeMesh>(StringComparer.Ordinal);
            TalentEdgeMesh bridgeMesh = null;
            HashSet<string> seen = new HashSet<string>(StringComparer.Ordinal);
            foreach (TalentDefinition def in defs)
            {
                RectTransform childRect;
                // A talent is skipped if it has no connections or no on-screen node. A parent is
                // skipped if it has no node or is not in the registry.
                if (def.ConnectionRoot == null || !nodes.TryGetValue(def.Id, out childRect) || childRect == null)
                    continue;
                foreach (ConnectionAtom atom in def.ConnectionRoot.EnumerateAtoms())
                {
                    if (atom.Kind != ConnectionKind.TalentRank) continue;
                    RectTransform parentRect;
                    if (!nodes.TryGetValue(atom.TalentId, out parentRect) || parentRect == null) continue;
                    TalentDefinition parentDef;
                    if (!TalentRegistry.TryGet(atom.TalentId, out parentDef)) continue;
                    string key = EdgeLookRules.Key(def.Id, atom.TalentId);
                    // Several atoms can name the same parent, and this makes each child and parent
                    // pair produce one edge.
                    if (!seen.Add(key)) continue;

                    TalentEdgeMesh mesh;
                    if (parentDef.SectorId != def.SectorId)
                    {
                        if (bridgeMesh == null) { bridgeMesh = MakeMesh("Edges_Bridges", meshes); }
                        mesh = bridgeMesh;
                    }
                    else if (!bySector.TryGetValue(def.SectorId, out mesh))
                        bySector[def.SectorId] = mesh = MakeMesh("Edges_" + def.SectorId, meshes);

                    Edge edge = new Edge { FromId = atom.TalentId, ToId = def.Id, Key = key, Mesh = mesh };
                    Shape(edge, parentRect.anchoredPosition, childRect.anchoredPosition);
                    _edges.Add(edge);
                    mesh.Edges.Add(edge);
                }
            }
            // Moving the bridge mesh last among its siblings draws cross-sector lines over the
            // per-sector meshes.
            if (bridgeMesh != null) bridgeMesh.transform.SetAsLastSibling();

            // The fill layer is created after all edge meshes and takes the Learned colours.
            _fill = Made(UiFactory.CreateLayer<TalentEdgeFillMesh>("Edges_LearnFill", _root));
            _fill.Init(_layout);
            _fill.SetColours(_styles[(int)EdgeLook.Learned].Core, _styles[(int)EdgeLook.Learned].Side);
            meshes.Add(_fill);

            // The existing watcher on the root is reused, so repeated builds do not stack
            // components.
            TalentEdgeZoomWatcher w = _root.gameObject.GetComponent<TalentEdgeZoomWatcher>();
            if (w == null) w = _root.gameObject.AddComponent<TalentEdgeZoomWatcher>();
            w.Init(meshes, _layout.EdgeRebuildZoomStep);
        }

        private TalentEdgeMesh MakeMesh(string name, List<EdgeGraphic> meshes)
        {
            TalentEdgeMesh mesh = Made(UiFactory.CreateLayer<TalentEdgeMesh>(name, _root));
            mesh.Init(_layout);
            meshes.Add(mesh);
            return mesh;
        }

        private T Made<T>(T graphic) where T : Component
        {
            _made.Add(graphic.gameObject);
            return graphic;
        }

        /// <summary>
        /// Samples the curve from parent a to child b into seg+1 points and stores cumulative
        /// lengths in Lengths. Lengths[0] is 0 and the last entry is the total length.
        /// </summary>
        private void Shape(Edge e, Vector2 a, Vector2 b)
        {
            int seg = PolarEdge.Segments(a.x, a.y, b.x, b.y,
                _layout.EdgeTolerance, _layout.EdgeMaxSegments);
            Vector2[] points = new Vector2[seg + 1];
            float[] lengths = new float[seg + 1];
            for (int i = 0; i <= seg; i++)
            {
                (float x, float y) = PolarEdge.Point(a.x, a.y, b.x, b.y, i / (float)seg);
                points[i] = new Vector2(x, y);
                if (i > 0) lengths[i] = lengths[i - 1] + (points[i] - points[i - 1]).magnitude;
            }
            e.Points = points;
            e.Lengths = lengths;
            // InnerAtEnd is set when the child end lies nearer the origin than the parent end.
            // CollectLearning and PointAt use it to measure progress from the inner end.
            e.InnerAtEnd = points[seg].sqrMagnitude < points[0].sqrMagnitude;
        }

        /// <summary>
        /// The state is stored even when it is null, so later SetRoute, preview or search calls
        /// restyle with the last state given.
        /// </summary>
        public void UpdateVisuals(TalentTreeState state)
        {
            _state = state;
            if (state == null) return;
            bool building = _previewIds.Count > 0;
            foreach (Edge edge in _edges)
            {
                bool inRoute = _routeEdges.Contains(edge.Key);
                // An edge counts as previewed only when both of its endpoints are in the preview
                // set.
                bool inPreview = _previewIds.Contains(edge.FromId) && _previewIds.Contains(edge.ToId);
                EdgeLook look = EdgeLookRules.For(state[edge.FromId], state[edge.ToId], inRoute, inPreview, state.Passed(edge.Key), building);
                bool faded = EdgeLookRules.Faded(_searching, building, inRoute, inPreview, look == EdgeLook.Lost);
                // Unchanged edges are skipped, so only meshes with a changed edge rebuild their
                // vertices.
                if (edge.Styled && edge.Look == look && edge.Faded == faded) continue;

                edge.Styled = true;
                edge.Look = look;
                edge.Faded = faded;
                edge.Style = faded ? _fadedStyles[(int)look] : _styles[(int)look];
                edge.Mesh.SetVerticesDirty();
            }
        }

        /// <summary>
        /// Consecutive ids become edge keys: ["a","b","c"] yields Key(a,b) and Key(b,c). A route
        /// with fewer than two ids marks no edges.
        /// </summary>
        public void SetRoute(IReadOnlyList<string> route)
        {
            _routeEdges.Clear();
            if (route != null)
                for (int i = 1; i < route.Count; i++) _routeEdges.Add(EdgeLookRules.Key(route[i - 1], route[i]));
            UpdateVisuals(_state);
        }

        public void SetBuildPreview(IReadOnlyCollection<string> ids)
        {
            _previewIds.Clear();
            if (ids != null) _previewIds.UnionWith(ids);
            UpdateVisuals(_state);
        }

        public void ClearBuildPreview() => SetBuildPreview(null);

        /// <summary>
        /// Returns early when the value is unchanged, so repeated calls cost no restyle.
        /// </summary>
        public void SetSearchFocus(bool on)
        {
            if (_searching == on) return;
            _searching = on;
            UpdateVisuals(_state);
        }

        /// <summary>
        /// Picks edges that touch at least one newly learned id and have both ends learned. For
        /// each one it lists, from the inner end outward, every sample's distance from the origin
        /// and the curve length covered so far. Example: with Lengths [0,3,5] and InnerAtEnd set,
        /// samples 2,1,0 give cover 0,2,5.
        /// </summary>
        public void CollectLearning(ISet<string> newIds, Func<string, bool> learned,
            List<LearningPath> into)
        {
            for (int i = 0; i < _edges.Count; i++)
            {
                Edge e = _edges[i];
                if (!newIds.Contains(e.FromId) && !newIds.Contains(e.ToId)) continue;
                if (!learned(e.FromId) || !learned(e.ToId)) continue;

                int count = e.Points.Length;
                float total = e.Lengths[count - 1];
                float[] dists = new float[count];
                float[] cover = new float[count];
                for (int k = 0; k < count; k++)
                {
                    int src = e.InnerAtEnd ? count - 1 - k : k;
                    dists[k] = e.Points[src].magnitude;
                    cover[k] = e.InnerAtEnd ? total - e.Lengths[src] : e.Lengths[src];
                }
                // The path id is the index in _edges that SetFill, EndFill and PointAt expect.
                into.Add(new LearningPath(i, e.Key, dists, cover));
            }
        }

        public void SetFill(int path, float covered) => _fill.Set(_edges[path], covered);
        public void EndFill(int path) => _fill.Remove(_edges[path]);
        public void ClearFills() { if (_fill != null) _fill.Clear(); }

        /// <summary>
        /// covered is a fraction from the inner end, clamped to 0–1, and is turned into a distance
        /// from Points[0]. Example: with Lengths [0,3,5], InnerAtEnd set and covered 0.2, at is 4.
        /// The segment running from 3 to 5 is chosen, and the result is its midpoint.
        /// </summary>
        public Vector2 PointAt(int path, float covered)
        {
            Edge e = _edges[path];
            Vector2[] points = e.Points;
            float at = e.Lengths[points.Length - 1] * Mathf.Clamp01(e.InnerAtEnd ? 1f - covered : covered);
            for (int i = 1; i < points.Length; i++)
            {
                float segment = e.Lengths[i] - e.Lengths[i - 1];
                // Zero-length segments are skipped to avoid dividing by zero.
                if (e.Lengths[i] >= at && segment > 0f)
                    return Vector2.Lerp(points[i - 1], points[i], (at - e.Lengths[i - 1]) / segment);
            }
            return points[points.Length - 1];
        }

        /// <summary>
        /// A mutable record for each edge. Styled stays false until UpdateVisuals first assigns a
        /// look.
        /// </summary>
        internal sealed class Edge
        {
            public string FromId;
            public string ToId;
            public string Key;
            public TalentEdgeMesh Mesh;
            public Vector2[] Points;
            public float[] Lengths;
            public bool InnerAtEnd;
            public bool Styled;
            public EdgeLook Look;
            public EdgeStyle Style;
            public bool Faded;
        }
    }
}
