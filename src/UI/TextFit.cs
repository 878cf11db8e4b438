using System;

namespace UI
{
    /// <summary>Ellipsis truncation to an exact width budget.</summary>
    internal static class TextFit
    {
        public const string Ellipsis = "…";

        /// <summary>
        /// Binary search over the line's own prefixes; the text is shortened from the right and the
        /// ellipsis appended.
        /// </summary>
        public static string Ellipsize(string text, float maxWidth, Func<string, float> measure)
        {
            if (string.IsNullOrEmpty(text)) return "";
            if (measure(text) <= maxWidth) return text;

            // Remember the longest length any probe measured as fitting, and cut to it, rather than
            // trusting the final bracket alone.
            int best = 0;
            // The full length already failed, so the search runs from 1 to Length − 1. If no
            // prefix fits, best stays 0 and only the ellipsis is returned.
            int lo = 1;
            int hi = text.Length - 1;
            while (lo <= hi)
            {
                int mid = (lo + hi) / 2;
                // This assumes width grows with length. Keeping best still returns a measured fit
                // if it does not.
                if (measure(Cut(text, mid)) <= maxWidth)
                {
                    best = mid;
                    lo = mid + 1;
                }
                else
                {
                    hi = mid - 1;
                }
            }
            return Cut(text, best);
        }

        private static string Cut(string text, int length)
        {
            // Stepping back off a high surrogate keeps a surrogate pair from being split. Trailing
            // spaces are trimmed before the ellipsis, so "Fire ball" cut at 5 gives "Fire…".
            if (length > 0 && char.IsHighSurrogate(text[length - 1])) length--;
            return text.Substring(0, length).TrimEnd() + Ellipsis;
        }
    }
}
