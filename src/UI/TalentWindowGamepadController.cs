/*
 * Drives the talent map from a gamepad, one frame at a time through Tick. Tick gives up, and drops
 * any glide, when the gamepad is not the exclusive input, touch is active or the blocked callback
 * says so. Otherwise it moves the cursor, then pans, zooms and glides, in that order. A cursor
 * step picks a target id from the connection graph, a free fallback, the search marks or a rotated
 * sector position. It then focuses that id in the selection controller and stores it in _glideTo.
 * Glide eases the content toward the position that _centerTarget returns for that id, and a
 * right-stick pan cancels the glide.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// Gamepad navigation for the talent map. The left stick or d-pad steps from node to node, the bumpers
    /// jump between sectors, the right stick pans and the zoom buttons zoom; the camera glides over to the
    /// focused node. While search marks are active the stick steps between the marks only.
    /// </summary>
    internal sealed class TalentWindowGamepadController
    {
        /// <summary>
        /// A connected neighbour counts only if its unit direction has a dot of at least 0.26 with
        /// the stick, about 75° either side.
        /// </summary>
        private const float MinNeighbourDot = 0.26f;
        /// <summary>
        /// Width of the band in which two neighbours' dots count as the same direction, so that
        /// distance decides between them.
        /// </summary>
        private const float SameDirectionDot = 0.05f;
        /// <summary>
        /// The fallback and search-mark cone: a dot of 0.5 means at most 60° off the stick.
        /// </summary>
        private const float MinDirectionDot = 0.5f;
        /// <summary>
        /// Weights angle against distance in score = distance * (1 + 2 * (1 - dot)). Dead ahead at
        /// distance 100 scores 100, while a dot of 0.5 at distance 60 scores 120, so the
        /// straighter, farther node wins.
        /// </summary>
        private const float AnglePenalty = 2f;
        /// <summary>
        /// Minimum unscaled seconds between two accepted steps; presses arriving sooner are
        /// dropped, not queued.
        /// </summary>
        private const float MinStepInterval = 0.08f;
        /// <summary>
        /// Shared by the left-stick step and the right-stick pan.
        /// </summary>
        private const float StickDeadzone = 0.2f;

        private static TalentUiLayout Layout => TalentUiLayout.Default;

        private readonly TalentWindowView _view;
        private readonly IReadOnlyDictionary<string, RectTransform> _nodes;
        private readonly TalentWindowSelectionController _selection;
        private readonly Func<string, Vector2?> _centerTarget;
        private readonly Func<bool> _blocked;
        private readonly Func<bool> _cursorBlocked;
        /// <summary>
        /// Id the camera is gliding to; null means no glide. It is cleared by a pan, by losing
        /// gamepad input, by arrival or by a missing target.
        /// </summary>
        private string _glideTo;
        /// <summary>
        /// Unscaled time of the last accepted step; Reset sets it to 0 so the first step after
        /// opening is never throttled.
        /// </summary>
        private float _lastStepAt;

        public TalentWindowGamepadController(
            TalentWindowView view,
            IReadOnlyDictionary<string, RectTransform> nodes,
            TalentWindowSelectionController selection,
            Func<string, Vector2?> centerTarget,
            Func<bool> blocked,
            Func<bool> cursorBlocked)
        {
            _view = view;
            _nodes = nodes;
            _selection = selection;
            _centerTarget = centerTarget;
            _blocked = blocked;
            _cursorBlocked = cursorBlocked;
        }

        /// <summary>The ids of the current search matches; when non-empty, the stick steps between them.</summary>
        public Func<IReadOnlyCollection<string>> SearchMarks { get; set; }

        public void Reset()
        {
            _glideTo = null;
            _lastStepAt = 0f;
        }

        public void Tick()
        {
            // Dropping the glide here stops the camera from moving on its own once the player
            // switches to mouse or touch.
            if (!ZInput.IsExclusiveGamepadActive() || ZInput.IsTouchActive())
            {
                _glideTo = null;
                return;
            }

            if (_blocked())
            {
                _glideTo = null;
                return;
            }

            // Unlike the branches above, this return keeps _glideTo, so a glide resumes once the
            // view exists again.
            if (_view?.ContentRt == null || _nodes == null) return;

            // The cursor step may set _glideTo; Pan runs after it, so moving the right stick in
            // the same frame cancels that glide before Glide runs.
            if (!_cursorBlocked()) MoveCursor();
            Pan();
            Zoom();
            Glide();
        }

        private void MoveCursor()
        {
            // Only a pinned selection counts as the cursor; a hover preview that is not pinned
            // does not.
            string current = _selection.Pinned ? _selection.SelectedId : null;
            if (current == null || !_nodes.ContainsKey(current))
            {
                // With no usable cursor, the node nearest the viewport centre is focused. The same
                // frame still reads a direction from it.
                current = NearestTo(ViewCenter(), null);
                if (current == null) return;
                _selection.Focus(current);
            }

            Vector2 direction = ReadDirection();
            IReadOnlyCollection<string> marks = SearchMarks?.Invoke();

            // Bumpers jump a sector at a time.
            if (direction != Vector2.zero) FocusAndGlide(marks != null && marks.Count > 0 ? NextMarkInDirection(current, direction, marks) : NextInDirection(current, direction));
            else if (ZInput.GetButtonDown("JoyTabLeft")) FocusAndGlide(NextInSector(current, true));
            else if (ZInput.GetButtonDown("JoyTabRight")) FocusAndGlide(NextInSector(current, false));

            // Y removes one staged rank from the selected node. UnstageById returns early when the
            // id is null or empty.
            if (ZInput.GetButtonDown("JoyButtonY")) _selection.UnstageById(_selection.SelectedId);
        }

        private void FocusAndGlide(string id)
        {
            // A null id, meaning no candidate in that direction, gives no rumble and no focus
            // change.
            if (id == null) return;
            // A light buzz on every step along the tree.
            if (GamepadRumble.instance != null) GamepadRumble.instance.PlayGlobalSelectVibration();
            _selection.Focus(id);
            _glideTo = id;
        }

        private Vector2 ReadDirection()
        {
            Vector2 move = Vector2.zero;
            // The stick value is read only in a frame where one of its direction buttons went
            // down, so holding the stick does not repeat steps. Below the deadzone the d-pad takes
            // over; opposite presses cancel, and a diagonal becomes (1,1) before normalising.
            if (ZInput.GetButtonDown("JoyLStickLeft") || ZInput.GetButtonDown("JoyLStickRight") || ZInput.GetButtonDown("JoyLStickUp") || ZInput.GetButtonDown("JoyLStickDown")) move = ZInput.GetJoyLeftStick();
            if (move.magnitude < StickDeadzone)
            {
                move = Vector2.zero;
                if (ZInput.GetButtonDown("JoyDPadLeft")) move.x -= 1f;
                if (ZInput.GetButtonDown("JoyDPadRight")) move.x += 1f;
                if (ZInput.GetButtonDown("JoyDPadUp")) move.y += 1f;
                if (ZInput.GetButtonDown("JoyDPadDown")) move.y -= 1f;
            }

            if (move == Vector2.zero) return move;
            // A throttled press returns zero and leaves _lastStepAt unchanged, so the timer runs
            // from the last accepted step.
            if (Time.unscaledTime - _lastStepAt < MinStepInterval) return Vector2.zero;
            _lastStepAt = Time.unscaledTime;
            return move.normalized;
        }

        private string NextInDirection(string from, Vector2 direction)
        {
            // from is always a key of _nodes here: MoveCursor either checked it or took it from
            // NearestTo.
            Vector2 anchor = _nodes[from].anchoredPosition;

            // Graph neighbours first, so the walk follows the tree's connections.
            string best = null;
            float bestDot = 0f;
            float bestDistance = 0f;
            foreach (string id in TalentConnectionService.GetNeighbors(from))
            {
                if (!_nodes.TryGetValue(id, out RectTransform rt) || rt == null) continue;
                Vector2 d = rt.anchoredPosition - anchor;
                float distance = d.magnitude;
                // Coincident nodes are skipped so that d / distance never divides by zero.
                if (distance < 0.001f) continue;

                float dot = Vector2.Dot(d / distance, direction);
                if (dot < MinNeighbourDot) continue;
                // Say the best so far has dot 0.90 at distance 200. A rival with dot 0.93 at 120
                // wins as closer within the band, and one with dot 0.97 at 300 wins as clearly
                // better.
                if (best != null)
                {
                    // A clearly better alignment wins; within the same direction the closer one wins.
                    bool clearlyBetter = dot > bestDot + SameDirectionDot;
                    bool sameDirectionCloser = dot > bestDot - SameDirectionDot && distance < bestDistance;
                    if (!clearlyBetter && !sameDirectionCloser) continue;
                }

                best = id;
                bestDot = dot;
                bestDistance = distance;
            }

            if (best != null) return best;

            // No connected node that way: take any node roughly along the direction, weighing distance
            // against how far it is off the line.
            string fallback = null;
            float bestScore = float.MaxValue;
            foreach (var pair in _nodes)
            {
                if (pair.Key == from || pair.Value == null) continue;
                Vector2 d = pair.Value.anchoredPosition - anchor;
                float distance = d.magnitude;
                if (distance < 0.001f) continue;

                float dot = Vector2.Dot(d / distance, direction);
                if (dot < MinDirectionDot) continue;
                // Nodes behind the 60° cone never get here; among the rest the lowest score wins,
                // and ties keep the first one found.
                float score = distance * (1f + AnglePenalty * (1f - dot));
                if (score >= bestScore) continue;
                bestScore = score;
                fallback = pair.Key;
            }

            return fallback;
        }

        /// <summary>
        /// Steps between search marks only: a mark inside the stick's cone first, otherwise any mark ahead.
        /// </summary>
        private string NextMarkInDirection(string from, Vector2 direction, IReadOnlyCollection<string> marks)
        {
            Vector2 anchor = _nodes[from].anchoredPosition;
            // First pass: marks inside the 60° cone. Second pass: any mark with a dot above 0.01,
            // that is, ahead of the cursor. Marks missing from _nodes are skipped.
            foreach (float minDot in new[] { MinDirectionDot, 0.01f })
            {
                string best = null;
                float bestScore = float.MaxValue;
                foreach (string id in marks)
                {
                    if (id == from || !_nodes.TryGetValue(id, out RectTransform rt) || rt == null) continue;
                    Vector2 d = rt.anchoredPosition - anchor;
                    float distance = d.magnitude;
                    if (distance < 0.001f) continue;

                    float dot = Vector2.Dot(d / distance, direction);
                    if (dot < minDot) continue;
                    float score = distance * (1f + AnglePenalty * (1f - dot));
                    if (score >= bestScore) continue;
                    bestScore = score;
                    best = id;
                }

                if (best != null) return best;
            }

            return null;
        }

        /// <summary>
        /// The matching node in the neighbouring sector: the current node's position rotated by the angle
        /// between the two sectors' centroids, then the nearest node of that sector to it.
        /// </summary>
        private string NextInSector(string from, bool counterClockwise)
        {
            if (!TalentRegistry.TryGet(from, out TalentDefinition def)) return null;

            List<KeyValuePair<string, float>> ordered = SectorAngles();
            int index = ordered.FindIndex(s => s.Key == def.SectorId);
            // Returns null when the node's sector has no placed nodes or there are fewer than two
            // sectors.
            if (index < 0 || ordered.Count < 2) return null;

            // The list is sorted by ascending angle, so counter-clockwise takes the next entry and
            // clockwise the previous one, both wrapping. With three sectors at index 0, clockwise
            // gives (0 + 2) % 3 = 2.
            KeyValuePair<string, float> next = ordered[(index + (counterClockwise ? 1 : ordered.Count - 1)) % ordered.Count];
            // DeltaAngle gives the shortest signed turn: from 170° to -170° it is 20°, not -340°.
            float turn = Mathf.DeltaAngle(ordered[index].Value, next.Value);
            // Rotates about the content origin, the point the sector angles are measured from.
            Vector2 target = Quaternion.Euler(0f, 0f, turn) * _nodes[from].anchoredPosition;
            return NearestTo(target, next.Key);
        }

        private List<KeyValuePair<string, float>> SectorAngles()
        {
            // Summed positions point the same way as the centroid, so Atan2 needs no division by
            // the count.
            var radii = new Dictionary<string, Vector2>();
            foreach (var pair in _nodes)
            {
                if (pair.Value == null || !TalentRegistry.TryGet(pair.Key, out TalentDefinition def)) continue;
                radii.TryGetValue(def.SectorId, out Vector2 sum);
                radii[def.SectorId] = sum + pair.Value.anchoredPosition;
            }

            var ordered = new List<KeyValuePair<string, float>>(radii.Count);
            foreach (var sector in radii) ordered.Add(new KeyValuePair<string, float>(sector.Key, Mathf.Atan2(sector.Value.y, sector.Value.x) * Mathf.Rad2Deg));
            // Atan2 yields (-180°, 180°], so the list runs once around the circle from its first
            // sector.
            ordered.Sort((a, b) => a.Value.CompareTo(b.Value));
            return ordered;
        }

        /// <summary>
        /// A null sectorId searches every node. Squared distances suffice for comparing, and ties
        /// keep the first node found.
        /// </summary>
        private string NearestTo(Vector2 position, string sectorId)
        {
            string best = null;
            float bestDistance = float.MaxValue;
            foreach (var pair in _nodes)
            {
                if (pair.Value == null) continue;
                if (sectorId != null && (!TalentRegistry.TryGet(pair.Key, out TalentDefinition def) || def.SectorId != sectorId)) continue;
                float d = (pair.Value.anchoredPosition - position).sqrMagnitude;
                if (d >= bestDistance) continue;
                bestDistance = d;
                best = pair.Key;
            }
            return best;
        }

        private Vector2 ViewCenter()
        {
            // The map point under the viewport's centre, in its own space.
            float scale = _view.ContentRt.localScale.x;
            // Negating the content offset and dividing by its scale maps back into map space: an
            // offset of (-200, 100) at scale 2 gives (100, -50). A scale of zero or below falls
            // back to the origin.
            return scale > 0f ? -_view.ContentRt.anchoredPosition / scale : Vector2.zero;
        }

        private void Pan()
        {
            // The left stick walks the tree; the right stick pans.
            Vector2 input = ZInput.GetJoyRightStick();
            if (input.magnitude < StickDeadzone) return;
            _glideTo = null;
            // The speed is per second of unscaled time, so panning keeps working while game time
            // is paused.
            _view.ContentRt.anchoredPosition -= input * (Layout.GamepadPanSpeed * Time.unscaledDeltaTime);
            // Without this the ScrollRect's inertia would keep drifting the map after the stick is
            // released.
            StopInertia();
        }

        private void Zoom()
        {
            if (_view.Zoom == null) return;

            // Holding both zoom buttons cancels out to no zoom.
            float dir = (ZInput.GetButton("JoyMapZoomIn") ? 1f : 0f) - (ZInput.GetButton("JoyMapZoomOut") ? 1f : 0f);
            if (dir == 0f) return;

            // Raising the per-step factor to steps per second times dt makes the total zoom
            // independent of frame rate. With a factor of 0.1 at 4 steps per second, half a second
            // gives 1.1² = 1.21 whatever the frame split.
            _view.Zoom.ZoomAtCenter(Mathf.Pow(1f + _view.Zoom.ZoomFactorPerStep, dir * Layout.GamepadZoomStepsPerSecond * Time.unscaledDeltaTime));
        }

        private void Glide()
        {
            if (_glideTo == null) return;
            // A null target, such as a node that can no longer be centred, ends the glide instead
            // of retrying.
            Vector2? target = _centerTarget(_glideTo);
            if (target == null)
            {
                _glideTo = null;
                return;
            }

            Vector2 current = _view.ContentRt.anchoredPosition;
            // The fraction 1 - exp(-k·dt) closes the same share of the gap per second at any frame
            // rate. With k = 10 and dt = 0.016, about 15% of the remaining distance is covered
            // this frame.
            Vector2 next = Vector2.Lerp(current, target.Value, 1f - Mathf.Exp(-Layout.GamepadGlideSpeed * Time.unscaledDeltaTime));
            // Within 0.5 units (squared 0.25) the content snaps onto the target and the glide
            // ends, since exponential easing never arrives on its own.
            if ((target.Value - next).sqrMagnitude < 0.25f)
            {
                next = target.Value;
                _glideTo = null;
            }

            _view.ContentRt.anchoredPosition = next;
            StopInertia();
        }

        private void StopInertia()
        {
            if (_view.ScrollRect != null) _view.ScrollRect.velocity = Vector2.zero;
        }
    }
}
