using System;
using System.Collections.Generic;
using Jotunn;

namespace Core
{
    /// <summary>
    /// The version migration table. Keep it small: one entry per released id that changed.
    ///
    /// Rules:
    ///   - Never map from an id that is still a live talent; such an entry unlearns it on every load.
    ///   - Call Validate() once content has registered, so a typo shows up at boot.
    /// </summary>
    public static class TalentMigrationCatalog
    {
        /// <summary>
        /// Lookups ignore case. Targets are meant to be live ids, which Validate checks.
        /// </summary>
        static readonly Dictionary<string, string> _replacements = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "valkyrie.duelseries",    "valkyrie.duel_series"  },
            { "valkyrie.vigor_shield",  "valkyrie.duel_series"  },
            { "bulwark.life_fortress",  "bulwark.ironclad"      },
            { "bulwark.fortress",       "bulwark.shield_charge" }
        };

        /// <summary>Call after Declare + effects are bound. Logs only.</summary>
        public static void Validate()
        {
            foreach (var kvp in _replacements)
            {
                if (TalentRegistry.TryGet(kvp.Key, out _))
                    Logger.LogError($"Migration '{kvp.Key}' -> '{kvp.Value}': the source is a live talent. This entry unlearns it on every load and must be removed.");
                if (!TalentRegistry.TryGet(kvp.Value, out _))
                    Logger.LogWarning($"Migration '{kvp.Key}' -> '{kvp.Value}': the target is not registered. This entry rescues nothing - check the short id in the target.");
            }
        }

        /// <summary>
        /// Maps an owned talent id forward to its current key. Handles both the ring strip and
        /// the rename/merge table, including ids that went through both.
        /// </summary>
        public static bool TryGetReplacement(string id, out string newId)
        {
            newId = null;
            if (string.IsNullOrEmpty(id)) return false;

            // The ring is stripped first, so an old ringed id can still hit a table entry.
            string target = TalentIds.TryStripRing(id, out string ringless) ? ringless : id;

            if (_replacements.TryGetValue(target, out string mapped)) { newId = mapped; return true; }

            // Came in ringed but is not in the table.
            if (!string.Equals(target, id, StringComparison.OrdinalIgnoreCase)) { newId = target; return true; }

            return false;
        }
    }
}
