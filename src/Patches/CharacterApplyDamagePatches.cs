using HarmonyLib;
using Talents.Berserker.Patches;
using Talents.Warrior.Patches;
using Talents.Cultist.Patches;
using Talents.Cultist.Effects;
using Talents.Warrior;
using Talents.Bulwark;
using Core;

namespace Patches;

// Single owner of Character.ApplyDamage: the Prefix lets Last Bastion cancel the
// damage outright, then dispatches the hit to each talent's handler in turn; the
// Postfix runs once the damage has been applied.
[HarmonyPatch(typeof(Character), "ApplyDamage")]
[HarmonyPriority(Priority.First)]
public static class CharacterApplyDamagePatches
{
    /// <summary>
    /// Priority.First places this before normal-priority prefixes. Returning false skips
    /// ApplyDamage and every handler below.
    /// </summary>
    private static bool Prefix(Character __instance, HitData hit)
    {
        if (!WarriorLastBastionPatch.OnCharacterApplyDamagePrefix(__instance))
            return false;

        // Order matters here: Deferred Pain reads the full hit before Forged in Pain reduces it.
        // 100 damage with 40 deferred leaves 60, and a 25% reduction then leaves 45.
        BerserkerDeferredPainPatch.OnCharacterApplyDamagePrefix(__instance, hit);
        BerserkerForgedInPainPatch.OnCharacterApplyDamagePrefix(__instance, hit);
        WarriorRevengePatch.OnCharacterApplyDamagePrefix(__instance, hit);
        ElementalMasteryPatch.OnCharacterApplyDamagePrefix(__instance, hit);
        BloodPactEffect.OnCharacterApplyDamagePrefix(__instance, hit);
        BulwarkSwornShieldPatch.OnCharacterApplyDamagePrefix(__instance, hit);
        return true;
    }

    /// <summary>
    /// Harmony still runs this Postfix after the Prefix returns false, so a cancelled hit also
    /// reaches the Triumph handler.
    /// </summary>
    private static void Postfix(Character __instance, HitData hit)
    {
        WarriorTriumphPatch.OnCharacterApplyDamagePostfix(__instance, hit);
    }
}
