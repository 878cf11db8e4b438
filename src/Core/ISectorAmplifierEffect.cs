using System.Linq;
using Jotunn.Managers;
using Integration;
using UnityEngine;
using UnityEngine.UI;

namespace Core
{
    /// <summary>
    /// Extension interface for sector keystones that amplify Minor bonuses.
    /// A keystone implementing this interface receives amplification from all active Minor nodes in its sector.
    /// </summary>
    public interface ISectorAmplifierEffect
    {
        /// <summary>
        /// Unique cache key for this amplifier effect.
        /// </summary>
        string CacheKey { get; }

        /// <summary>
        /// Compute amplification bonus for this sector's Minors.
        /// </summary>
        /// <param name="sectorMinorSubtotal">Sum of all active Minor bonuses in this sector</param>
        /// <param name="activeCount">Number of active Minor nodes in this sector</param>
        /// <returns>Additional bonus value from this amplifier effect</returns>
        float GetBonus(float sectorMinorSubtotal, int activeCount);
    }
}
