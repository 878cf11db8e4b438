/*
 * Holds talent definitions in one static dictionary keyed by Id. Content adds itself by
 * subscribing to ContentRegistration, which RegisterAllDefaults raises. Every successful Register
 * or Unregister raises RegistryChanged.
 */
using System;
using System.Collections.Generic;

namespace Core
{
    public static class TalentRegistry
    {
        private static readonly Dictionary<string, TalentDefinition> _defs = new();

        public static IEnumerable<TalentDefinition> All => _defs.Values;

        public static int Count => _defs.Count;

        public static event Action ContentRegistration;

        public static event Action RegistryChanged;

        public static void Register(TalentDefinition def)
        {
            if (def == null) throw new ArgumentNullException(nameof(def));
            if (string.IsNullOrEmpty(def.Id)) throw new ArgumentException("TalentDefinition.Id must be set.");
            // Ids are compared case-sensitively by the default comparer, so ids that differ only
            // in case are separate entries.
            if (_defs.ContainsKey(def.Id)) throw new InvalidOperationException("Duplicate talent id: " + def.Id);
            _defs.Add(def.Id, def);
            RegistryChanged?.Invoke();
        }

        public static bool Unregister(string id)
        {
            if (string.IsNullOrEmpty(id)) return false;
            // Removing an absent id raises no event.
            if (!_defs.Remove(id)) return false;
            RegistryChanged?.Invoke();
            return true;
        }

        public static bool TryGet(string id, out TalentDefinition def) => _defs.TryGetValue(id, out def);

        /// <summary>
        /// Unlike TryGet, a missing id throws KeyNotFoundException.
        /// </summary>
        public static TalentDefinition Get(string id) => _defs[id];

        public static void RegisterAllDefaults()
        {
            ContentRegistration?.Invoke();
        }
    }
}
