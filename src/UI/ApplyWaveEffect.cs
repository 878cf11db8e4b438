using System;
using System.Collections.Generic;
using UnityEngine;

namespace UI;

/// <summary>
/// The moment a planned build is applied. White light runs outwards along
/// the bought lines, lifts each line from its dim grey to white as it passes,
/// and flares each node it reaches.
///
/// The lines are surfaced in the order the wave meets them, so the travelling
/// edge is simply how far into each line it has got. Every line is walked at
/// one speed, measured in pixels, so the wave reaches each part of the tree
/// at a time in proportion to its distance from the centre, and the whole
/// sweep never takes longer than the layout's set maximum.
/// </summary>
internal sealed class ApplyWaveEffect : MonoBehaviour
{
    private ILearnWaveNodes _nodes;
    private ILearnWavePaths _paths;
    private LearnRevealState _reveal;
    private Action _redraw;
    private TalentUiLayout _layout;

    private TalentShockwave _shockwave;
    private TalentGlowSpots _sparks;
    private Color _sparkColour;

    /// <summary>
    /// The lists are cleared and refilled rather than reallocated, across frames and across plays.
    /// </summary>
    private readonly List<PathCue> _pathCues = new();
    private readonly List<NodeCue> _nodeCues = new();
    private readonly List<LearningPath> _found = new();
    private readonly List<string> _heldEdges = new();
    private readonly List<(Vector2 Point, float Radius)> _sparkSpots = new();
    private float _start;
    private float _end;
    private float _speed;
    private float _reach;

    /// <summary>
    /// Everything but redraw is required. The component starts disabled because Update reads the
    /// layers and layout without null checks, so it must stay off until Play has filled the cues.
    /// </summary>
    public void Init(ILearnWaveNodes nodes, ILearnWavePaths paths,
        LearnRevealState reveal, Action redraw,
        TalentUiLayout layout, TalentUiTheme theme, RectTransform layers)
    {
        _nodes = nodes ?? throw new ArgumentNullException(nameof(nodes));
        _paths = paths ?? throw new ArgumentNullException(nameof(paths));
        _reveal = reveal ?? throw new ArgumentNullException(nameof(reveal));
        _redraw = redraw;
        _layout = layout ?? throw new ArgumentNullException(nameof(layout));
        if (theme == null) throw new ArgumentNullException(nameof(theme));

        _sparkColour = theme.LearnSparkColor;
        _sparks = UiFactory.CreateLayer<TalentGlowSpots>("LearnWave_Sparks", layers);
        _shockwave = UiFactory.CreateLayer<TalentShockwave>("LearnWave_Shockwave", layers);
        _shockwave.color = theme.LearnWaveColor;
        enabled = false;
    }

    /// <summary>
    /// Plays for the freshly bought nodes. Their lines are drawn held at dim
    /// grey until the light passes.
    /// </summary>
    public void Play(IReadOnlyCollection<string> appliedIds, Func<string, bool> learned)
    {
        // Stopping first clears an earlier playback's cues and lock, so plays never stack. The
        // redraw it would have made is held back and done once, below.
        bool redraw = Stop(false);
        if (_nodes == null || appliedIds == null || appliedIds.Count == 0 || learned == null)
        {
            if (redraw) _redraw?.Invoke();
            return;
        }

        // In an ordinal set a duplicated id yields a single node cue.
        var applied = new HashSet<string>(appliedIds, StringComparer.Ordinal);

        // Every line running out from the bought nodes, walked once and given
        // a radius along each of its segments. A radius is where a line meets
        // the wave, a travelled length is for how much of it to light.
        float farthest = 0f;
        _found.Clear();
        _paths.CollectLearning(applied, learned, _found);
        foreach (LearningPath line in _found)
        {
            // A line without vertices can never meet the circle. Its last radius is its farthest,
            // as radii run outward.
            if (line.Radii.Length == 0) continue;
            _pathCues.Add(new PathCue { Path = line });
            farthest = Mathf.Max(farthest, line.Radii[line.Radii.Length - 1]);
        }

        // A node the tree pass cannot reach is lit on arrival all the same.
        foreach (string id in applied)
            farthest = Mathf.Max(farthest, _nodes.RadiusOf(id));

        // With the 12000 floor and 1.5 s cap, a farthest reach of 6000 gives speed 12000 and a 0.5
        // s reach. A reach of 30000 gives 20000 and exactly 1.5 s. A reach of 0 still gives 12000,
        // so _reach never divides by zero.
        _speed = LearnWave.Speed(farthest, _layout.LearnWaveSpeed,
            _layout.LearnWaveMaxSeconds);
        _reach = farthest / _speed;
        foreach (string id in applied)
            _nodeCues.Add(new NodeCue
            {
                Id = id,
                Arrive = _nodes.RadiusOf(id) / _speed,
                Keystone = _nodes.IsKeystone(id),
            });

        // The last of a line's drawing settling back to dim, after its own
        // flare, so the whole sheet has been and gone before the lock returns.
        _end = _reach + Mathf.Max(
            _layout.LearnFlareRiseSeconds + _layout.LearnFlareFadeSeconds,
            _layout.LearnWaveFadeSeconds);

        // Only lines that got a cue are held, and each is released by Pass as the circle covers
        // it.
        _heldEdges.Clear();
        foreach (PathCue cue in _pathCues) _heldEdges.Add(cue.Path.Key);
        _reveal.Hold(applied, _heldEdges);

        _redraw?.Invoke();
        // Unscaled time keeps the wave playing with the game's time scale at zero.
        _start = Time.unscaledTime;
        enabled = true;
    }

