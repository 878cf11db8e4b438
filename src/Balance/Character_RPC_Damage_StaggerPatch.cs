using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Balance
{
    // Stagger meter. The multiplier for a blocked hit rides between 1.5×
    // (skill 0) and 2× (skill 100) of the attacker's Blocking skill.
    //
    // The local player's factor is read directly. For anyone else it is read
    // back off the attacker's ZDO, where `PublishBlockingSkill` mirrors it.
    // The factor is republished only when the value drifts, rather than on
    // every hit.
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    public static class Character_RPC_Damage_StaggerPatch
    {
        /// <summary>
        /// PublishBlockingSkill writes this key and GetStaggerMultiplier reads it, so both must
        /// hash the same string.
        /// </summary>
        private static readonly int BlockingSkillFactorKey = "tt_blocking_skill_factor".GetStableHashCode();

        /// <summary>
        /// The stagger multiplier for a hit, lerped by the attacker's Blocking
        /// skill factor (0..1). With no attacker it is 1.5.
        /// </summary>
        public static float GetStaggerMultiplier(HitData hit)
        {
            const float MinMul = 1.5f;
            const float MaxMul = 2.0f;

            Character attacker = hit.GetAttacker();
            if (attacker == null)
                return MinMul;

            // A remote attacker with no valid view, or who never published a factor, reads 0 and
            // staggers at the 1.5× floor.
            float factor = attacker == Player.m_localPlayer
                ? attacker.GetSkillFactor(Skills.SkillType.Blocking)
                : attacker.m_nview != null && attacker.m_nview.IsValid()
                    ? attacker.m_nview.GetZDO().GetFloat(BlockingSkillFactorKey, 0f)
                    : 0f;
            // Mathf.Lerp clamps the factor to 0..1. For example, a factor of 0.4 gives 1.5 + 0.5 ×
            // 0.4 = 1.7.
            return Mathf.Lerp(MinMul, MaxMul, factor);
        }

        /// <summary>
        /// Mirror the local player's Block factor onto their ZDO, where a
        /// remote client can read it when applying stagger for their hits.
        /// </summary>
        public static void PublishBlockingSkill(Player player)
        {
            if (player != Player.m_localPlayer ||
                player.m_nview == null ||
                !player.m_nview.IsValid())
                return;

            float factor = player.GetSkillFactor(Skills.SkillType.Blocking);
            // A different player object always forces a write, even when the factor matches the
            // cached one.
            if (_publishedFor == player && Mathf.Approximately(factor, _publishedSkill))
                return;

            player.m_nview.GetZDO().Set(BlockingSkillFactorKey, factor);
            _publishedFor = player;
            _publishedSkill = factor;
        }

        private static Player _publishedFor;
        /// <summary>
        /// -1 can never equal a real skill factor, so the first publish always writes.
        /// </summary>
        private static float _publishedSkill = -1f;

        static System.Collections.Generic.IEnumerable<CodeInstruction> Transpiler(
            System.Collections.Generic.IEnumerable<CodeInstruction> instructions)
        {
            var isStaggering = typeof(Character).GetMethod("IsStaggering");
            var helperMethod = typeof(Character_RPC_Damage_StaggerPatch).GetMethod(
                nameof(GetStaggerMultiplier),
                System.Reflection.BindingFlags.Public |
                System.Reflection.BindingFlags.Static);

            bool afterStagger = false;
            bool patched = false;

            foreach (var instr in instructions)
            {
                // The flag is never reset, so any 2.0 after the first IsStaggering call qualifies.
                if (instr.Calls(isStaggering)) afterStagger = true;

                // Replace the first ldc.r4 2.0f that comes after the
                // IsStaggering call with the skill-lerped multiplier.
                if (!patched && afterStagger && instr.opcode == OpCodes.Ldc_R4
                    && instr.operand is float f && f == 2.0f)
                {
                    // The helper takes the hit and pushes a float, which leaves the stack as the
                    // removed constant did. Argument 0 is the instance, so ldarg.2 is the second
                    // declared parameter.
                    yield return new CodeInstruction(OpCodes.Ldarg_2);   // hit
                    yield return new CodeInstruction(OpCodes.Call, helperMethod);
                    patched = true;
                    continue;
                }

                yield return instr;
            }

            // With no match, the IL is yielded unchanged and stagger keeps its stock 2.0
            // multiplier.
            if (!patched)
                TalentTree.Plugin.Log.LogWarning(
                    "[StaggerPatch] Could not find stagger multiplier (ldc.r4 2.0) — patch not applied.");
        }
    }
}
