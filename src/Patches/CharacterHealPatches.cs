/*
 * Routes Character.Heal through talent hooks. The prefix takes the heal amount by ref and can
 * change it before the heal applies, and the postfix receives the amount after the heal has run.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Character), "Heal")]
public static class CharacterHealPatches
{
    private static void Prefix(Character __instance, ref float hp)
    {
        Talents.Berserker.Patches.BerserkerGlassCannonPatch.OnCharacterHealPrefix(__instance, ref hp);
    }

    private static void Postfix(Character __instance, float hp)
    {
        Talents.Berserker.Patches.BerserkerBloodBlessingPatch.OnCharacterHealPostfix(__instance, hp);
    }
}
