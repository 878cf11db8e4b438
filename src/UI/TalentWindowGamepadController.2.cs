namespace UI;
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;

/// <summary>
///     Gamepad navigation for the talent window. The neighbour graph comes from
///     <see cref="TalentConnectionService" /> — the same definition data that draws the lines
///     between nodes, so what you can see is what you can reach. Auto-repeat is deliberately
///     left off for steps: each stop is the focus of the talent tooltip, and a held repeat
///     would mean reading through the middle ones.
/// </summary>
internal sealed class TalentWindowGamepadController
{
    /// <summary>Minimum cosine between stick direction and a neighbour direction.</summary>
    private const float MinNeighbourDot = 0.26f;

    /// <summary>Dot-product band counted as the same direction, resolved by distance.</summary>
    private const float SameDirectionDot = 0.05f;

    /// <summary>Minimum cosine in the no-neighbour fallback.</summary>
    private const float MinDirectionDot = 0.50f;

    /// <summary>Angle penalty folded into the fallback distance comparison.</summary>
    private const float AnglePenalty = 2.0f;

    /// <summary>Minimum seconds between two steps.</summary>
    private const float MinStepInterval = 0.08f;

    /// <summary>Stick magnitude required to count as a direction or a pan.</summary>
    private const float StickDeadzone = 0.2f;

    /// <summary>
    /// Given a node id, returns the content position that centres that node, or null when it can't,
    /// which ends the glide.
    /// </summary>
    private readonly Func<string, Vector2?> _centerTarget;
    private readonly Func<bool> _blocked;

    /// <summary>Id the content is gliding towards, or null when there is nothing in flight.</summary>
    private string _glideTo;

    private readonly Dictionary<string, RectTransform> _nodes;
    private readonly TalentWindowSelectionController _selection;
    private readonly TalentWindowView            _view;
    private float                                _lastStepAt;

    private static TalentUiLayout Layout => TalentUiLayout.Default;

    public TalentWindowGamepadController(TalentWindowView view,
        Dictionary<string, RectTransform> nodes,
        TalentWindowSelectionController selection,
        Func<string, Vector2?>           centerTarget,
        Func<bool>                       blocked)
    {
        _view         = view;
        _nodes        = nodes;
        _selection    = selection;
        _centerTarget = centerTarget;
        _blocked      = blocked;
    }

    /// <summary>Drops glide and step state; call on Show.</summary>
    public void Reset()
    {
        _glideTo   = null;
        _lastStepAt = 0f;
    }

    public void Tick()
    {
        // Leaving gamepad mode or being blocked drops any glide, so control isn't fought over when
        // the pad comes back.
        if (!ZInput.IsExclusiveGamepadActive() || ZInput.IsTouchActive()
         || _blocked()) { _glideTo = null; return; }

        if (_view?.ContentRt == null || _nodes == null) return;

        // Only a pinned selection counts as focus; a plain hover candidate is ignored.
        string cur = _selection.Pinned ? _selection.SelectedId : null;
        if (cur == null || !_nodes.ContainsKey(cur))
        {
            // No usable focus: fall back to whatever sits closest to the middle of the view.
            cur = NearestTo(ViewCenter(), null);
            if (cur == null) return;
            // Focusing here pins the fallback node, so the next tick steps from it instead of
            // searching again.
            _selection.Focus(cur);
        }

        Vector2 dir = ReadDirection();
        if (dir != Vector2.zero) FocusAndGlide(NextInDirection(cur, dir));
        else if (ZInput.GetButtonDown("JoyTabLeft")) FocusAndGlide(NextInSector(cur, true));
        else if (ZInput.GetButtonDown("JoyTabRight")) FocusAndGlide(NextInSector(cur, false));

        // Y unstages the focused node. SelectedId may be null if the focus could not pin, and
        // UnstageById returns early on null.
        if (ZInput.GetButtonDown("JoyButtonY")) _selection.UnstageById(_selection.SelectedId);

        // Pan runs after the step so that right-stick input in the same frame cancels the glide
        // the step just started.
        Pan();
        Zoom();
        Glide();
    }

    private void FocusAndGlide(string id)
    {
        if (id == null) return;
        if (GamepadRumble.instance != null) GamepadRumble.instance.PlayGlobalSelectVibration();
        _selection.Focus(id);
        _glideTo = id;
    }

    // ────────── steps ──────────

