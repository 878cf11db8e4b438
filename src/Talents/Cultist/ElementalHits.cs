using System.Collections.Generic;
using UnityEngine;

namespace Talents.Cultist {
  /// <summary>
  /// Shared questions for the handlers that react to the hits a Cultist lands: which element a hit
  /// carries, the server clock in milliseconds, and who counts as an enemy in range.
  /// </summary>
  internal static class ElementalHits {
    /// <summary>Share of a hit's damage the element must make up before a talent counts it.</summary>
    internal const float MinElementShare = 0.25f;

    /// <summary>
    /// Whether <paramref name="hit"/> delivers at least <see cref="MinElementShare"/> of itself as
    /// the given element.
    /// </summary>
    internal static bool Carries(HitData hit, float element) =>
      element > 0f && element >= MinElementShare * hit.m_damage.GetTotalDamage();

    /// <summary>Now, in the server clock's milliseconds.</summary>
    internal static long NowMs() => (long)(ZNet.instance.GetTimeSeconds() * 1000.0);

    /// <summary>Seconds as the milliseconds they shorten to in a ZDO.</summary>
    internal static long Ms(float seconds) => (long)(seconds * 1000f);

    /// <summary>
    /// Whether <paramref name="target"/> is a living, untamed non-player the attacker counts an
    /// enemy. With an attacker on hand the game's own <c>BaseAI.IsEnemy</c> is asked; without one
    /// anything outside the players' faction counts.
    /// </summary>
    internal static bool IsEnemyOf(Character attacker, Character target) {
      // Dead, player and tamed targets are ruled out before either enemy test, so a tamed creature
      // never counts, with or without an attacker.
      if (target == null || target.IsDead() || target.IsPlayer() || target.IsTamed()) return false;
      if (attacker != null) return BaseAI.IsEnemy(attacker, target);
      return target.m_faction != Character.Faction.Players;
    }
    /// <summary>
    /// Fills <paramref name="into"/> with every character within <paramref name="radius"/> of
    /// <paramref name="origin"/> that the attacker counts an enemy of.
    /// </summary>
    internal static List<Character> EnemiesAround(Vector3 origin, float radius, Character attacker,
                                                  List<Character> into) {
      // The list is cleared first so a reused buffer carries nothing over from its last caller.
      into.Clear();
      Character.GetCharactersInRange(origin, radius, into);
      // Walking backwards lets RemoveAt drop entries without skipping the one that slides into the
      // freed slot.
      for (int i = into.Count - 1; i >= 0; i--)
        if (!IsEnemyOf(attacker, into[i])) into.RemoveAt(i);
      return into;
    }

    /// <summary>The hit's attacker, if loaded — the <c>IsEnemyOf</c> input.</summary>
    internal static Character Attacker(HitData hit) {
      // Null when the scene is down or the attacker isn't loaded; IsEnemyOf then falls back to the
      // faction test.
      GameObject go = ZNetScene.instance != null ? ZNetScene.instance.FindInstance(hit.m_attacker) : null;
      return go != null ? go.GetComponent<Character>() : null;
    }
  }
}
