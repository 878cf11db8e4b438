using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Per-player talent state: saved ranks, a derived cache, the local draft, and scratch data for
    /// effects.
    /// </summary>
    public sealed class TalentRuntime
    {
        public Player Player { get; set; }

        /// <summary>
        /// The private setter keeps the same State instance for the runtime's lifetime. The loader
        /// copies fields into it.
        /// </summary>
        public TalentState State { get; private set; } = new TalentState();

        public TalentCache Cache { get; set; } = TalentCache.CreateDefault();

        public bool IsDirty { get; set; } = true;

        /// <summary>
        /// Staged ranks, the single source of truth for the draft UI.
        ///
        /// Local-only state: it never reaches State.Ranks, the cache or
        /// TalentPassivesService until TalentDraftService.ApplyDraft runs.
        /// </summary>
        public Dictionary<string, int> DraftRanks { get; } = new Dictionary<string, int>();

        private Dictionary<string, float> _timestamps;

        /// <summary>
        /// Store a timestamp for effects to track cooldowns, etc.
        /// </summary>
        public void SetTimestamp(string key, float time)
        {
            if (_timestamps == null) _timestamps = new Dictionary<string, float>();
            _timestamps[key] = time;
        }

        /// <summary>
        /// Get a stored timestamp. Returns the given fallback if not set.
        /// </summary>
        public float GetTimestamp(string key, float fallback = -9999f)
        {
            if (_timestamps != null && _timestamps.TryGetValue(key, out var t))
                return t;
            return fallback;
        }

        private Dictionary<string, object> _customData;

        /// <summary>
        /// Store per-player runtime data that passives can read/write.
        /// </summary>
        public void SetCustom<T>(string key, T value)
        {
            if (_customData == null) _customData = new Dictionary<string, object>();
            _customData[key] = value;
        }

        /// <summary>
        /// Get per-player runtime data. Returns fallback if not set or type mismatches.
        /// </summary>
        public T GetCustom<T>(string key, T fallback = default)
        {
            // A stored value of another type returns fallback instead of throwing.
            if (_customData != null && _customData.TryGetValue(key, out var val) && val is T typed)
                return typed;
            return fallback;
        }

        public int CacheVersion { get; set; }

        /// <summary>
        /// Rank the client currently draws for a talent: committed plus staged.
        /// </summary>
        public int GetEffectiveRank(string talentId)
        {
            State.Ranks.TryGetValue(talentId, out int committed);
            DraftRanks.TryGetValue(talentId, out int draft);
            return committed + draft;
        }
    }
}
