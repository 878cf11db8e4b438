using System;

namespace UI;

/// <summary>
/// The small numeric pieces of how a connecting edge is filled, kept free of
/// any Unity type so they can be checked or retuned in isolation.
/// </summary>
public static class EdgeProfile
{
    /// <summary>
    /// Five offsets across a path's width, from its left edge to its right,
    /// where <paramref name="width"/> is the core thickness. The core spans
    /// the middle three; <paramref name="feather"/> is the reach each side of
    /// it to the two extremes.
    /// </summary>
    public static float[] Offsets(float width, float feather)
    {
        // The offsets are symmetric about zero, so the path's centre line stays on its curve.
        float half = width * 0.5f;
        // A width of 4 and a feather of 1 give {-3, -2, 0, 2, 3}.
        return new[] { -(half + feather), -half, 0f, half, half + feather };
    }

    /// <summary>
    /// Alpha that keeps a path thinner than its minimal on-screen width
    /// visible, floored at <paramref name="floor"/>.
    /// </summary>
    public static float Fade(float wantedPx, float minPx, float floor)
        => wantedPx >= minPx || minPx <= 0f ? 1f : Math.Max(floor, wantedPx / minPx);

    /// <summary>
    /// Clamps a coverage reading to the range a lit prefix fill can take.
    /// </summary>
    public static float ClampFill(float fill)
        => fill < 0f ? 0f : fill > 1f ? 1f : fill;
}
