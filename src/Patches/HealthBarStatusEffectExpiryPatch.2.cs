/*
 * Two Harmony postfixes on SEMan, one on Internal_AddStatusEffect and one on the five-argument
 * AddStatusEffect overload, look up the effect by name hash after an add. They pass it to
 * HealthBarStatusEffects.SyncExpiry, which supplies the expiry data the enemy health bar icons use
 * for flashing.
 */
using HarmonyLib;
using Integration;

namespace Patches
{
    [HarmonyPatch]
    static class HealthBarStatusEffectExpiryPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(typeof(SEMan), "Internal_AddStatusEffect")]
        static void InternalAddPostfix(SEMan __instance, int nameHash)
        {
            HealthBarStatusEffects.SyncExpiry(__instance.GetStatusEffect(nameHash));
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        static void AddPostfix(SEMan __instance, StatusEffect statusEffect)
        {
            HealthBarStatusEffects.SyncExpiry(__instance.GetStatusEffect(statusEffect.NameHash()));
        }
    }
}
