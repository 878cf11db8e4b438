/*
 * Harmony prefix and postfix on Character.Damage that pass each hit to talent hooks in a fixed
 * order. WarriorFocusPatch sees every hit first. After that the prefix returns early while
 * ProcHits.Running is set, so the rest of the chain skips those hits. The remaining hooks run
 * between DamagePot.BeginHit and DamagePot.ApplyHit. SpellguardEffect and BerserkerSavagePatch run
 * after ApplyHit. Moving a call across either boundary changes which phase of the pot it runs in.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Character), "Damage")]
public static class CharacterDamagePatches
{
    private static void Prefix(Character __instance, HitData hit)
    {
        Talents.Warrior.Patches.WarriorFocusPatch.OnPlayerDamagedPrefix(__instance, hit);
        // Everything below, including BeginHit and ApplyHit, is skipped while ProcHits.Running is
        // true.
        if (Talents.Shared.ProcHits.Running) return;

        Talents.Shared.DamagePot.BeginHit();
        Talents.Shared.ProjectileStagger.OnCharacterDamagePrefix(hit);
        Talents.Berserker.Patches.BerserkerGlassCannonPatch.OnCharacterDamagePrefix(hit);
        Talents.Berserker.Patches.BerserkerOverwhelmPatch.OnCharacterDamagePrefix(hit);
        Talents.Berserker.Patches.BerserkerStaggerDamagePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorRevengePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorFocusPatch.OnWarriorHitTargetPrefix(__instance, hit);
        Talents.Warrior.Patches.WarriorDisciplinePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warcaller.Patches.WarcallerChainLightningPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Warcaller.Patches.WarcallerDemoralizePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Valkyrie.ValkyrieDuelSeriesPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Valkyrie.ValkyrieCripplePatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Valkyrie.ValkyrieWeaponFlowPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Berserker.Patches.BerserkerExecutionPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Hunter.HunterQuickshotSeriesPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Hunter.HunterMarkPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Cultist.Patches.ElementalMasteryPatch.OnCharacterDamagePrefix(__instance, hit);
        Talents.Shared.LeaderTarget.OnCharacterDamagePrefix(__instance, hit);
        Talents.Shared.DamagePot.ApplyHit(hit);
        Talents.Cultist.Effects.SpellguardEffect.OnCharacterDamagePrefix(__instance, hit);
        Talents.Berserker.Patches.BerserkerSavagePatch.OnCharacterDamagePrefix(__instance, hit);
    }

    private static void Postfix(Character __instance, HitData hit)
    {
        // Mirrors the prefix guard, so the Savage postfix runs only when the Savage prefix could
        // have run. MasterAtArms below is called for every hit.
        if (!Talents.Shared.ProcHits.Running)
            Talents.Berserker.Patches.BerserkerSavagePatch.OnCharacterDamagePostfix(__instance);
        Talents.Warrior.Patches.WarriorMasterAtArmsPatch.OnCharacterDamagePostfix(__instance, hit);
    }
}
