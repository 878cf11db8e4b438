/*
 * Hooks Character.OnDeath. The prefix hands the dying character, and its private m_lastHit field
 * injected through Harmony's triple-underscore naming, to three Cultist handlers before death is
 * processed. The postfix calls RaiseDeadPatch afterwards.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Character), "OnDeath")]
public static class CharacterOnDeathPatches
{
    private static void Prefix(Character __instance, HitData ___m_lastHit)
    {
        Talents.Cultist.Patches.SoulHarvestPatch.OnCharacterOnDeathPrefix(__instance);
        Talents.Cultist.Effects.BloodPactEffect.OnCharacterOnDeathPrefix(__instance, ___m_lastHit);
        Talents.Cultist.Effects.ChainBlinkEffect.OnCharacterOnDeathPrefix(__instance, ___m_lastHit);
    }

    private static void Postfix(Character __instance)
    {
        Talents.Warcaller.Patches.RaiseDeadPatch.OnCharacterOnDeathPostfix(__instance);
    }
}
