using SkillsReworked.Api;

namespace Talents.Shared;

// Which player a death is credited to.
internal static class KillCredit
{
    /// <summary>
    /// Players, tamed creatures and the Players faction are never enemies.
    /// </summary>
    internal static bool IsEnemy(Character dying) =>
        !dying.IsPlayer() && !dying.IsTamed() && dying.m_faction != Character.Faction.Players;

    // The attacker of the last hit when it has one; otherwise the player whose peer owns the
    // damage credit recorded for the dying character.
    internal static Player Killer(Character dying, HitData lastHit)
    {
        if (lastHit == null) return null;
        // A non-player attacker gives null, with no fallback to damage credit.
        if (!lastHit.m_attacker.IsNone()) return lastHit.GetAttacker() as Player;

        long peer = 0;
        // Only hits without an attacker fall back to the recorded damage credit.
        if (!SkillsReworkedApi.TryGetDamageCreditPeer(dying, ref peer)) return null;

        foreach (var player in Player.GetAllPlayers())
        {
            var zdo = player.m_nview != null ? player.m_nview.GetZDO() : null;
            // The peer is matched against the owner of each player's ZDO.
            if (zdo != null && zdo.GetOwner() == peer) return player;
        }

        return null;
    }

    internal static bool TryKiller(Character dying, HitData lastHit, out Player killer, out ZDO zdo)
    {
        killer = Killer(dying, lastHit);
        zdo = killer != null && killer.m_nview != null && killer.m_nview.IsValid() ? killer.m_nview.GetZDO() : null;
        // True only when the killer has a valid network view and ZDO.
        return zdo != null;
    }
}
