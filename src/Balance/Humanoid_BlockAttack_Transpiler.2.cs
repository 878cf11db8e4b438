/*
 * Swaps the two arms of the stamina-drain choice in Humanoid.BlockAttack by inverting one
 * conditional branch in its IL. The transpiler looks for a load of m_perfectBlockStaminaDrain that
 * has both a load of m_blockStaminaDrain and a mul within ten instructions on either side. It then
 * flips the nearest preceding brtrue or brfalse inside that window. Only the first matching site
 * is changed, and if none is found the patch throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace Balance
{
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.BlockAttack))]
    public static class Humanoid_BlockAttack_Transpiler
    {
        /// <summary>
        /// Both fields are looked up by name once, when the class is first used. The IL operands
        /// are then compared against these FieldInfo objects.
        /// </summary>
        private static readonly FieldInfo PerfectBlockDrainField = AccessTools.Field(typeof(Humanoid), "m_perfectBlockStaminaDrain");
        private static readonly FieldInfo BlockDrainField = AccessTools.Field(typeof(Humanoid), "m_blockStaminaDrain");

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> code = new List<CodeInstruction>(instructions);

            for (int i = 0; i < code.Count; i++)
            {
                if (!IsLdfld(code[i], PerfectBlockDrainField)) continue;

                bool hasBlockDrain = false;
                bool hasMul = false;
                int scanStart = Math.Max(0, i - 10);
                int scanEnd = Math.Min(code.Count - 1, i + 10);
                for (int j = scanStart; j <= scanEnd; j++)
                {
                    if (IsLdfld(code[j], BlockDrainField)) hasBlockDrain = true;
                    if (code[j].opcode == OpCodes.Mul) hasMul = true;
                }
                // A load of the perfect-block field without both neighbours nearby is skipped, and
                // the search moves on to the next load.
                if (!hasBlockDrain || !hasMul) continue;

                // Look backwards a few instructions for the branch that chooses between
                // m_blockStaminaDrain and m_perfectBlockStaminaDrain * multiplier.
                for (int j = i - 1; j >= scanStart; j--)
                {
                    if (!IsConditionalBranch(code[j])) continue;
                    // The jump target stays the same but the test is negated, so each outcome now
                    // takes the path the other one used to take.
                    code[j].opcode = InvertConditionalBranch(code[j].opcode);
                    return code;
                }
            }

            throw new Exception("Could not find stamina ternary branch in Humanoid.BlockAttack.");
        }

        private static bool IsLdfld(CodeInstruction instruction, FieldInfo field)
        {
            return instruction.opcode == OpCodes.Ldfld && Equals(instruction.operand, field);
        }

        private static bool IsConditionalBranch(CodeInstruction instruction)
        {
            return instruction.opcode == OpCodes.Brfalse ||
                   instruction.opcode == OpCodes.Brfalse_S ||
                   instruction.opcode == OpCodes.Brtrue ||
                   instruction.opcode == OpCodes.Brtrue_S;
        }

        /// <summary>
        /// This is only called with opcodes that IsConditionalBranch accepts, so the transpiler
        /// never reaches the throw.
        /// </summary>
        private static OpCode InvertConditionalBranch(OpCode opcode)
        {
            if (opcode == OpCodes.Brfalse) return OpCodes.Brtrue;
            if (opcode == OpCodes.Brfalse_S) return OpCodes.Brtrue_S;
            if (opcode == OpCodes.Brtrue) return OpCodes.Brfalse;
            if (opcode == OpCodes.Brtrue_S) return OpCodes.Brfalse_S;
            throw new ArgumentOutOfRangeException(nameof(opcode), opcode, "Unsupported conditional branch opcode.");
        }
    }
}
