using Jotunn.Managers;
using Integration;
using UnityEngine;
using UnityEngine.UI;

namespace Core
{
    public struct StatProgressionRow
    {
        public string Label;
        public string[] Values;
        public bool Planned;
    }

    public interface IStatProgressionProvider
    {
        /// <summary>
        /// One row per stat, each with a value per rank up to maxRank; may be empty.
        /// </summary>
        StatProgressionRow[] GetProgressionRows(int maxRank);

        /// <summary>
        /// The cache key whose value the rows describe.
        /// </summary>
        string CacheKey { get; }
    }
}
