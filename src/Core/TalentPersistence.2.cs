/*
 * Loads and saves a player's TalentState as JSON under one key in the player's m_customData;
 * LoadInto fills an existing runtime and marks it dirty, so the next rebuild derives a cache from
 * the loaded ranks.
 */
using Jotunn;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Core
{
    public static class TalentPersistence
    {
        private const string Key = "talents.state";

        public static void LoadInto(TalentRuntime rt)
        {
            if (rt == null || rt.Player == null) return;
            if (rt.Player.m_customData == null) return;

            // A missing key or an empty string leaves State at its defaults.
            if (!rt.Player.m_customData.TryGetValue(Key, out var raw) || string.IsNullOrEmpty(raw))
                return;

            try
            {
                var loaded = JsonConvert.DeserializeObject<TalentState>(raw);
                if (loaded != null)
                {
                    rt.State.Version = loaded.Version;
                    rt.State.BonusPoints = loaded.BonusPoints;
                    // State has a private setter, so the loaded values are copied into it field by
                    // field, and a null Ranks becomes an empty dictionary.
                    rt.State.Ranks = loaded.Ranks ?? new Dictionary<string, int>();

                    rt.IsDirty = true;
                }
            }
            catch (System.Exception ex)
            {
                // A parse failure keeps whatever State held before.
                Logger.LogWarning($"Failed to load talent state: {ex.Message}");
            }
        }

        public static void SaveFrom(TalentRuntime rt)
        {
            if (rt == null || rt.Player == null) return;
            if (rt.Player.m_customData == null) return;

            try
            {
                rt.Player.m_customData[Key] = JsonConvert.SerializeObject(rt.State);
            }
            catch (System.Exception ex)
            {
                Logger.LogWarning($"SaveFrom failed: {ex.Message}");
            }
        }
    }
}
