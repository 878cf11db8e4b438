/*
 * Copies the registered talent cache keys into the player's ZDO. Keys are registered at most once
 * each, and every Sync call writes each registered key. Sync does nothing until at least one key
 * is registered.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Core
{
    public static class ZdoSyncService
    {
        public static void RegisterFlag(string cacheKey)
        {
            if (!_flags.Contains(cacheKey)) _flags.Add(cacheKey);
        }

        public static void RegisterFloat(string cacheKey)
        {
            if (!_floats.Contains(cacheKey)) _floats.Add(cacheKey);
        }

        public static void Sync(TalentRuntime rt)
        {
            if (_flags.Count == 0 && _floats.Count == 0) return;
            if (rt?.Player == null) return;

            var view = rt.Player.m_nview;
            if (view == null) return;

            var zdo = view.GetZDO();
            if (zdo == null) return;

            foreach (var key in _flags)
            {
                if (rt.Cache.HasFlag(key)) zdo.Set(key, true);
                else ZdoValues.ClearInt(zdo, key);
            }

            foreach (var key in _floats)
            {
                float v = rt.Cache.GetFloat(key, 0f);
                // A zero value is cleared instead of written, so a missing key and zero read the
                // same; flags follow the same rule, with true written and false cleared.
                if (v != 0f) zdo.Set(key, v);
                else ZdoValues.ClearFloat(zdo, key);
            }
        }

        private static readonly List<string> _flags = new List<string>();
        private static readonly List<string> _floats = new List<string>();
    }
}
