using M2Core.Content;

namespace Core
{
    /// <summary>
    /// Talent passives reach the player as one status effect that carries the rebuilt cache.
    /// </summary>
    public static class TalentPassivesService
    {
        private static bool _registered;

        public static void Register()
        {
            // Guard against adding a second status effect on repeated calls.
            if (_registered) return;

            var effect = UnityEngine.ScriptableObject.CreateInstance<SE_TalentPassives>();
            effect.name = "TT_TalentPassives";
            effect.m_name = "";
            effect.m_tooltip = "";
            effect.m_icon = null;
            effect.m_ttl = 0f;
            
            effect.ResetToDefault();

            ObjectDbContent.AddStatusEffect(effect);
            // Must stay the same string as effect.name; every lookup and removal goes through this
            // hash.
            _effectHash = "TT_TalentPassives".GetStableHashCode();
            _registered = true;
        }

        /// <summary>
        /// Hash of the registered status effect, computed once at registration.
        /// </summary>
        private static int _effectHash;

        /// <summary>
        /// Syncs the current talent passives to the local player's SE Manager.
        /// If the effect isn't active yet, it will add it.
        /// </summary>
        public static void SyncToPlayer(TalentRuntime rt)
        {
            // Before Register, _effectHash is still 0, so nothing may run.
            if (!_registered) return;
            if (rt?.Player == null) return;

            // Only proceed while the player's network view is valid.
            ZNetView nview = rt.Player.m_nview;
            if (nview == null || !nview.IsValid()) return;

            SEMan semMan = rt.Player.GetSEMan();
            if (semMan == null) return;

            // The existing instance is reused so repeated syncs update one effect instead of
            // stacking copies.
            var existing = semMan.GetStatusEffect(_effectHash) as SE_TalentPassives;
            if (existing == null)
            {
                // Add it if missing
                existing = semMan.AddStatusEffect(_effectHash, true) as SE_TalentPassives;
            }

            if (existing != null)
            {
                existing.SyncFromCache(rt.Cache);
            }
        }

        public static void RemoveFromPlayer(Player player)
        {
            if (!_registered) return;
            if (player == null) return;
            SEMan semMan = player.GetSEMan();
            // A missing SEMan is tolerated and nothing is removed.
            semMan?.RemoveStatusEffect(_effectHash, true);
        }
    }
}
