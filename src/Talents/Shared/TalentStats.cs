/*
 * Immutable data holders for stats. StatDef names a stat and its grouping. StatRow describes one
 * displayed row for a stat, with a form, a scale and optional key overrides.
 */
namespace Talents.Shared
{
    public sealed class StatDef
    {
        public readonly string Id;
        public readonly string NameKey;
        public readonly StatGroup Group;
        public readonly bool Searchable;
        public readonly string ToolNameEn;

        /// <summary>
        /// Only id and nameKey are required. By default a stat is searchable and has no group and
        /// no English tool name.
        /// </summary>
        public StatDef(
            string id,
            string nameKey,
            StatGroup group = StatGroup.None,
            bool searchable = true,
            string toolNameEn = null)
        {
            Id = id;
            NameKey = nameKey;
            Group = group;
            Searchable = searchable;
            ToolNameEn = toolNameEn;
        }
    }

    public readonly struct StatRow
    {
        public readonly string StatId;
        public readonly StatForm Form;
        public readonly float Scale;

        // Optional per-row key overrides.
        public readonly string BaseKey;
        public readonly string SuffixKey;
        public readonly string UnitKey;
        public readonly bool AffectsOthers;

        public readonly string LabelKey;

        /// <summary>
        /// Key overrides and the label default to null and AffectsOthers to false, so a row built
        /// from id, form and scale alone carries no overrides.
        /// </summary>
        public StatRow(
            string statId,
            StatForm form,
            float scale,
            string baseKey = null,
            string suffixKey = null,
            string unitKey = null,
            bool affectsOthers = false,
            string labelKey = null)
        {
            StatId = statId;
            Form = form;
            Scale = scale;
            BaseKey = baseKey;
            SuffixKey = suffixKey;
            UnitKey = unitKey;
            AffectsOthers = affectsOthers;
            LabelKey = labelKey;
        }
    }
}
