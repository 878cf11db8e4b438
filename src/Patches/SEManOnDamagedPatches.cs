/*
 * Captures the hit's total damage in the prefix through Harmony's __state, before SEMan.OnDamaged
 * runs. Thorns receives that pre-call figure. The other postfix handlers receive the HitData
 * itself, as it stands after the call.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(SEMan), "OnDamaged")]
public static class SEManOnDamagedPatches
{
    private static void Prefix(HitData hit, out float __state)
    {
        __state = hit.GetTotalDamage();
    }

    private static void Postfix(SEMan __instance, HitData hit, Character attacker, float __state)
    {
        Talents.Bulwark.BulwarkThornsPatch.OnSEManDamagedPostfix(__instance, attacker, __state);
        Talents.Hunter.HunterMarkPatch.OnSEManDamagedPostfix(__instance, hit, attacker);
        Talents.Bulwark.Effects.BulwarkRampartEffect.OnSEManDamagedPostfix(__instance, hit);
        Talents.Cultist.Patches.ElementalMasteryPatch.OnSEManDamagedPostfix(__instance, hit);
        Talents.Cultist.Patches.ElementalReactionsPatch.OnSEManDamagedPostfix(__instance, hit);
    }
}
