/*
 * Holds one dot-prefixed string key naming Valkyrie duel-series runtime state.
 */
namespace Talents.Shared
{
    public static class RuntimeKeys
    {
        public const string ValkyrieDuelSeriesState = "valk.duel_series_state";
    }
}
