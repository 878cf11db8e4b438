/*
 * Raises DamageText's maximum text distance to 100 units right after Awake, so numbers on farther
 * hits still appear.
 */
using HarmonyLib;

namespace Talents.Shared
{
    [HarmonyPatch(typeof(DamageText), "Awake")]
    public static class DamageTextVisibilityPatch
    {
        public const float MaxTextDistance = 100f;

        private static void Postfix(DamageText __instance)
        {
            __instance.m_maxTextDistance = MaxTextDistance;
        }
    }
}
