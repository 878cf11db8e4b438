using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Per-player talent state. This is what gets persisted
    /// and what drives all rules checks (supports, connections, tiers).
    /// </summary>
    public sealed class TalentState
    {
        /// <summary>Schema version for this save blob. Bump when changing talent keys or semantics.</summary>
        public int Version { get; set; } = 0;

        /// <summary>Manually granted points.</summary>
        public int BonusPoints { get; set; } = 0;
        /// <summary>Talent ID → timesLearned.</summary>
        public Dictionary<string, int> Ranks { get; set; } = new Dictionary<string, int>();

        /// <summary>
        /// Version 0 marks a save not yet normalized, and Normalize stamps CurrentVersion.
        /// Normalization keeps only ranks above zero.
        /// </summary>
        public TalentState() { }

    }
}
