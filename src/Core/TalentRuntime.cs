using System.Collections.Generic;

namespace Core
{
    public sealed class TalentRuntime
    {
        public Player Player { get; set; }
        /// <summary>
        /// The private setter keeps one State object; loading copies fields into it.
        /// </summary>
        public TalentState State { get; private set; } = new TalentState();
        
        public TalentCache Cache { get; set; } = TalentCache.CreateDefault();
        
        /// <summary>
        /// A new runtime starts dirty so the first rebuild runs.
        /// </summary>
        public bool IsDirty { get; set; } = true;

        // Redistribution staging: pending ranks awaiting commit. Ranks the player
        // would own if the draft is committed.
        public Dictionary<string, int> DraftRanks { get; } = new Dictionary<string, int>();

        // Per-player transient effect state (e.g. a proc's internal cooldown clock);
        // NOT persisted.
        private Dictionary<string, float> _timestamps;
        public void SetTimestamp(string key, float time)
        {
            if (_timestamps == null) _timestamps = new Dictionary<string, float>();
            _timestamps[key] = time;
        }
        public float GetTimestamp(string key, float fallback = -9999f)
        {
            // A key that was never set returns the fallback.
            return (_timestamps != null && _timestamps.TryGetValue(key, out float t)) ? t : fallback;
        }
        
        // Generic per-player custom data container
        private Dictionary<string, object> _customData;

        public void SetCustom<T>(string key, T value)
        {
            if (_customData == null) _customData = new Dictionary<string, object>();
            _customData[key] = value;
        }

        public T GetCustom<T>(string key, T fallback = default)
        {
            // A value of another type returns the fallback instead of throwing.
            if (_customData != null && _customData.TryGetValue(key, out var val) && val is T t)
                return t;
            return fallback;
        }
        
        // Generation of the cache; a new number from one counter on every rebuild so consumers
        // can tell when the cache changed.
        public int CacheVersion { get; set; } = 0;

        public int GetEffectiveRank(string talentId)
        {
            // Effective rank is committed plus staged: 2 committed and 1 staged give 3.
            int trunk = State.Ranks.TryGetValue(talentId, out int r) ? r : 0;
            int draft = DraftRanks.TryGetValue(talentId, out int d) ? d : 0;
            return trunk + draft;
        }
    }
}
