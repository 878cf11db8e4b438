/*
 * Holds the part of the layout settings that RadialLayout reads: radii, ring spacing, one drawn
 * size per node tier, padding and the angle where sectors start. FromLayout copies each float once
 * from a TalentUiLayout, so later changes to that layout do not reach an instance already made.
 */
namespace UI
{
    /// <summary>The part of <see cref="TalentUiLayout"/> that <see cref="RadialLayout"/> needs.</summary>
    public sealed class RadialLayoutParams
    {
        public float InnerRadius;
        public float RingSpacing;
        public float NodeSize;
        public float MinorNodeSize;
        public float MidNodeSize;
        public float NodePadding;
        public float SectorStartOffsetDeg;

        internal static RadialLayoutParams FromLayout(TalentUiLayout layout) => new RadialLayoutParams
        {
            InnerRadius          = layout.InnerRadius,
            RingSpacing          = layout.RingSpacing,
            NodeSize             = layout.NodeSize,
            MinorNodeSize        = layout.MinorNodeSize,
            MidNodeSize          = layout.MidNodeSize,
            NodePadding          = layout.NodePadding,
            SectorStartOffsetDeg = layout.SectorStartOffsetDeg,
        };
    }
}
