// Stand-in for ServerSync (config and version sync between server and clients): here only the
// version check a connecting peer gets; there is no second machine to sync with.
using System;
using System.Collections.Generic;

namespace ServerSync
{
    public class ConfigSync
    {
        /// <summary>Every ConfigSync made, so the host can check a connecting peer against each.</summary>
        public static readonly List<ConfigSync> All = new List<ConfigSync>();

        public string Name { get; }
        public string DisplayName { get; set; }
        public string CurrentVersion { get; set; }
        public string MinimumRequiredVersion { get; set; }
        public bool ModRequired { get; set; }
        public bool IsLocked { get; set; }

        public ConfigSync(string name)
        {
            Name = name;
            All.Add(this);
        }

        /// <summary>
        /// Whether a peer with this mod version (null or empty: without the mod) may connect. Without the
        /// mod a peer is refused when it is required; with it, when its version is below the minimum.
        /// </summary>
        public bool AcceptsPeer(string peerVersion, out string reason)
        {
            reason = null;
            string name = DisplayName ?? Name;
            if (string.IsNullOrEmpty(peerVersion))
            {
                if (ModRequired) reason = $"{name} is not installed; version {MinimumRequiredVersion ?? CurrentVersion} or newer is required.";
            }
            else if (MinimumRequiredVersion != null && (!Version.TryParse(peerVersion, out Version version) || version < new Version(MinimumRequiredVersion)))
            {
                reason = $"{name} {peerVersion} is too old; version {MinimumRequiredVersion} or newer is required.";
            }
            return reason == null;
        }
    }
}
