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
        /// Nullable, so a provider may return no row for a given maximum rank.
        /// </summary>
        StatProgressionRow? GetProgressionRow(int maxRank);
    }
}
