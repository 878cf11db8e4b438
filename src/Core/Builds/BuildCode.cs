using System;
using System.Collections.Generic;

namespace Core.Builds
{
    /// <summary>One talent in a build code: which talent, its tier, and the rank.</summary>
    public readonly struct BuildEntry
    {
        public readonly int IdHash;
        public readonly byte Tier;
        public readonly byte Rank;

        public BuildEntry(int idHash, byte tier, byte rank)
        {
            IdHash = idHash;
            Tier = tier;
            Rank = rank;
        }
    }

    /// <summary>
    /// Versioned, checksummed encode/decode for a talent build string.
    ///
    /// The code carries numeric id hashes, tiers and ranks.
    /// One ASCII string, base64url with padding stripped:
    ///
    /// <code>TT1-{base64url(payload + crc16)}</code>
    ///
    /// The "1" is the format generation. A code with another generation is reported as
    /// <see cref="BuildCodeError.OtherVersion"/>.
    ///
    /// Payload:
    ///   [0]     version       (uint8)
    ///   [1..n]  entryCount    (varint)
    ///   entry*  { int32 LE idHash, uint8 tier:4 | rank:4 }
    ///   last 2  CRC-16/CCITT of the payload (big-endian)
    ///
    /// base64url is [A-Za-z0-9-_] with padding stripped.
    /// </summary>
    public static class BuildCode
    {
        /// <summary>Prefix of every code. "TT1" is format generation 1.</summary>
        public const string Prefix = "TT1-";
        private const byte FormatVersion = 1;
        /// <summary>
        /// Four bytes of ID hash plus one packed tier/rank byte.
        /// </summary>
        private const int EntrySize = 4 + 1;

        /// <summary>
        /// Encode in a stable order (idHash, then tier, then rank), so one build always produces
        /// one string.
        /// </summary>
        public static string Encode(IReadOnlyList<BuildEntry> entries)
        {
            // Sorts a copy, so the caller's list is left untouched. Null encodes as zero entries.
            var sorted = new List<BuildEntry>();
            if (entries != null)
                for (int i = 0; i < entries.Count; i++) sorted.Add(entries[i]);
            sorted.Sort((a, b) =>
            {
                int c = a.IdHash.CompareTo(b.IdHash);
                if (c != 0) return c;
                c = a.Tier.CompareTo(b.Tier);
                return c != 0 ? c : a.Rank.CompareTo(b.Rank);
            });

            var bytes = new List<byte> { FormatVersion };
            WriteVarint(bytes, sorted.Count);
            foreach (BuildEntry entry in sorted)
            {
                // Tier and rank share one byte. Example: tier 2, rank 3 becomes 0x23. Throws on
                // the first out-of-range entry.
                if (entry.Tier > 15 || entry.Rank > 15)
                    throw new ArgumentOutOfRangeException(nameof(entries), "Tier and rank must fit in 4 bits.");

                bytes.Add((byte)(entry.IdHash & 0xFF));
                bytes.Add((byte)((entry.IdHash >> 8) & 0xFF));
                bytes.Add((byte)((entry.IdHash >> 16) & 0xFF));
                bytes.Add((byte)((entry.IdHash >> 24) & 0xFF));
                bytes.Add((byte)((entry.Tier << 4) | entry.Rank));
            }

            byte[] payload = bytes.ToArray();
            // The CRC covers version, count and entries, and is appended high byte first.
            ushort crc = Crc16(payload, payload.Length);
            bytes.Add((byte)(crc >> 8));
            bytes.Add((byte)(crc & 0xFF));

            return Prefix + ToBase64Url(bytes.ToArray());
        }