    /// <summary>
    /// Abandons the playback: the lock lifts, the reach is settled, and every
    /// line returns to the dim it would show under a plain redraw.
    /// </summary>
    public bool Stop(bool redraw = true)
    {
        bool held = enabled;
        bool locked = _reveal != null && _reveal.Clear();
        // Node light and pop are reset before the cues are cleared, since the cues are the only
        // record of which nodes were touched.
        if (_nodes != null)
            foreach (NodeCue cue in _nodeCues)
            {
                _nodes.SetWaveLight(cue.Id, 0f);
                _nodes.SetWavePop(cue.Id, 1f);
            }
        _paths?.ClearFills();

        _sparkSpots.Clear();
        if (_sparks != null) _sparks.SetSpots(_sparkSpots, _sparkColour);
        if (_shockwave != null) _shockwave.Set(0f, 0f, 0f);

        _nodeCues.Clear();
        _pathCues.Clear();
        enabled = false;
        // Only a lock that still held something changes what a redraw shows.
        if (redraw && locked) _redraw?.Invoke();
        return held || locked;
    }

    private void OnDestroy()
    {
        // The lock belongs to this component, so a panel torn down mid-wave
        // must not leave a live lock behind it: the next panel would come up
        // with some lines held dim and no playback left to release them.
        _reveal?.Clear();
    }

    private void Update()
    {
        float since = Time.unscaledTime - _start;
        float radius = since * _speed;

        _shockwave.Set(radius, _layout.LearnWaveWidth,
            LearnWave.Strength(since, _reach, _layout.LearnWaveFadeSeconds));

        bool changed = false;

        // The edge climbs every line at once, and how far it has got along a
        // line sets how much of it to light. A line fully covered is left
        // filled and its edge released from the lock.
        _sparkSpots.Clear();
        foreach (PathCue cue in _pathCues)
        {
            if (cue.Done) continue;
            LearningPath line = cue.Path;

            float covered = LearnWave.Covered(line.Radii, line.Lengths, radius);
            // The circle has not yet reached this line's first vertex.
            if (covered <= 0f) continue;

            if (covered < 1f)
            {
                _paths.SetFill(line.Index, covered);
                _sparkSpots.Add((_paths.PointAt(line.Index, covered), _layout.LearnSparkRadius));
            }
            else
            {
                cue.Done = true;
                _paths.EndFill(line.Index);
                // Pass is true only the first time, so each line asks for one redraw.
                changed |= _reveal.Pass(line.Key);
            }
        }
        _sparks.SetSpots(_sparkSpots, _sparkColour);

        float rise = _layout.LearnFlareRiseSeconds;
        float fade = _layout.LearnFlareFadeSeconds;
        foreach (NodeCue cue in _nodeCues)
        {
            if (cue.Done || since < cue.Arrive) continue;

            float since2 = since - cue.Arrive;
            if (!cue.Revealed)
            {
                cue.Revealed = true;
                changed |= _reveal.Reach(cue.Id);
                // On the first frame after arrival the node leaves the lock and swells, by default
                // to 1.32 for a keystone and 1.18 otherwise.
                _nodes.SetWavePop(cue.Id, cue.Keystone
                    ? _layout.LearnKeystonePopScale
                    : _layout.LearnPopScale);
            }
            if (!cue.Settled && since2 >= _layout.LearnPopHoldSeconds)
            {
                cue.Settled = true;
                _nodes.SetWavePop(cue.Id, 1f);
            }
            _nodes.SetWaveLight(cue.Id, LearnWave.Flare(since2, rise, fade));
            // A node is finished only once its flare has run out and its pop has settled.
            if (since2 >= rise + fade) cue.Done = cue.Settled;
        }

        // Collected across the frame so that many passes cause a single redraw.
        if (changed) _redraw?.Invoke();
        if (since >= _end) Stop(true);
    }

    /// <summary>
    /// These are classes rather than structs so the Done flags can be set inside foreach.
    /// </summary>
    private sealed class PathCue { public LearningPath Path; public bool Done; }
    private sealed class NodeCue
    {
        public string Id;
        public float Arrive;
        public bool Keystone;
        public bool Revealed;
        public bool Settled;
        public bool Done;
    }
}