    private Vector2 ReadDirection()
    {
        var dir = Vector2.zero;

        // The stick is only sampled on the frame a stick direction is first pressed, so holding it
        // never repeats a step.
        if (ZInput.GetButtonDown("JoyLStickLeft") || ZInput.GetButtonDown("JoyLStickRight") ||
            ZInput.GetButtonDown("JoyLStickUp")   || ZInput.GetButtonDown("JoyLStickDown"))
            dir = ZInput.GetJoyLeftStick();

        // A weak stick reading gives way to the D-pad. Pressing two D-pad buttons gives a
        // diagonal, and opposite ones cancel to zero.
        if (dir.magnitude < StickDeadzone)
        {
            dir = Vector2.zero;
            if (ZInput.GetButtonDown("JoyDPadLeft"))  dir.x -= 1f;
            if (ZInput.GetButtonDown("JoyDPadRight")) dir.x += 1f;
            if (ZInput.GetButtonDown("JoyDPadUp"))    dir.y += 1f;
            if (ZInput.GetButtonDown("JoyDPadDown"))  dir.y -= 1f;
        }

        if (dir == Vector2.zero)              return dir;
        // A rejected step does not refresh _lastStepAt, so one quick extra press can't push the
        // window out.
        if (Time.unscaledTime - _lastStepAt < MinStepInterval) return Vector2.zero;
        _lastStepAt = Time.unscaledTime;

        return dir.normalized;
    }

    /// <summary>
    ///     The stick follows an actual line when one points that way; the nearest-node fallback
    ///     only matters when no line points in the requested direction.
    /// </summary>
    private string NextInDirection(string from, Vector2 direction)
    {
        Vector2 fromPos = _nodes[from].anchoredPosition;
        string best = null;
        float bestDot = 0f, bestDist = 0f;

        foreach (string id in TalentConnectionService.GetNeighbors(from))
        {
            if (!_nodes.TryGetValue(id, out RectTransform rt) || rt == null) continue;

            Vector2 delta = rt.anchoredPosition - fromPos;
            float   dist  = delta.magnitude;
            if (dist < 0.001f) continue;

            // A cosine of 0.26 allows neighbours up to about 75° off the stick direction.
            float dot = Vector2.Dot(delta / dist, direction);
            if (dot < MinNeighbourDot) continue;

            if (best != null)
            {
                // Within ±0.05 of the best cosine, two candidates count as the same direction and
                // the nearer one wins. Otherwise the better-aligned one wins. The result can
                // depend on the order of the neighbours.
                bool aligned    = dot > bestDot + SameDirectionDot;
                bool nearerCone = dot > bestDot - SameDirectionDot && dist < bestDist;
                if (!aligned && !nearerCone) continue;
            }

            best = id;
            bestDot = dot;
            bestDist = dist;
        }

        // The fallback below only runs when no linked neighbour lies inside the 75° cone.
        if (best != null) return best;

        string near = null;
        float nearCost = float.MaxValue;
        foreach (KeyValuePair<string, RectTransform> kv in _nodes)
        {
            if (kv.Key == from || kv.Value == null) continue;
            Vector2 delta = kv.Value.anchoredPosition - fromPos;
            float   dist  = delta.magnitude;
            if (dist < 0.001f) continue;
            float dot = Vector2.Dot(delta / dist, direction);
            // The fallback cone is tighter, about 60°.
            if (dot < MinDirectionDot) continue;
            // Example: at distance 100, a node dead ahead costs 100, and one at cosine 0.5 costs
            // 100·(1+2·0.5)=200. An off-angle node has to be under half as far to win.
            float cost = dist * (1f + AnglePenalty * (1f - dot));
            if (cost >= nearCost) continue;
            nearCost = cost;
            near = kv.Key;
        }

        return near;
    }

    /// <summary>
    ///     Moving to the next occupied sector rotates the current position by the angle between
    ///     the sectors, so the destination sits at an equivalent place on its own ring.
    /// </summary>
    private string NextInSector(string from, bool counterClockwise)
    {
        if (!TalentRegistry.TryGet(from, out TalentDefinition def)) return null;

        List<KeyValuePair<string, float>> sectors = SectorAngles();
        int idx = sectors.FindIndex(s => s.Key == def.SectorId);
        // With fewer than two occupied sectors there is nowhere to jump to.
        if (idx < 0 || sectors.Count < 2) return null;

        // The list is sorted by ascending angle, so +1 is counter-clockwise. Adding Count−1 steps
        // back one place and wraps without a negative index.
        KeyValuePair<string, float> target = sectors[(idx + (counterClockwise ? 1 : sectors.Count - 1)) % sectors.Count];

        // DeltaAngle takes the short way round, e.g. from 170° to −170° it gives +20°, not −340°.
        float      spin    = Mathf.DeltaAngle(sectors[idx].Value, target.Value);
        // The rotation is about the content origin, which this code treats as the centre the
        // sectors are arranged around.
        Vector2    pos     = Quaternion.Euler(0f, 0f, spin) * _nodes[from].anchoredPosition;
        return NearestTo(pos, target.Key);
    }

