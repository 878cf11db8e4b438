using System.Collections.Generic;
using UnityEngine;

namespace UI
{
    // Redraws the wires when the tree gets bigger or smaller on screen, once the scale has moved
    // by more than the given step from the scale a graphic was last built at.
    internal sealed class TalentEdgeZoomWatcher : MonoBehaviour
    {
        private readonly List<EdgeGraphic> _graphics = new List<EdgeGraphic>();
        private float _step;
        /// <summary>
        /// Zero means not yet checked, so the first LateUpdate always goes on to the graphics.
        /// </summary>
        private float _checked;

        public void Init(IEnumerable<EdgeGraphic> graphics, float step)
        {
            _graphics.Clear();
            _graphics.AddRange(graphics);
            _step = step;
            _checked = 0f;
        }

        private void LateUpdate()
        {
            if (_graphics.Count == 0 || _graphics[0] == null) return;
            // The first graphic's scale stands in for all of them.
            float scale = _graphics[0].PixelsPerUnit();
            // Once the scale is within the step it was last checked at, this is all that runs.
            if (_checked > 0f && Mathf.Abs(scale / _checked - 1f) < _step) return;
            _checked = scale;
            foreach (EdgeGraphic g in _graphics)
            {
                if (g == null || !g.HasContent) continue;
                // A graphic already built within the step of this scale keeps its mesh.
                if (Mathf.Abs(scale / Mathf.Max(g.BuiltPixelsPerUnit, 1e-6f) - 1f) < _step) continue;
                g.SetVerticesDirty();
            }
        }
    }
}
