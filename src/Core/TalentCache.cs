using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Generic string-keyed cache for talent effect values.
    ///
    /// Holds float values and boolean flags.
    /// Use the typed helpers below for float keys.
    /// </summary>
    public sealed class TalentCache
    {
        // Storage

        private Dictionary<string, float> _floats;
        /// <summary>
        /// Both stores are created on first write. Reads and ClearFlag handle their absence.
        /// </summary>
        private HashSet<string> _flags;

        // Float helpers — the most common case

        public void SetFloat(string key, float value)
        {
            if (_floats == null) _floats = new Dictionary<string, float>();
            _floats[key] = value;
        }

        public float GetFloat(string key, float fallback = 0f)
        {
            if (_floats != null && _floats.TryGetValue(key, out float v))
                return v;
            return fallback;
        }

        /// <summary>Adds to a float key, initialising from fallback if missing.</summary>
        public void AddFloat(string key, float amount, float fallback = 0f)
            => SetFloat(key, GetFloat(key, fallback) + amount);

        /// <summary>Multiplies a float key, initialising from fallback if missing.</summary>
        public void MultiplyFloat(string key, float factor, float fallback = 1f)
            => SetFloat(key, GetFloat(key, fallback) * factor);

        // Flag helpers (boolean talent unlocks)

        public void SetFlag(string key) { if (_flags == null) _flags = new HashSet<string>(); _flags.Add(key); }
        public bool HasFlag(string key) => _flags != null && _flags.Contains(key);
        /// <summary>
        /// Does nothing when no flag has ever been set.
        /// </summary>
        public void ClearFlag(string key) { _flags?.Remove(key); }

        // Creation

        /// <summary>
        /// A basic TalentCache.
        /// </summary>
        public static TalentCache CreateDefault() => new TalentCache();
    }
}