        public static BuildCodeError TryDecode(string code, out List<BuildEntry> entries)
        {
            entries = new List<BuildEntry>();
            if (code == null)
                return BuildCodeError.NotACode;

            code = code.Trim();
            if (!code.StartsWith(Prefix, StringComparison.Ordinal))
                return LooksLikeOtherVersion(code) ? BuildCodeError.OtherVersion : BuildCodeError.NotACode;

            if (!TryFromBase64Url(code.Substring(Prefix.Length), out byte[] bytes))
                return BuildCodeError.Damaged;
            // Smallest possible code: version byte, one varint byte and two CRC bytes.
            if (bytes.Length < 1 + 1 + 2)
                return BuildCodeError.Damaged;

            int payloadLength = bytes.Length - 2;
            ushort storedCrc = (ushort)((bytes[payloadLength] << 8) | bytes[payloadLength + 1]);
            // The CRC is checked before the version byte, so a corrupted code reports Damaged
            // rather than OtherVersion.
            if (Crc16(bytes, payloadLength) != storedCrc)
                return BuildCodeError.Damaged;

            if (bytes[0] != FormatVersion)
                return BuildCodeError.OtherVersion;

            int pos = 1;
            if (!TryReadVarint(bytes, ref pos, payloadLength, out int count))
                return BuildCodeError.Damaged;
            // The count must match the remaining bytes exactly. The long multiplication keeps a
            // huge count from overflowing. Example: 3 entries after pos 2 need payloadLength 17.
            if (payloadLength - pos != (long)count * EntrySize)
                return BuildCodeError.Damaged;
            // Empty is reported only for an intact code with zero entries.
            if (count == 0)
                return BuildCodeError.Empty;

            var decoded = new List<BuildEntry>(count);
            for (int i = 0; i < count; i++)
            {
                // Little-endian, mirroring Encode. The upper nibble is the tier and the lower
                // nibble is the rank.
                int idHash = bytes[pos] | (bytes[pos + 1] << 8) | (bytes[pos + 2] << 16) | (bytes[pos + 3] << 24);
                byte tierRank = bytes[pos + 4];
                decoded.Add(new BuildEntry(idHash, (byte)(tierRank >> 4), (byte)(tierRank & 0x0F)));
                pos += EntrySize;
            }

            entries = decoded;
            return BuildCodeError.None;
        }

        /// <summary>
        /// A code that is shaped like one of our codes but says another format generation.
        /// It is recognised so the user gets "this build is from another format" rather than
        /// "not a talent build".
        /// </summary>
        private static bool LooksLikeOtherVersion(string code)
        {
            // Example: "TT2-abc" and "TT10-x" count as other generations, while "TT-x" and "TTx-"
            // do not.
            if (code.Length < 4 || code[0] != 'T' || code[1] != 'T')
                return false;

            int i = 2;
            while (i < code.Length && code[i] >= '0' && code[i] <= '9')
                i++;

            return i > 2 && i < code.Length && code[i] == '-';
        }

        internal static ushort Crc16(byte[] data, int length)
        {
            // Initial value 0xFFFF and polynomial 0x1021, most significant bit first.
            ushort crc = 0xFFFF;
            for (int i = 0; i < length; i++)
            {
                crc ^= (ushort)(data[i] << 8);
                for (int bit = 0; bit < 8; bit++)
                    crc = (crc & 0x8000) != 0 ? (ushort)((crc << 1) ^ 0x1021) : (ushort)(crc << 1);
            }
            return crc;
        }

        internal static string ToBase64Url(byte[] bytes)
        {
            return Convert.ToBase64String(bytes)
                .TrimEnd('=')
                .Replace('+', '-')
                .Replace('/', '_');
        }

        private static bool TryFromBase64Url(string text, out byte[] bytes)
        {
            bytes = null;
            // Base64 never leaves a single character over in a group of four, so such a length
            // cannot decode.
            if (text.Length == 0 || text.Length % 4 == 1)
                return false;

            foreach (char c in text)
            {
                bool valid = (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z')
                          || (c >= '0' && c <= '9') || c == '-' || c == '_';
                if (!valid)
                    return false;
            }

            string standard = text.Replace('-', '+').Replace('_', '/');
            // Restores the stripped padding. Example: 6 characters become 8 with "==".
            standard = standard.PadRight(standard.Length + (4 - standard.Length % 4) % 4, '=');

            try
            {
                bytes = Convert.FromBase64String(standard);
                return true;
            }
            catch (FormatException)
            {
                return false;
            }
        }

        /// <summary>
        /// Seven bits per byte, low bits first, with the high bit marking that more bytes follow.
        /// Example: 300 becomes 0xAC 0x02.
        /// </summary>
        private static void WriteVarint(List<byte> bytes, int value)
        {
            uint v = (uint)value;
            while (v >= 0x80)
            {
                bytes.Add((byte)(v | 0x80));
                v >>= 7;
            }
            bytes.Add((byte)v);
        }

        private static bool TryReadVarint(byte[] bytes, ref int pos, int end, out int value)
        {
            value = 0;
            int shift = 0;
            // At most five bytes are read. A negative result, or a varint that runs past end, is
            // rejected.
            while (pos < end && shift <= 28)
            {
                byte b = bytes[pos++];
                value |= (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value >= 0;
                shift += 7;
            }
            return false;
        }
    }
}