    private List<KeyValuePair<string, float>> SectorAngles()
    {
        // Summing positions gives the direction of each sector's centroid. Atan2 needs only the
        // direction, so there is no need to divide by the count.
        var sums = new Dictionary<string, Vector2>();
        foreach (KeyValuePair<string, RectTransform> kv in _nodes)
        {
            if (kv.Value == null || !TalentRegistry.TryGet(kv.Key, out TalentDefinition def)) continue;
            sums.TryGetValue(def.SectorId, out Vector2 sum);
            sums[def.SectorId] = sum + kv.Value.anchoredPosition;
        }

        var list = new List<KeyValuePair<string, float>>(sums.Count);
        foreach (KeyValuePair<string, Vector2> kv in sums)
            list.Add(new KeyValuePair<string, float>(kv.Key, Mathf.Atan2(kv.Value.y, kv.Value.x) * Mathf.Rad2Deg));
        list.Sort((a, b) => a.Value.CompareTo(b.Value));
        return list;
    }

    private string NearestTo(Vector2 position, string sectorId)
    {
        string best = null;
        float bestSq = float.MaxValue;
        foreach (KeyValuePair<string, RectTransform> kv in _nodes)
        {
            if (kv.Value == null) continue;
            // A null sectorId searches every node. Otherwise nodes with no registry entry are
            // skipped.
            if (sectorId != null && (!TalentRegistry.TryGet(kv.Key, out TalentDefinition d) || d.SectorId != sectorId)) continue;
            float sq = (kv.Value.anchoredPosition - position).sqrMagnitude;
            if (sq >= bestSq) continue;
            bestSq = sq;
            best = kv.Key;
        }

        return best;
    }

    private Vector2 ViewCenter()
    {
        float scale = _view.ContentRt.localScale.x;
        // This inverts the content transform: a content offset of (−200, 0) at scale 2 puts (100,
        // 0) at the centre of the view. A non-positive scale falls back to the origin.
        return scale > 0f ? -_view.ContentRt.anchoredPosition / scale : Vector2.zero;
    }

    // ────────── pan / zoom / glide ──────────

    /// <summary>Direct pan with the right stick; cancels any glide in flight.</summary>
    private void Pan()
    {
        Vector2 right = ZInput.GetJoyRightStick();
        if (right.magnitude < StickDeadzone) return;
        _glideTo = null;
        _view.ContentRt.anchoredPosition -= right * (Layout.GamepadPanSpeed * Time.unscaledDeltaTime);
        // This zeroes the ScrollRect velocity so leftover drag inertia doesn't carry on after the
        // pad has moved the content.
        StopInertia();
    }

    private void Zoom()
    {
        if (_view.Zoom == null) return;

        float input = (ZInput.GetButton("JoyMapZoomIn") ? 1f : 0f) - (ZInput.GetButton("JoyMapZoomOut") ? 1f : 0f);
        if (input == 0f) return;

        // The exponent is the number of zoom steps this frame, so the zoom rate doesn't depend on
        // frame rate. Zoom-out uses a negative exponent and gives a factor below 1.
        _view.Zoom.ZoomAtCenter(Mathf.Pow(1f + _view.Zoom.ZoomFactorPerStep, input * Layout.GamepadZoomStepsPerSecond * Time.unscaledDeltaTime));
    }

    private void Glide()
    {
        if (_glideTo == null) return;

        Vector2? target = _centerTarget(_glideTo);
        if (target == null) { _glideTo = null; return; }

        // 1−exp(−k·dt) closes the same fraction of the gap per second at any frame rate.
        Vector2 next = Vector2.Lerp(_view.ContentRt.anchoredPosition, target.Value,
            1f - Mathf.Exp(-Layout.GamepadGlideSpeed * Time.unscaledDeltaTime));
        // Within 0.5 units the glide snaps onto the target and ends, so it never crawls along the
        // exponential tail.
        if ((target.Value - next).sqrMagnitude < 0.25f)
        {
            next  = target.Value;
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
