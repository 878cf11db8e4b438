/*
 * Drives per-frame talent logic from Player.Update. The prefix handles shield-charge input first
 * and calls BlinkEffect only when shield charge does not own block sprint for this player. The
 * postfix runs the per-frame updates, including the enemy HUD Tick, which does nothing unless the
 * player is local.
 */
using HarmonyLib;

namespace Patches;

[HarmonyPatch(typeof(Player), "Update")]
public static class PlayerUpdatePatches
{
    private static void Prefix(Player __instance)
    {
        Talents.Bulwark.BulwarkShieldChargePatch.OnShieldChargeInputPrefix(__instance);
        if (!Talents.Bulwark.BulwarkShieldChargePatch.OwnsBlockSprint(__instance))
            Talents.Cultist.Effects.BlinkEffect.OnPlayerUpdatePrefix(__instance);
    }

    private static void Postfix(Player __instance)
    {
        Talents.Bulwark.BulwarkImmolationPatch.OnPlayerUpdatePostfix(__instance);
        Talents.Bulwark.BulwarkBattleHardenedPatch.OnPlayerUpdatePostfix(__instance);
        Talents.Bulwark.BulwarkWardenPatch.OnPlayerUpdatePostfix(__instance);
        Talents.Bulwark.BulwarkShieldChargePatch.OnShieldChargeInputPostfix(__instance);
        Talents.Bulwark.BulwarkShieldChargePatch.OnShieldChargeLookPostfix(__instance);
        Integration.TalentPassivesHeartbeatPatch.OnPlayerUpdatePostfix(__instance);
        EnemyHudStatusEffectsPatch.Tick(__instance);
        Talents.Hunter.Effects.ExplosiveShotToggleEffect.OnPlayerUpdatePostfix(__instance);
        Talents.Valkyrie.EvasionToggleEffect.OnPlayerUpdatePostfix(__instance);
        Talents.Warcaller.Patches.DivineFavorCyclePatch.OnPlayerUpdatePostfix(__instance);
    }
}
