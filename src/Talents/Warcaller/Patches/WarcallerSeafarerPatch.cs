using HarmonyLib;
using UnityEngine;

namespace Talents.Warcaller.Patches;

// ### Seafarer: Ship speed ###
//
// `Ship.GetSailForce` computes the sail/rowing thrust; a postfix scales its result for the ship the
// local player is controlling.
[HarmonyPatch(typeof(Ship), nameof(Ship.GetSailForce))]
public static class SeafarerShipPatch
{
    private static void Postfix(Ship __instance, ref Vector3 __result)
    {
        // The result is multiplied, so a pct of 0.15 gives 1.15 times the thrust.
        if (Ship.GetLocalShip() != __instance) return; // GetSailForce runs for every ship instance — only speed up the local player's ship.

        float pct = Core.TalentRuntimeService.GetValue(Player.m_localPlayer, "warcaller_seafarer_ship_speed_pct", 0f);
        if (pct == 0f) return;

        __result *= 1f + pct;
    }
}

// ### Seafarer: Seaborn — Wet replaced by Seaborn, burning ends faster ###
public static class SeafarerSeabornPatch
{
    /// <summary>
    /// The parameter types pick the overload that takes a name hash.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect), new[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
    public static class ReplaceWetPatch
    {
        // Every Wet application goes through this overload, so replacing it here covers all sources.
        // Only the local player is affected.
        private static bool Prefix(SEMan __instance, int nameHash, bool resetTime, ref StatusEffect __result)
        {
            if (nameHash != SEMan.s_statusEffectWet) return true;
            if (__instance.m_character is not Player player || player != Player.m_localPlayer) return true;
            if (!Core.TalentRuntimeService.HasTalent(player, "warcaller_seafarer_wet_immune")) return true;

            // The speed value is passed to Seaborn as its skill level at swap time.
            float clawSpeedPct = Core.TalentRuntimeService.GetValue(player, "warcaller_seafarer_wet_speed_pct", 0f);
            // The same overload is called with the Seaborn hash. Because that hash is not Wet's,
            // this prefix passes it through and does not loop.
            __result = __instance.AddStatusEffect(Warcaller.Effects.SE_WarcallerSeafarerSeaborn.Hash, resetTime, 0, clawSpeedPct);
            // Returning false skips vanilla, so Wet is never added to this player.
            return false;
        }
    }

    // While Seaborn is active, burning with fire damage left advances its timer faster, so it ends sooner.
    [HarmonyPatch(typeof(SE_Burning), nameof(SE_Burning.UpdateStatusEffect))]
    public static class BurningPatch
    {
        private static void Postfix(SE_Burning __instance, float dt)
        {
            if (__instance.m_fireDamageLeft <= 0f) return; // nothing left to burn — nothing to accelerate.
            if (!__instance.m_character.GetSEMan().HaveStatusEffect(Warcaller.Effects.SE_WarcallerSeafarerSeaborn.Hash)) return;

            // This adds 5 × dt on top of vanilla's own dt, so the timer runs six times as fast.
            __instance.m_time += dt * 5f;
        }
    }
}
