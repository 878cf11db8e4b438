using System;
using System.Collections.Generic;


namespace Core
{
    public static class TalentRegistry
    {
        // Content sources listen here to register their talents.
        public static event Action ContentRegistration;
        // Fires when the registered set changes.
        public static event Action RegistryChanged;

        /// <summary>
        /// Default comparer, so ids are case-sensitive here, unlike the case-insensitive maps in
        /// TalentRouteService.
        /// </summary>
        private static readonly Dictionary<string, TalentDefinition> _defs =
            new Dictionary<string, TalentDefinition>();

        public static IEnumerable<TalentDefinition> All => _defs.Values;

        public static int Count => _defs.Count;

        public static void Register(TalentDefinition def)
        {
            if (def == null) throw new ArgumentNullException(nameof(def));
            if (string.IsNullOrEmpty(def.Id)) throw new ArgumentException("TalentDefinition.Id must be set.");

            // A duplicate throws instead of replacing; to re-register an id, Unregister it first.
            if (_defs.ContainsKey(def.Id))
                throw new InvalidOperationException("Duplicate talent id: " + def.Id);

            _defs.Add(def.Id, def);
            // Fires once per registration, not once per batch.
            RegistryChanged?.Invoke();
        }

        /// <summary>
        /// Drops a definition a registrant no longer claims.
        /// </summary>
        /// <returns>False when the id was not registered.</returns>
        public static bool Unregister(string id)
        {
            if (string.IsNullOrEmpty(id) || !_defs.Remove(id))
            {
                return false;
            }

            RegistryChanged?.Invoke();
            return true;
        }

        /// <summary>
        /// A null id throws ArgumentNullException from the dictionary instead of returning false.
        /// </summary>
        public static bool TryGet(string id, out TalentDefinition def) => _defs.TryGetValue(id, out def);

        // Throws when the id is unknown. Only for statics whose registration this plugin owns;
        // orphaned data (saves, other mods' bindings) goes through TryGet.
        public static TalentDefinition Get(string id) => _defs[id];

        public static void RegisterAllDefaults()
        {
            // Only raises the event; with no listeners nothing gets registered.
            ContentRegistration?.Invoke();
        }
    }
}
