/*
 * Detects the end of a dodge in which the local player was hit. When that happens, it applies the
 * Feint and Shadow Dash status effects, each only if the matching talent is owned.
 */
using HarmonyLib;

namespace Talents.Valkyrie
{
    [HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
    public static class ValkyriePerfectDodgePatch
    {
        /// <summary>
        /// This is shared static state. It holds whether the previous UpdateDodge call saw the
        /// local player mid-dodge.
        /// </summary>
        private static bool _wasDodging;
        private static readonly int FeintHash = "TT_Valkyrie_Feint".GetStableHashCode();
        private static readonly int ShadowDashHash = "TT_Valkyrie_ShadowDash".GetStableHashCode();

        private static void Postfix(Player __instance)
        {
            if (__instance != Player.m_localPlayer) return;

            bool inDodge = __instance.m_inDodge;
            // A dodge counts as ended only on the frame where it goes from dodging to not dodging,
            // so the talents fire once per dodge.
            bool dodgeEnded = _wasDodging && !inDodge;
            bool wasHit = __instance.m_beenHitWhileDodging;
            // The stored flag is updated after the edge has been computed, so the check above
            // compares against the previous frame.
            _wasDodging = inDodge;

            if (dodgeEnded && wasHit)
            {
                var seman = __instance.GetSEMan();
                if (Core.TalentRuntimeService.HasTalent(__instance, "valkyrie_feint"))
                    seman.AddStatusEffect(FeintHash, resetTime: true);
                if (Core.TalentRuntimeService.HasTalent(__instance, "valkyrie_shadow_dash"))
                    seman.AddStatusEffect(ShadowDashHash, resetTime: true);
            }
        }
    }
}
