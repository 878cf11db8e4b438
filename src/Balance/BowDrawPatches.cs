/*
 * Two Harmony patches on Humanoid work together. A transpiler rewrites one float constant inside
 * GetAttackDrawPercentage. A postfix on GetAttackSpeedFactorMovement reads that draw percentage
 * and cuts the movement factor further. The postfix calls the patched method, so its draw value
 * already reflects the rewritten constant.
 */
using System;
using System.Reflection.Emit;
using System.Collections.Generic;
using HarmonyLib;

namespace Balance
{
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAttackDrawPercentage))]
    public static class Humanoid_GetAttackDrawPercentage_Transpiler
    {
        private const float NewMinFactor = 0.3f;

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);

            // The loop stops one short of the end so code[i + 1] stays in range. Only the first
            // ldc.r4 0.2 directly followed by mul is rewritten, and the float is matched within
            // 0.0001 rather than by exact equality.
            for (int i = 0; i < code.Count - 1; i++)
            {
                bool match = code[i].opcode == OpCodes.Ldc_R4
                          && code[i].operand is float v && Math.Abs(v - 0.2f) < 0.0001f
                          && code[i + 1].opcode == OpCodes.Mul;

                if (!match) continue;

                code[i].operand = NewMinFactor;
                return code;
            }

            // Throwing makes the patch fail loudly when the method body no longer contains that
            // pattern, instead of leaving it unchanged without notice.
            throw new Exception("Failed to find '* 0.2f' in Humanoid.GetAttackDrawPercentage.");
        }
    }

    // Bow draw + movement slow, applied to the local player only.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAttackSpeedFactorMovement))]
    public static class Humanoid_GetAttackSpeedFactorMovement_BowDrawPatch
    {
        private enum Curve
        {
            LinearToMaxDraw,
            LinearFromMaxDraw,
            DipThenRecover
        }

        private const Curve ActiveCurve = Curve.LinearFromMaxDraw;

        private const float MaxSlowPct = 0.5f;

        private static void Postfix(Humanoid __instance, ref float __result)
        {
            if (!(__instance is Player player) || player != Player.m_localPlayer) return;

            float draw = player.GetAttackDrawPercentage();
            // A draw of zero or less keeps the vanilla factor untouched.
            if (draw <= 0f) return;

            float extraSlow;
            switch (ActiveCurve)
            {
                case Curve.LinearToMaxDraw:
                {
                    // With this curve, a draw of 1 halves the vanilla factor and a draw of 0.5
                    // multiplies it by 0.75.
                    extraSlow = MaxSlowPct * draw;
                    break;
                }
                case Curve.LinearFromMaxDraw:
                {
                    // The slow is largest early in the draw and fades as the draw completes. A
                    // draw of 0.25 gives extraSlow 0.375, so the result is 0.625 times the vanilla
                    // value. A draw of 1 adds no slow.
                    extraSlow = MaxSlowPct * (1f - draw);
                    break;
                }
                case Curve.DipThenRecover:
                default:
                {
                    break;
                }
            }

            __result *= 1f - extraSlow;
        }
    }
}
