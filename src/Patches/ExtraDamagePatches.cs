/*
 * Hooks Character.ApplyDamage and Character.Damage with one prefix and one postfix each, and calls
 * the talent and balance handlers from them in a fixed order. Each handler edits the same HitData
 * in turn, so each one sees the changes made by the handlers called before it. Damage covers hit
 * modifiers before vanilla resolves the hit. ApplyDamage covers the final health change, which
 * Last Bastion can cancel outright.
 */
using HarmonyLib;

namespace Patches;

/// <summary>
/// Priority.First puts these prefixes ahead of other Harmony prefixes on ApplyDamage.
/// </summary>
[HarmonyPatch(typeof(Character), "ApplyDamage")]
[HarmonyPriority(Priority.First)]
public static class CharacterApplyDamagePatches {
    private static bool Prefix(Character __instance, HitData hit) {
        // A false from Last Bastion skips vanilla ApplyDamage, and none of the three handlers
        // below run for that hit.
        if (!Talents.Warrior.WarriorLastBastionPatch.OnCharacterApplyDamagePrefix(__instance)) return false;
        // Deferred Pain scales the hit down first, so Forged in Pain's reduction applies to what
        // remains. Deferred Pain's drain ticks call ApplyDamage again and skip deferral, but they
        // still pass through Last Bastion and Forged in Pain.
        Talents.Berserker.Patches.BerserkerDeferredPainPatch.OnCharacterApplyDamagePrefix(__instance, hit);
        Talents.Berserker.Patches.BerserkerForgedInPainPatch.OnCharacterApplyDamagePrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorRevengePatch.OnCharacterApplyDamagePrefix(__instance, hit);
        return true;
    }

    private static void Postfix(Character __instance, HitData hit) {
        Talents.Warrior.WarriorTriumphPatch.OnCharacterApplyDamagePostfix(__instance, hit);
    }
}

[HarmonyPatch(typeof(Character), "Damage")]
public static class CharacterDamagePatches {
    private static void Prefix(Character __instance, HitData hit) {
        Talents.Bulwark.BulwarkThornsPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorFocusPatch.OnPlayerDamagedPrefix(__instance, hit);
        Talents.Berserker.Patches.BerserkerGlassCannonPatch.OnCharacterDamagePrefix(hit);
        Talents.Berserker.Patches.BerserkerOverwhelmPatch.OnCharacterDamagePrefix(hit);
        Talents.Warrior.Patches.WarriorRevengePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorFocusPatch.OnWarriorHitTargetPrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorDisciplinePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warcaller.Patches.WarcallerChainLightningPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warcaller.Patches.WarcallerDemoralizePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Valkyrie.ValkyrieDuelSeriesPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Valkyrie.ValkyrieCripplePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Valkyrie.ValkyrieWeaponFlowPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Berserker.Patches.BerserkerExecutionPatch.OnCharacterDamagePrefix(__instance, hit);
        // Savage copies hit.m_damage at this point. Its pending proc therefore carries the boosts
        // from Glass Cannon, Execution and the handlers above, but nothing CreatureArmor changes
        // afterwards.
        Talents.Berserker.Patches.BerserkerSavagePatch.OnCharacterDamagePrefix(__instance, hit);
        Balance.CreatureArmor.OnCharacterDamagePrefix(__instance, hit);
    }

    /// <summary>
    /// Savage's postfix may call Damage again for its proc. That call re-enters both Prefix and
    /// Postfix here before Master at Arms runs.
    /// </summary>
    private static void Postfix(Character __instance, HitData hit) {
        Talents.Bulwark.BulwarkThornsPatch.OnCharacterDamagePostfix();
        Talents.Berserker.Patches.BerserkerSavagePatch.OnCharacterDamagePostfix(__instance);
        Talents.Warrior.Patches.WarriorMasterAtArmsPatch.OnCharacterDamagePostfix(__instance, hit);
    }
}
