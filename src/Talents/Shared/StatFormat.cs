using System;
using System.Globalization;
using System.Text;
using TMPro;
using UnityEngine;

namespace Talents.Shared
{
    // Renders signed values and merges the patterns that describe one stat into tooltip lines. Formatting
    // lives here instead of per call site so a value that two consumers show (the talent tool's stat list, the
    // game tooltip) reads the same way in both.
    public static class StatFormat
    {
        // A number in the displayed terms a talent description uses. The scale reaches the sign check too,
        // so a row scaled by -100 reads with the sign of what is shown, not of the raw value. A scale of 100
        // or more marks a percentage.
        public static string Number(StatForm form, float value, float scale)
        {
            // The sign and the percent mark both follow the scaled value. With scale 100, a raw
            // 0.25 becomes "25%" and a raw -0.05 becomes "5%" before the sign is added.
            float result = value * scale;
            string magnitude = Plain(Math.Abs(result));
            if (Math.Abs(scale) >= 100f) magnitude += "%";
            switch (form)
            {
                // An addition always reads with its sign: +10%, -5%. A value that rounds to zero reads "+0"
                // rather than "-0".
                case StatForm.Flat:
                case StatForm.Bonus:
                    return (result < 0
                        && magnitude != "0"
                        && magnitude != "0%"
                        ? "-"
                        : "+")
                        + magnitude;

                // Everything else reads as a plain magnitude, signed only when negative.
                default:
                    return result < 0
                        ? "-" + magnitude
                        : magnitude;
            }
        }

        public static string Plain(float value)
        {
            // At most two decimals, with trailing zeros dropped: 1.5 reads "1.5" and 2 reads "2".
            // Invariant culture keeps "." as the separator whatever the player's locale.
            return value.ToString("0.##", CultureInfo.InvariantCulture);
        }

        // "{0}" placeholders, deliberately not string.Format items: a format item would reinterpret any
        // literal brace in a pattern as part of its mini-language.
        public static string Apply(string pattern, params string[] args)
        {
            // With no pattern, the first argument stands alone, so a row missing its pattern still
            // shows its number. With no arguments the result is empty.
            if (string.IsNullOrEmpty(pattern)) return args != null && args.Length > 0 ? args[0] : string.Empty;
            var builder = new StringBuilder(pattern);
            // Replacement runs in index order over the text built so far. An argument containing a
            // later placeholder such as "{1}" gets that one filled too. A null argument becomes
            // empty.
            for (int index = 0; args != null && index < args.Length; index++) builder.Replace("{" + index.ToString(CultureInfo.InvariantCulture) + "}", args[index] ?? string.Empty);
            return builder.ToString();
        }

        // {0~} takes the name with its first letter lowered, for use inside a sentence; {0} keeps the
        // name as-is.
        public static string ApplyName(string pattern, string name)
        {
            if (string.IsNullOrEmpty(pattern)) return name ?? string.Empty;
            name = name ?? string.Empty;
            // Only the first character changes: "Health Regen" becomes "health Regen".
            string lower = name.Length > 0 ? char.ToLowerInvariant(name[0]) + name.Substring(1) : name;
            return pattern.Replace("{0~}", lower).Replace("{0}", name);
        }

        // One row's rendering: the number wrapped by the unit pattern, then the base pattern, then the
        // suffix pattern. Each pattern takes the text so far as {0} and the extra arguments from {1} on;
        // an empty pattern is skipped.
        public static string Compose(string number, string basePattern, string suffixPattern, string unitPattern, params string[] extraArgs)
        {
            string output = number;
            // Unit first, then base, then suffix, so each phrase wraps everything before it. For
            // example, "15%" with a base pattern "{0} X" and a suffix pattern "{0} Y" gives "15% X
            // Y".
            foreach (string pattern in new[] { unitPattern, basePattern, suffixPattern })
            {
                if (string.IsNullOrEmpty(pattern)) continue;
                // The arguments are rebuilt for every pattern, because {0} must carry the output
                // of the previous step.
                string[] arguments = new string[1 + (extraArgs != null ? extraArgs.Length : 0)];
                arguments[0] = output;
                for (int index = 0; extraArgs != null && index < extraArgs.Length; index++) arguments[index + 1] = extraArgs[index];
                output = Apply(pattern, arguments);
            }
            return output;
        }
    }

    // Turns ranked stat rows into one pre-formatted line per rank.
    internal static class StatRowLines
    {
        // Each line lists every row as "Label: value" for that rank, separated by commas.
        public static string[] Join(Core.StatProgressionRow[] rows, int maxRank)
        {
            // One line per rank, from rank 0 up to maxRank - 1. Every row needs at least maxRank
            // values, or indexing throws. A maxRank of zero gives an empty array. Empty rows give
            // empty lines. For rows Damage [+5%, +10%] and Cooldown [10, 8] with maxRank 2, the
            // lines are "Damage: +5%, Cooldown: 10" and "Damage: +10%, Cooldown: 8".
            var lines = new string[maxRank];
            for (int rank = 0; rank < maxRank; rank++)
            {
                var sides = new string[rows.Length];
                for (int index = 0; index < rows.Length; index++) sides[index] = rows[index].Label + ": " + rows[index].Values[rank];
                lines[rank] = string.Join(", ", sides);
            }
            return lines;
        }
    }
}
