using HarmonyLib;
using Core;
using Talents.Shared;

namespace Talents.Hunter;

// Hit and Run. When the local player's projectile attack triggers
// (Attack.OnAttackTrigger) with a bow, crossbow or elemental-magic weapon,
// apply the hit-and-run movement-speed status effect.
[HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
public static class HunterHitAndRunPatch
{
    /// <summary>
    /// The stable hash of the status-effect name is computed once and reused on every trigger.
    /// </summary>
    private static readonly int EffectHash = StringExtensionMethods.GetStableHashCode("TT_Hunter_HitAndRun");

    private static void Postfix(Attack __instance)
    {
        if (__instance == null) return;
        if (__instance.m_character is not Player player || player != Player.m_localPlayer) return;

        var weapon = __instance.m_weapon;
        var shared = weapon?.m_shared;
        if (shared == null) return;

        // Only bows, crossbows and elemental magic qualify; every other
        // weapon exits here.
        Skills.SkillType skill = shared.m_skillType;
        if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows
            && skill != Skills.SkillType.ElementalMagic) return;
        // Only projectile attacks apply the effect. Other attack types on a qualifying weapon skip
        // it.
        if (__instance.m_attackType != Attack.AttackType.Projectile) return;

        var runtime = TalentRuntimeService.Get(player);
        if (runtime == null) return;

        // This value only gates the effect. Its amount is never passed to AddStatusEffect.
        float duration = runtime.Cache.GetFloat("hunter_after_attack_move_speed_pct", 0f);
        if (duration <= 0f) return;

        // Reapplies refresh the status effect duration.
        var se = player.GetSEMan();
        if (se == null) return;

        se.AddStatusEffect(EffectHash, true);
    }
}
