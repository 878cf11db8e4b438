/*
 * Finds the ternary in Humanoid.BlockAttack that picks between the perfect-block and normal block
 * stamina drain, and flips its condition so each drain field serves the other case. The IL is
 * copied into a list, and each load of the perfect-block drain field is tested. A candidate counts
 * only if the normal drain field and a multiply appear within ten instructions on either side. The
 * nearest conditional branch before it is then inverted, and the method returns at the first such
 * change. If no candidate qualifies, it throws.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;

namespace Balance
{
    /// <summary>
    /// Inverts the branch in Humanoid.BlockAttack that chooses between the
    /// perfect-block and the normal block stamina drain.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), "BlockAttack")]
    public static class Humanoid_BlockAttack_Transpiler
    {
        private static readonly FieldInfo PerfectBlockDrainField =
            AccessTools.Field(typeof(Humanoid), "m_perfectBlockStaminaDrain");
        private static readonly FieldInfo BlockDrainField =
            AccessTools.Field(typeof(Humanoid), "m_blockStaminaDrain");

        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var codes = new List<CodeInstruction>(instructions);
            for (int i = 0; i < codes.Count; i++)
            {
                if (!IsLdfld(codes[i], PerfectBlockDrainField))
                    continue;

                // The stamina ternary loads both drain fields and multiplies
                // nearby.
                int start = Math.Max(0, i - 10);
                // The window is clamped to the list bounds; a match at index 4 scans indexes 0
                // through 14.
                int end = Math.Min(codes.Count - 1, i + 10);
                bool hasBlockDrain = false;
                bool hasMul = false;
                for (int j = start; j <= end; j++)
                {
                    if (IsLdfld(codes[j], BlockDrainField)) hasBlockDrain = true;
                    if (codes[j].opcode == OpCodes.Mul) hasMul = true;
                }
                if (!hasBlockDrain || !hasMul)
                    continue;

                // The search runs backwards from the instruction just before the field load, so
                // the nearest preceding branch within the window is the one inverted.
                for (int j = i - 1; j >= start; j--)
                {
                    if (IsConditionalBranch(codes[j]))
                    {
                        // Only the opcode changes and the branch target stays, so the jump is
                        // taken under the opposite condition.
                        codes[j].opcode = InvertConditionalBranch(codes[j].opcode);
                        return codes;
                    }
                }
            }

            throw new Exception("Could not find stamina ternary branch in Humanoid.BlockAttack.");
        }

        private static bool IsLdfld(CodeInstruction instruction, FieldInfo field) =>
            instruction.opcode == OpCodes.Ldfld && Equals(instruction.operand, field);

        private static bool IsConditionalBranch(CodeInstruction instruction) =>
            instruction.opcode == OpCodes.Brfalse ||
            instruction.opcode == OpCodes.Brfalse_S ||
            instruction.opcode == OpCodes.Brtrue ||
            instruction.opcode == OpCodes.Brtrue_S;

        private static OpCode InvertConditionalBranch(OpCode opcode)
        {
            if (opcode == OpCodes.Brfalse) return OpCodes.Brtrue;
            if (opcode == OpCodes.Brfalse_S) return OpCodes.Brtrue_S;
            if (opcode == OpCodes.Brtrue) return OpCodes.Brfalse;
            if (opcode == OpCodes.Brtrue_S) return OpCodes.Brfalse_S;
            // Only the four opcodes accepted by IsConditionalBranch are passed in, so this is
            // reached only if the two lists disagree.
            throw new ArgumentOutOfRangeException(nameof(opcode), opcode, "Unsupported conditional branch opcode.");
        }
    }
}
