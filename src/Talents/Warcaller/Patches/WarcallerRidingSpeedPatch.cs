using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;

namespace Talents.Warcaller.Patches;

// ### Riding Speed ###
//
// A transpiler on `Sadle.ApplyControlls` passes the result of every `Skills.GetSkillFactor` call through
// AddRidingSpeed, which adds the talent's riding bonus to the skill factor.
    [HarmonyPatch(typeof(Sadle), nameof(Sadle.ApplyControlls))]
    public static class WarcallerRidingSpeedPatch
{
    private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
    {
        var getSkillFactor = AccessTools.Method(typeof(Skills), nameof(Skills.GetSkillFactor), new[] { typeof(Skills.SkillType) });
        var add = AccessTools.Method(typeof(WarcallerRidingSpeedPatch), nameof(AddRidingSpeed));

        int found = 0;
        foreach (var instr in instructions)
        {
            yield return instr;
            // Only calls to the GetSkillFactor(SkillType) overload are matched.
            if (!instr.Calls(getSkillFactor)) continue;

            found++;

            // This is inserted right after the call. It takes the float on the stack and leaves
            // one float, so the stack shape is unchanged.
            yield return new CodeInstruction(OpCodes.Call, add); // stack: skillFactor (already pushed) -> AddRidingSpeed(skillFactor)
        }

        // Without a matching call the patch would silently do nothing.
        if (found == 0) TalentTree.Plugin.Log?.LogWarning(
            "[Riding Speed] Sadle.ApplyControlls has no GetSkillFactor call; riding speed has no effect.");
    }

    private static float AddRidingSpeed(float skillFactor)
    {
        Player player = Player.m_localPlayer;
        if (player == null) return skillFactor;

        // A missing cache gives 0. With pct 0.1, the skill factor rises by 0.4.
        float pct = Core.TalentRuntimeService.GetCached(player)?.Cache.GetFloat("riding_speed_pct") ?? 0f;
        // Additive offset on the skill factor.
        return pct > 0f ? skillFactor + pct / 0.25f : skillFactor;
    }
}
