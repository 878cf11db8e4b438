using Jotunn.Managers;
using Integration;
using UnityEngine;
using UnityEngine.UI;

namespace Core
{
    /// <summary>
    /// One talent's effect: applies a given rank to the cache and builds per-rank display text.
    /// </summary>
    public interface ITalentEffect
    {
        void Apply(TalentCache cache, int rank);
        string[] GetRankLines(int maxRank); // returns display text per rank
    }
}
