/*
 * Draws curved connectors from each required talent to the talent that needs it, one per
 * TalentRank atom in a definition's connection tree. Build sets the root container. Rebuild
 * replaces every "Path_" child with new UIBezierPath objects for edges whose two nodes both exist.
 * RebuildTransforms then fits each curve to the current node positions, and UpdateVisuals recolors
 * the curves from rank state. Without a root and a node map, Rebuild and RebuildTransforms do
 * nothing.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace UI
{
  public sealed class TalentTreePathView
  {
    private readonly List<Path> _paths = new List<Path>();
    private Dictionary<string, RectTransform> _nodes;
    private RectTransform _rootRect;

    private static TalentUiTheme Theme => TalentUiTheme.Default;

    /// <summary>
    /// Only forgets the tracked paths; the curve objects stay until Rebuild deletes them by name.
    /// </summary>
    public void Build(RectTransform root)
    {
      _rootRect = root;
      _paths.Clear();
    }

    public void Build(RectTransform root, Dictionary<string, RectTransform> nodes)
    {
      Build(root);
      Rebuild(TalentRegistry.All, nodes);
    }

    public void Rebuild(IEnumerable<TalentDefinition> defs, Dictionary<string, RectTransform> nodes)
    {
      _nodes = nodes;
      _paths.Clear();

      if (_rootRect == null || _nodes == null) return;

      for (var i = _rootRect.childCount - 1; i >= 0; i--)
      {
        var c = _rootRect.GetChild(i);
        // Any root child whose name starts with "Path_" is removed. Destroy is deferred, so the
        // old curves remain until the frame ends.
        if (c != null && c.name.StartsWith("Path_")) Object.Destroy(c.gameObject);
      }

      var layout = TalentUiLayout.Default;
      // Curves always get at least 4 segments.
      var seg = Mathf.Max(4, layout.BezierSegments);

      foreach (var def in defs)
      {
        if (def.ConnectionRoot == null) continue;

        foreach (var atom in def.ConnectionRoot.EnumerateAtoms())
        {
          // Atoms of other kinds draw nothing, and a prerequisite listed twice yields two
          // overlapping paths.
          if (atom.Kind != ConnectionKind.TalentRank) continue;
          if (!_nodes.ContainsKey(atom.TalentId)) continue;
          if (!_nodes.ContainsKey(def.Id)) continue;

          var go = new GameObject($"Path_{atom.TalentId}_to_{def.Id}",
            typeof(RectTransform));
          go.transform.SetParent(_rootRect, false);

          var rt = (RectTransform)go.transform;
          // Each curve rect is stretched over the whole root.
          rt.anchorMin = Vector2.zero;
          rt.anchorMax = Vector2.one;
          rt.offsetMin = Vector2.zero;
          rt.offsetMax = Vector2.zero;

          var curve = go.AddComponent<UIBezierPath>();
          curve.BorderThickness = layout.EdgeBorderThickness;
          curve.InnerThickness = layout.EdgeInnerThickness;
          curve.Segments = seg;
          curve.raycastTarget = false;

          _paths.Add(new Path
          {
            FromId = atom.TalentId,
            ToId = def.Id,
            Curve = curve
          });
        }
      }

      RebuildTransforms();
    }

    public void RebuildTransforms()
    {
      if (_nodes == null) return;

      var curvature = TalentUiLayout.Default.BezierCurvature;

      foreach (var p in _paths)
      {
        if (!_nodes.TryGetValue(p.FromId, out var a)) continue;
        if (!_nodes.TryGetValue(p.ToId, out var b)) continue;
        if (a == null || b == null) continue;

        var from = a.anchoredPosition;
        var to = b.anchoredPosition;
        // The endpoints are the nodes' anchoredPositions. The bend comes from
        // UIBezierPath.RadialControlPoint with the layout's curvature.
        var ctrl = UIBezierPath.RadialControlPoint(from, to, curvature);

        p.Curve.From = from;
        p.Curve.To = to;
        p.Curve.Control = ctrl;
        p.Curve.Refresh();
      }
    }

    /// <summary>
    /// A rank missing from the dictionary reads as 0. Both nodes effective and trained gives orange
    /// at hint alpha. Both effective but not both trained gives the planned color. Exactly one
    /// effective gives the hint color, and neither effective gives the locked color. For example,
    /// if the source is at rank 2 and the target is at effective rank 0, the path uses the hint
    /// color.
    /// </summary>
    public void UpdateVisuals(TalentRuntime rt, Player player)
    {
      if (rt == null) return;

      var theme = TalentUiTheme.Default;

      foreach (var p in _paths)
      {
        rt.State.Ranks.TryGetValue(p.FromId, out var trainedRankFrom);
        rt.State.Ranks.TryGetValue(p.ToId, out var trainedRankTo);

        var effRankFrom = rt.GetEffectiveRank(p.FromId);
        var effRankTo = rt.GetEffectiveRank(p.ToId);

        var fromEffectiveUnlocked = effRankFrom > 0;
        var toEffectiveUnlocked = effRankTo > 0;
        var bothEffectiveUnlocked = fromEffectiveUnlocked && toEffectiveUnlocked;

        var bothTrained = trainedRankFrom > 0 && trainedRankTo > 0;

        var plannedBridge = !bothEffectiveUnlocked && (fromEffectiveUnlocked || toEffectiveUnlocked);

        p.Curve.BorderColor = theme.PathBorder;

        if (bothEffectiveUnlocked && bothTrained)
        {
          var hot = Jotunn.Managers.GUIManager.Instance.ValheimOrange;
          hot.a = theme.PathInnerHint.a;
          p.Curve.InnerColor = hot;
        }
        else if (bothEffectiveUnlocked)
        {
          p.Curve.InnerColor = theme.PathInnerPlanned;
        }
        else if (plannedBridge)
        {
          p.Curve.InnerColor = theme.PathInnerHint;
        }
        else
        {
          p.Curve.InnerColor = theme.PathInnerLocked;
        }

        p.Curve.Refresh();
      }
    }

    private sealed class Path
    {
      public string FromId;
      public string ToId;
      public UIBezierPath Curve;
    }
  }
}
