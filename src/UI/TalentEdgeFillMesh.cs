using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    // Unlocked connections show their colour growing outward from the parent: a strip covering the
    // first part of the edge. Members grow it explicitly.
    internal sealed class TalentEdgeFillMesh : EdgeGraphic
    {
        /// <summary>
        /// _edges and _covered are parallel lists. Index i in one always matches index i in the
        /// other, so every add and remove touches both.
        /// </summary>
        private readonly List<TalentTreePathView.Edge> _edges = new List<TalentTreePathView.Edge>();
        private readonly List<float> _covered = new List<float>();
        // The colours of the fill only, core and side.
        private Color _core;
        private Color _side;

        internal override bool HasContent { get { return _edges.Count > 0; } }

        // The colours of the fill. Setting them redraws the fill.
        public void SetColours(Color core, Color side)
        {
            _core = core;
            _side = side;
            SetVerticesDirty();
        }

        // How far along the connection the fill reaches, zero to one.
        public void Set(TalentTreePathView.Edge edge, float covered)
        {
            covered = EdgeProfile.ClampFill(covered);
            int i = _edges.IndexOf(edge);
            if (i < 0)
            {
                _edges.Add(edge);
                _covered.Add(covered);
            }
            else
            {
                // A coverage that has not really changed returns before marking the mesh dirty, so
                // growing an edge repeatedly at the same value costs nothing.
                if (Mathf.Approximately(_covered[i], covered)) return;
                _covered[i] = covered;
            }
            SetVerticesDirty();
        }

        public void Remove(TalentTreePathView.Edge edge)
        {
            int i = _edges.IndexOf(edge);
            if (i < 0) return;
            _edges.RemoveAt(i);
            _covered.RemoveAt(i);
            SetVerticesDirty();
        }

        public void Clear()
        {
            if (_edges.Count == 0) return;
            _edges.Clear();
            _covered.Clear();
            SetVerticesDirty();
        }

        protected override void Populate(VertexHelper vh, EdgePen pen)
        {
            for (int e = 0; e < _edges.Count; e++)
            {
                TalentTreePathView.Edge edge = _edges[e];
                // An edge without points keeps its slot and coverage but draws nothing.
                if (edge.Points == null) continue;
                float covered = _covered[e];
                // With InnerAtEnd the fill grows from the last point backwards: covered 0.3 draws
                // 0.7 to 1 instead of 0 to 0.3.
                float from = edge.InnerAtEnd ? 1f - covered : 0f;
                float to = edge.InnerAtEnd ? 1f : covered;
                EdgeStrips.Part(vh, edge.Points, edge.Lengths, from, to, pen.Offsets, _core, _side, 1f);
            }
        }
    }
}
