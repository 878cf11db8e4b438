namespace UI;

/// <summary>
/// One line running out from a node bought this session: walked once, and
/// handed to the wave effect with a radius at each of its vertices, which is
/// where the circle meets it, and the length travelled up to each vertex,
/// which is how much of it to light.
/// </summary>
internal readonly struct LearningPath
{
    /// <summary>
    /// Index addresses the line in the fill and point calls. Key is its edge key in the reveal
    /// lock.
    /// </summary>
    public readonly int Index;
    public readonly string Key;
    /// <summary>
    /// Radii and Lengths run in parallel, one entry per vertex, with radii ascending. The last
    /// length is the line's whole length.
    /// </summary>
    public readonly float[] Radii;
    public readonly float[] Lengths;

    public LearningPath(int index, string key, float[] radii, float[] lengths)
    {
        Index = index;
        Key = key;
        Radii = radii;
        Lengths = lengths;
    }
}
