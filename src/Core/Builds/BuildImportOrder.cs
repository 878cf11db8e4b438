using System;
using System.Collections.Generic;

namespace Core.Builds
{
    /// <summary>
    /// The order a build is staged in: inside-out, inner rings first.
    /// </summary>
    public static class BuildImportOrder
    {
        /// <summary>
        /// Sorted by ring, then by id (ordinal) within a ring.
        /// </summary>
        public static List<string> Sort(IEnumerable<string> ids, Func<string, int> ringOf)
        {
            // Example: rings b:1, a:1, c:0 sort to c, a, b.
            var list = new List<string>(ids);
            list.Sort((x, y) =>
            {
                int c = ringOf(x).CompareTo(ringOf(y));
                return c != 0 ? c : string.CompareOrdinal(x, y);
            });
            return list;
        }

        /// <summary>
        /// Raises every talent the build wants through <paramref name="tryStageOne"/>, ring by ring.
        ///
        /// Each ring is repeated until nothing moves, and the whole pass is repeated until no ring moves,
        /// so a talent whose connection is staged later in the pass still gets its turn.
        /// </summary>
        /// <returns>Levels raised.</returns>
        public static int StageInsideOut(
            IEnumerable<string> ids,
            Func<string, int> ringOf,
            Func<string, bool> wantsMore,
            Func<string, bool> tryStageOne)
        {
            var byRing = new List<List<string>>();
            int depth = 0;
            foreach (var id in Sort(ids, ringOf))
            {
                int ring = ringOf(id);
                // Relies on the sort keeping equal rings together. Each new ring value opens a new
                // group.
                if (byRing.Count == 0 || ring != depth)
                    byRing.Add(new List<string>());
                byRing[byRing.Count - 1].Add(id);
                depth = ring;
            }

            int staged = 0;
            bool moved;
            // The whole pass repeats while anything was staged, so it ends only after a full pass
            // stages nothing.
            do
            {
                moved = false;
                foreach (var rung in byRing)
                {
                    bool settled;
                    do
                    {
                        settled = false;
                        foreach (var id in rung)
                        {
                            // Each true from tryStageOne must raise the rank or make wantsMore
                            // false, otherwise this loop never ends.
                            while (wantsMore(id) && tryStageOne(id))
                            {
                                staged++;
                                settled = true;
                                moved = true;
                            }
                        }
                    } while (settled);
                }
            } while (moved);

            // Counts single levels. A talent raised three times adds 3.
            return staged;
        }
    }
}
