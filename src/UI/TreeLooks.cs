namespace UI
{
    /// <summary>How a node is drawn; <see cref="NodeState.Look"/> picks it. Locked is the default.</summary>
    internal enum NodeLook { Locked, Available, Learned, Planned }

    /// <summary>
    /// How an edge is drawn; <see cref="EdgeLookRules.For"/> picks it. The path view indexes its
    /// styles by value, so the values run 0..n-1.
    /// </summary>
    internal enum EdgeLook
    {
        Locked,
        /// <summary>One end taken: the next step.</summary>
        Available,
        Planned,
        Learned,
        /// <summary>On the shown route, walked (solid) or still to walk (dashed).</summary>
        Route,
        RouteDash,
        /// <summary>In the build preview, learned (solid) or still to learn (dashed).</summary>
        BuildPreview,
        BuildPreviewDash,
        /// <summary>Learned, but left out of the previewed build.</summary>
        Lost,
    }
}
