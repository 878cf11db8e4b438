using HarmonyLib;
using SkillsReworked.Api;
using Talents.Hunter;

namespace Talents.Shared;

// Followership of a player's tamed creatures, read off the creature's own ZDO: s_follow
// holds the name of the player the creature follows.
public static class Followers
{
    // True when the creature follows this player. Null-safe: no creature, a wild one, no
    // name, or no player.
    public static bool Follows(Character creature, Player player)
    {
        var name = LeaderName(creature);
        // Matches by player name, so two players sharing a name would both count.
        return name != null && player != null && name == player.GetPlayerName();
    }

    // The player this creature follows, found by name among the players that are here.
    public static Player Leader(Character creature)
    {
        var name = LeaderName(creature);
        if (name == null) return null;

        // Only players currently loaded here are searched; the first one with the name wins.
        foreach (var player in Player.GetAllPlayers())
            if (player.GetPlayerName() == name) return player;

        return null;
    }

    // The leader's ZDO, or null when there is none.
    public static ZDO LeaderZdo(Character creature)
    {
        var player = Leader(creature);
        return player != null && player.m_nview != null ? player.m_nview.GetZDO() : null;
    }

    private static string LeaderName(Character creature)
    {
        // Players and untamed creatures never have a leader.
        if (creature == null || creature.IsPlayer() || !creature.IsTamed()) return null;

        var view = creature.m_nview;
        if (view == null || !view.IsValid()) return null;

        // Read from the ZDO, so it works on clients that do not own the creature.
        var name = view.GetZDO().GetString(ZDOVars.s_follow, "");
        // An empty s_follow means the creature follows nobody.
        return string.IsNullOrEmpty(name) ? null : name;
    }
}
