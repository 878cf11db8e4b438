using System;
using System.Collections.Generic;
using System.Linq;
using Integration;

namespace Core.Builds
{
    /// <summary>Names for saved builds: generated ones, rename choices, and keeping names apart.</summary>
    public static class BuildNameService
    {
        /// <summary>
        /// The build's sectors, most ranks first, at most two of them ("Warrior / Berserker"); unique
        /// within the library.
        /// </summary>
        public static string NewName(ResolvedBuild build, BuildLibrary library)
        {
            IEnumerable<string> sectors = build == null ? Enumerable.Empty<string>() : build.Ranks
                .Where(r => TalentRegistry.TryGet(r.Key, out _))
                .GroupBy(r => TalentRegistry.Get(r.Key).SectorId, StringComparer.Ordinal)
                .OrderByDescending(g => g.Sum(r => r.Value)).ThenBy(g => g.Key, StringComparer.Ordinal)
                .Take(2).Select(g => SectorRegistry.Get(g.Key)?.DisplayName ?? g.Key);
            string name = BuildShareText.CleanName(string.Join(" / ", sectors));
            return Unique(name.Length > 0 ? name : TalentLocalization.T("tt_ui_builds"), library, null);
        }

        /// <summary>
        /// The generated name, then the names of the build's keystones (inner rings first, at most
        /// <paramref name="maxKeystones"/>); none equal to the current name. None for a build that no longer reads.
        /// </summary>
        public static IEnumerable<string> RenameChoices(ResolvedBuild build, BuildLibrary library, SavedBuild current, int maxKeystones)
        {
            var choices = new List<string>();
            if (build == null) return choices;
            var keystones = build.Ranks.Keys
                .Select(id => TalentRegistry.TryGet(id, out TalentDefinition def) ? def : null)
                .Where(def => def != null && def.Tier == NodeTier.Keystone)
                .OrderBy(def => def.Ring).ThenBy(def => def.Id, StringComparer.Ordinal)
                .Take(Math.Max(0, maxKeystones))
                .Select(def => BuildShareText.CleanName(TalentLocalization.TranslateSmart(def.NameKey)));
            foreach (string name in keystones.Prepend(NewName(build, null)))
                if (name.Length > 0 && name != current?.Name && !choices.Contains(name)) choices.Add(name);
            return choices;
        }

        /// <summary>The name, or "name (2)", "name (3)" … so that no build but <paramref name="except"/> has it.</summary>
        public static string Unique(string name, BuildLibrary library, SavedBuild except)
        {
            string candidate = name;
            for (int n = 2; library != null && library.Builds.Any(b => b != except && b.Name == candidate); n++)
                candidate = $"{name} ({n})";
            return candidate;
        }
    }
}
