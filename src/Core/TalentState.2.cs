/*
 * Saved talent data: a version number, committed ranks by talent id, and bonus points.
 */
using System.Collections.Generic;

namespace Core
{
    public sealed class TalentState
    {
        public int Version { get; set; } = 0;

        public Dictionary<string, int> Ranks { get; set; } = new Dictionary<string, int>();

        public int BonusPoints { get; set; } = 0;
    }
}
