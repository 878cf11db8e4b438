using System.Collections.Generic;
using Talents.Cultist.Effects;
using Talents.Shared;

namespace Talents.Cultist.Patches {
  /// <summary>
  /// Cultist's Soul Harvest: when an enemy dies, every living player within range who carries a
  /// harvest share gets the harvest buff; see SE_CultistSoulHarvest.
  /// </summary>
  internal static class SoulHarvestPatch {
    internal const float Radius = 20f;

    private static readonly int ShareKey = "cultist_soul_harvest_eitr_pct".GetStableHashCode();
    private static readonly List<Player> Nearby = new List<Player>();

    public static void Register() => Core.ZdoSyncService.RegisterFloat("cultist_soul_harvest_eitr_pct");

    public static void OnCharacterOnDeathPrefix(Character dying) {
      // Only the dying character's owner runs this, so each death grants the buff once.
      if (dying.m_nview == null || !dying.m_nview.IsOwner()) return;
      if (!KillCredit.IsEnemy(dying)) return;
      Nearby.Clear();
      Player.GetPlayersInRange(dying.transform.position, Radius, Nearby);
      foreach (Player player in Nearby) {
        ZDO zdo = ((Character)player).m_nview != null ? ((Character)player).m_nview.GetZDO() : null;
        if (zdo == null || ((Character)player).IsDead()) continue;
        // The share is read from each player's own ZDO. Players without the talent are skipped.
        if (zdo.GetFloat(ShareKey, 0f) <= 0f) continue;
        ((Character)player).GetSEMan().AddStatusEffect(SE_CultistSoulHarvest.Hash, resetTime: true);
      }
      // The static buffer is emptied after use so it holds no players between deaths.
      Nearby.Clear();
    }
  }
}
