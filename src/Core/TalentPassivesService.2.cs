using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using Newtonsoft.Json;
using UnityEngine;

namespace Core
{
    /// <summary>
    /// Wiring for the passive reactive layer:
    ///   - Creates and registers SE_TalentPassives with Jotunn on first use
    ///   - Syncs the TalentRuntime cache onto the player's effect
    ///   - Removes the effect from a player on request
    /// </summary>
    public static class TalentPassivesService
    {
        // Effect name used both for the object name and the stable hash.
        const string EffectName = "TT_TalentPassives";

        /// <summary>
        /// Static state is shared for the process lifetime. Once set, registration is never undone.
        /// </summary>
        static bool _registered;
        static int _effectHash;

        /// <summary>
        /// Idempotent: safe to call at boot and again on every player spawn.
        /// </summary>
        public static void Register()
        {
            if (_registered) return;

            var se = ScriptableObject.CreateInstance<SE_TalentPassives>();
            se.name = EffectName;
            se.m_name = "";        // HUD label suppressed — internal effect, no in-game icon
            se.m_tooltip = "";
            se.m_icon = null;
            // A ttl of 0 keeps the effect from timing out on its own.
            se.m_ttl = 0f;
            se.ResetToDefault();

            var custom = new CustomStatusEffect(se, fixReference: false);
            ItemManager.Instance.AddStatusEffect(custom);
            // The same stable hash of EffectName is used for lookup, adding and removal.
            _effectHash = EffectName.GetStableHashCode();
            _registered = true;
        }

        /// <summary>Overwrite the player's SE_TalentPassives cache with the runtime payload.</summary>
        public static void SyncToPlayer(TalentRuntime rt)
        {
            if (!_registered) return;
            if (rt?.Player == null) return;

            var nview = rt.Player.m_nview;
            // Requires a valid ZNetView, so nothing is added before the player is networked.
            if (nview == null || !nview.IsValid()) return;

            var seMan = rt.Player.GetSEMan();
            if (seMan == null) return;

            var se = seMan.GetStatusEffect(_effectHash) as SE_TalentPassives;
            if (se == null)
            {
                // Adds the effect only when it is missing, so repeated syncs reuse one instance.
                se = seMan.AddStatusEffect(_effectHash, resetTime: true, itemLevel: 0, skillLevel: 0f, itemQuality: -1) as SE_TalentPassives;
            }

            if (se != null)
            {
                se.SyncFromCache(rt.Cache);
            }
        }

        /// <summary>Remove the effect from the player.</summary>
        public static void RemoveFromPlayer(Player player)
        {
            if (!_registered) return;
            if (player == null) return;
            var seMan = player.GetSEMan();
            seMan?.RemoveStatusEffect(_effectHash, quiet: true);
        }
    }
}
