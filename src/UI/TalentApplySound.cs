using M2Core.Assets;
using UnityEngine;

namespace UI
{
    /// <summary>Plays a one-shot sound on the local player for the Apply button. The prefab is
    /// instantiated with <see cref="ZNetView"/> init temporarily forced off, so no networked object
    /// is created for it, and its <see cref="ZSFX"/> is attributed to the local player.</summary>
    internal static class TalentApplySound
    {
        private const string SoundPrefab = "sfx_runestone_activate";

        private static bool _warnedMissing;

        /// <summary>Plays the configured sound at the local player. A silent no-op if the prefab is unavailable.</summary>
        public static void Play()
        {
            Player player = Player.m_localPlayer;
            if (player == null)
                return;
            GameObject prefab = Find();
            if (prefab == null)
            {
                // Warns only once, so repeated Apply presses do not flood the log.
                if (!_warnedMissing)
                {
                    _warnedMissing = true;
                    TalentTree.Plugin.Log.LogWarning(
                        "[TalentApplySound] Valheim's 'sfx_runestone_activate' was not found; Apply plays no sound.");
                }
                return;
            }

            Transform anchor = player.m_head != null ? player.m_head : player.transform;
            GameObject go;
            // Forcing ZNetView init off keeps the instance out of the network. The previous value
            // is restored in finally, so an exception cannot leave the flag changed for later
            // spawns.
            bool wasForced = ZNetView.m_forceDisableInit;
            ZNetView.m_forceDisableInit = true;
            try
            {
                go = Object.Instantiate(prefab, anchor.position, anchor.rotation);
            }
            finally
            {
                ZNetView.m_forceDisableInit = wasForced;
            }

            var sfx = go.GetComponentInChildren<ZSFX>();
            if (sfx != null)
                sfx.SetSoundEffectCreator(player.GetZDOID());
        }

        /// <summary>Resolves the prefab through ZNetScene first, then through <see cref="AssetLookup"/>.
        /// It is accepted only if it carries a <see cref="ZSFX"/> and no particle system or light.</summary>
        private static GameObject Find()
        {
            var prefab = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(SoundPrefab) : null;
            if (prefab == null)
                prefab = AssetLookup.Find<GameObject>(SoundPrefab);
            if (prefab == null)
                return null;
            // Only a sound-only prefab is accepted, so Apply never spawns particles or lights.
            bool hasAudio = prefab.GetComponentInChildren<ZSFX>(true) != null;
            bool hasVisual = prefab.GetComponentInChildren<ParticleSystem>(true) != null
                || prefab.GetComponentInChildren<Light>(true) != null;
            return hasAudio && !hasVisual ? prefab : null;
        }
    }
}
