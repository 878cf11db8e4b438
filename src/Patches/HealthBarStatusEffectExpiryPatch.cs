/*
 * After either SEMan add path runs, this looks up the stored status effect by name hash and passes
 * it to HealthBarStatusEffects.SyncExpiry. The parameter types pin the AddStatusEffect overload
 * that takes a StatusEffect.
 */
using System;
using HarmonyLib;
using Integration;

namespace Patches;

[HarmonyPatch]
internal static class HealthBarStatusEffectExpiryPatch
{
    [HarmonyPostfix]
    [HarmonyPatch(typeof(SEMan), "Internal_AddStatusEffect")]
    private static void InternalAddPostfix(SEMan __instance, int nameHash) =>
        HealthBarStatusEffects.SyncExpiry(__instance.GetStatusEffect(nameHash));

    [HarmonyPostfix]
    [HarmonyPatch(typeof(SEMan), "AddStatusEffect", new Type[] { typeof(StatusEffect), typeof(bool), typeof(int), typeof(float), typeof(short) })]
    private static void AddPostfix(SEMan __instance, StatusEffect statusEffect) =>
        HealthBarStatusEffects.SyncExpiry(__instance.GetStatusEffect(statusEffect.NameHash()));
}
