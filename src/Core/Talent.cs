/*
 * Starts the fluent builder chain for a talent with the given id.
 */
namespace Core;

public static class Talent
{
    public static TalentBuilder New(string id) => new TalentBuilder(id);
}
