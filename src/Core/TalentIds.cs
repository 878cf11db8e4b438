using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Talent ids have no ring component: <c>sector.talent</c> (e.g. <c>bear.iron_skin</c>).
    /// Older ids were spelled <c>sector.rN.talent</c>; <see cref="TryStripRing"/> recognises
    /// that spelling.
    /// </summary>
    public static class TalentIds
    {
        /// <summary>The one place the id scheme is written down: <c>sector.talent</c>.</summary>
        public static string Build(string sectorId, string shortId)
            => sectorId + "." + shortId;

        /// <summary>
        /// Recognise a <c>sector.rN.talent</c> id - the scheme before rings stopped being part of
        /// an id - and strip the ring out. Returns false, <paramref name="stripped"/> null, for
        /// anything else, including an id whose second segment is not <c>r</c> followed only by
        /// digits (<c>bear.river.river_5</c>).
        /// </summary>
        public static bool TryStripRing(string id, out string stripped)
        {
            // On every false path stripped stays null.
            stripped = null;
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            int first = id.IndexOf('.');
            if (first < 0)
            {
                return false;
            }
            // Needs at least two dots, so a current id like "bear.iron_skin" returns false here.
            int second = id.IndexOf('.', first + 1);
            if (second < 0)
            {
                return false;
            }

            string segment = id.Substring(first + 1, second - first - 1);
            // A bare "r" is rejected; at least one digit must follow.
            if (segment.Length < 2 || segment[0] != 'r')
            {
                return false;
            }
            for (int i = 1; i < segment.Length; i++)
            {
                // char.IsDigit also accepts non-ASCII Unicode decimal digits.
                if (!char.IsDigit(segment[i]))
                {
                    return false;
                }
            }

            // Substring(second) keeps the dot: "bear.r2.iron_skin" becomes "bear" + ".iron_skin",
            // which is "bear.iron_skin".
            stripped = id.Substring(0, first) + id.Substring(second);
            return true;
        }
    }

    /// <summary>
    /// Renames of stored talent ids: maps an id that no longer names a talent to its
    /// current replacement.
    /// </summary>
    public static class TalentMigrationCatalog
    {
        /// <summary>
        /// Keys match case-insensitively. Several old ids may share one target.
        /// </summary>
        private static readonly Dictionary<string, string> _replacements =
            new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { "valkyrie.duelseries", "valkyrie.duel_series" },
                { "valkyrie.vigor_shield", "valkyrie.duel_series" },
                { "bulwark.life_fortress", "bulwark.ironclad" },
                { "bulwark.fortress", "bulwark.shield_charge" },
            };

        /// <summary>
        /// Only meaningful after registration is complete, since both checks query the registry.
        /// </summary>
        public static void Validate()
        {
            foreach (var kv in _replacements)
            {
                // A mapping whose old id is still registered is live, and this claim
                // would then unlearn the talent on load.
                if (TalentRegistry.TryGet(kv.Key, out _))
                {
                    TalentTree.Plugin.Log.LogError(
                        $"Migration '{kv.Key}' -> '{kv.Value}': the source is a live talent. " +
                        "This entry unlearns it on every load and must be removed.");
                }

                if (!TalentRegistry.TryGet(kv.Value, out _))
                {
                    TalentTree.Plugin.Log.LogWarning(
                        $"Migration '{kv.Key}' -> '{kv.Value}': the target is not registered. " +
                        "This entry rescues nothing - check the short id in the target.");
                }
            }
        }
        /// <summary>
        /// Resolve a stored single-talent rank key to its current id.
        /// The old <c>sector.rN.talent</c> scheme is stripped first, then catalogued renames win.
        /// False: the id needs no rescue.
        /// </summary>
        public static bool TryGetReplacement(string id, out string newId)
        {
            newId = null;
            if (string.IsNullOrEmpty(id))
            {
                return false;
            }

            // The ring-less form is what gets looked up, so catalogue keys must be written without
            // a ring.
            string key = TalentIds.TryStripRing(id, out string stripped) ? stripped : id;

            if (_replacements.TryGetValue(key, out string exact))
            {
                newId = exact;
                return true;
            }

            // The ring came off but no rename followed: hand back the stripped id
            // rather than dropping the points silently.
            if (!string.Equals(key, id, StringComparison.OrdinalIgnoreCase))
            {
                newId = key;
                return true;
            }

            // False both for ids already current and for unknown ids without a ring.
            return false;
        }
    }
}
