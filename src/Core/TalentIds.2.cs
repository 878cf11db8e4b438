using System;

namespace Core
{
    /// <summary>
    /// The one place that knows what a talent id looks like.
    ///
    /// Format: {SectorId}.{ShortId}                    e.g. "shaman.totem_focus"
    /// </summary>
    public static class TalentIds
    {
        /// <summary>
        /// No validation: a shortId that contains '.' produces an id with extra segments.
        /// </summary>
        public static string Build(string sectorId, string shortId) => sectorId + "." + shortId;

        /// <summary>
        /// Peels the legacy ring segment out of an id: "shaman.r1.totem_focus" becomes
        /// "shaman.totem_focus".
        /// </summary>
        public static bool TryStripRing(string id, out string stripped)
        {
            stripped = null;
            if (string.IsNullOrEmpty(id)) return false;

            int first = id.IndexOf('.');
            if (first < 0) return false;
            int second = id.IndexOf('.', first + 1);
            if (second < 0) return false;

            string seg = id.Substring(first + 1, second - first - 1);
            // The middle segment must be 'r' followed by at least one digit, such as "r1" or
            // "r12". "r" alone or "rx" does not match.
            if (seg.Length < 2 || seg[0] != 'r') return false;
            for (int i = 1; i < seg.Length; i++) if (!char.IsDigit(seg[i])) return false;

            // id.Substring(second) keeps the leading '.', so the two halves join with a single
            // dot.
            stripped = id.Substring(0, first) + id.Substring(second);
            return true;
        }
    }
}
