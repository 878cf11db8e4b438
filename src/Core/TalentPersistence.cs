/*
 * Stores a player's talent state as JSON under one custom-data key and restores it into a runtime.
 * LoadInto copies version, bonus points and ranks onto the runtime's existing state object, whose
 * setter is private, then marks the runtime dirty so the next rebuild recomputes its cache.
 * SaveFrom serializes the whole state back under the same key. Both return quietly without a
 * player or custom-data map, and JSON failures are logged as warnings rather than thrown.
 */
using System;
using Newtonsoft.Json;


namespace Core
{
    public static class TalentPersistence
    {
        private const string Key = "talents.state";

        public static void LoadInto(TalentRuntime rt)
        {
            if (rt == null || rt.Player == null) return;
            if (rt.Player.m_customData == null) return;

            if (!rt.Player.m_customData.TryGetValue(Key, out string json) || string.IsNullOrEmpty(json))
                return;

            try
            {
                var loadedState = JsonConvert.DeserializeObject<TalentState>(json);
                if (loadedState != null)
                {
                    rt.State.Version = loadedState.Version;
                    rt.State.BonusPoints = loadedState.BonusPoints;
                    // A save whose ranks map is missing or null becomes an empty dictionary, so
                    // later code can index Ranks without null checks.
                    rt.State.Ranks = loadedState.Ranks ?? new System.Collections.Generic.Dictionary<string, int>();
                    
                    rt.IsDirty = true;
                }
            }
            catch (Exception e)
            {
                TalentTree.Plugin.Log.LogWarning("Failed to load talent state: " + e.Message);
            }
        }

        public static void SaveFrom(TalentRuntime rt)
        {
            if (rt == null || rt.Player == null) return;
            if (rt.Player.m_customData == null) return;

            try
            {
                string json = JsonConvert.SerializeObject(rt.State);
                rt.Player.m_customData[Key] = json;
            }
            catch (Exception e)
            {
                TalentTree.Plugin.Log.LogWarning($"SaveFrom failed: {e.Message}");
            }
        }
    }
}
