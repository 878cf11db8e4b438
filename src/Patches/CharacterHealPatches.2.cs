/*
 * Routes Character.Heal through Glass Cannon's prefix, which can shrink the heal amount by
 * reference, and then through Blood Blessing's postfix, which turns healing into stamina.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Character), "Heal")]
public static class CharacterHealPatches {
    private static void Prefix(Character __instance, ref float hp) {
        Talents.Berserker.Patches.BerserkerGlassCannonPatch.OnCharacterHealPrefix(__instance, ref hp);
    }

    private static void Postfix(Character __instance, float hp) {
        Talents.Berserker.Patches.BerserkerBloodBlessingPatch.OnCharacterHealPostfix(__instance, hp);
    }
}
