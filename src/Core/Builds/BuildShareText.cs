using System;
using System.Text;

namespace Core.Builds
{
    /// <summary>What is wrong with a build code, if anything (see <see cref="BuildCode.TryDecode"/>).</summary>
    public enum BuildCodeError { None, NotACode, OtherVersion, Damaged, Empty }

    /// <summary>
    /// A build as shared text: its name, then its code ("Name: TT1-…"). A bare code reads as well.
    /// </summary>
    public static class BuildShareText
    {
        /// <summary>The longest name a build takes, as the rename field and dialog allow.</summary>
        private const int MaxNameLength = 40;

        public static string Compose(string name, string code)
        {
            string clean = CleanName(name);
            return clean.Length > 0 ? clean + ": " + code : code;
        }

        /// <summary>
        /// Takes the last word shaped like a code (TT, a generation number, a dash) as the code and
        /// the text around it, cleaned, as the name; returns what <see cref="BuildCode.TryDecode"/>
        /// finds wrong with the code.
        /// </summary>
        public static BuildCodeError TryParse(string text, out string name, out string code)
        {
            name = "";
            code = null;
            if (text == null) return BuildCodeError.NotACode;
            string[] words = text.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            for (int i = words.Length - 1; i >= 0; i--)
            {
                BuildCodeError error = BuildCode.TryDecode(words[i], out _);
                if (error == BuildCodeError.NotACode) continue;
                code = words[i];
                string before = string.Join(" ", words, 0, i).TrimEnd(':');
                name = CleanName(before + " " + string.Join(" ", words, i + 1, words.Length - i - 1));
                return error;
            }
            return BuildCodeError.NotACode;
        }

        /// <summary>
        /// One line of plain text: control characters become spaces, runs of spaces collapse, the ends
        /// are trimmed and the length is capped. Null gives "".
        /// </summary>
        public static string CleanName(string text)
        {
            if (text == null) return "";
            var sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                bool space = char.IsWhiteSpace(c) || char.IsControl(c);
                if (!space) sb.Append(c);
                else if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' ');
            }
            string clean = sb.ToString().Trim();
            return clean.Length > MaxNameLength ? clean.Substring(0, MaxNameLength).TrimEnd() : clean;
        }
    }
}
