using System;
using System.Collections.Generic;

namespace Core
{
    /// <summary>
    /// Mirrors talent <see cref="TalentCache"/> flags and float values into the player's ZDO so that
    /// other machines can read talent state for a player without needing the live
    /// <see cref="TalentRuntime"/> object.
    ///
    /// Only keys registered through <see cref="RegisterFlag"/> and <see cref="RegisterFloat"/> are synced.
    /// </summary>
    public static class ZdoSyncService
    {
        /// <summary>
        /// Lists keep registration order, and Contains makes repeated registration a no-op.
        /// </summary>
        private static readonly List<string> _flags = new List<string>();
        private static readonly List<string> _floats = new List<string>();

        /// <summary>Registers a cache flag key whose presence should be mirrored onto the ZDO.</summary>
        public static void RegisterFlag(string cacheKey)
        {
            if (!_flags.Contains(cacheKey))
                _flags.Add(cacheKey);
        }

        /// <summary>
        /// Registers a cache float key whose value should be mirrored onto the ZDO.
        /// </summary>
        public static void RegisterFloat(string cacheKey)
        {
            if (!_floats.Contains(cacheKey))
                _floats.Add(cacheKey);
        }

        /// <summary>
        /// Writes the current cache state onto the player's ZDO.
        ///
        /// Flags that are not set and floats that are zero are cleared rather than left stale.
        /// </summary>
        public static void Sync(TalentRuntime rt)
        {
            // With nothing registered the ZDO is never touched.
            if (_flags.Count == 0 && _floats.Count == 0)
                return;

            // Without a player, network view or ZDO the sync is skipped. The next Sync writes the
            // full state again.
            if (rt?.Player == null)
                return;

            ZNetView view = rt.Player.m_nview;
            if (view == null)
                return;

            ZDO zdo = view.GetZDO();
            if (zdo == null)
                return;

            foreach (string key in _flags)
            {
                // Every registered key is written or cleared on each call, so a flag removed by a
                // rebuild does not stay set for other machines.
                if (rt.Cache.HasFlag(key))
                    zdo.Set(key, true);
                else
                    zdo.ClearInt(key);
            }

            foreach (string key in _floats)
            {
                float value = rt.Cache.GetFloat(key, 0f);
                // Zero is cleared rather than stored, so a reader that defaults to 0 sees the same
                // value.
                if (value != 0f)
                    zdo.Set(key, value);
                else
                    zdo.ClearFloat(key);
            }
        }
    }

    /// <summary>
    /// Clearing a key sets it to zero, and only when a non-zero value is stored.
    /// </summary>
    public static class ZdoValues
    {
        /// <summary>
        /// String overloads hash the key with GetStableHashCode and delegate to the hash overloads.
        /// </summary>
        public static void ClearInt(this ZDO zdo, string key) => ClearInt(zdo, key.GetStableHashCode());
        public static void ClearInt(this ZDO zdo, int hash)
        {
            // Writes only when a non-zero value is stored, so a missing or zero key causes no
            // write.
            if (zdo.GetInt(hash, out int value) && value != 0)
                zdo.Set(hash, 0, false);
        }

        public static void ClearFloat(this ZDO zdo, string key) => ClearFloat(zdo, key.GetStableHashCode());
        public static void ClearFloat(this ZDO zdo, int hash)
        {
            if (zdo.GetFloat(hash, out float value) && value != 0f)
                zdo.Set(hash, 0f);
        }

        public static void ClearLong(this ZDO zdo, int hash)
        {
            if (zdo.GetLong(hash, 0L) != 0L)
                zdo.Set(hash, 0L);
        }
    }
}
