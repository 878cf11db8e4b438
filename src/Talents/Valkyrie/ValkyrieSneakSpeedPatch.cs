/*
 * Sets crouch speed by rewriting Character.UpdateWalking. Every read of m_crouchSpeed is swapped
 * for a call that returns the crouch speed scaled by the Sneak skill and the talent's percent.
 * Non-players, encumbered players, players without runtime data and players without the bonus all
 * keep the stock speed. The talent percent is cached and refreshed only when the runtime's cache
 * version changes.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using Talents.Shared;

namespace Talents.Valkyrie
{
    // Replaces the stock crouch speed with a Sneak-scaled speed while crouching.
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateWalking))]
    public static class ValkyrieSneakSpeedPatch
    {
        /// <summary>
        /// Reaching a Sneak skill factor of 0.5 already gives the full bonus.
        /// </summary>
        internal const float FullBonusSkillFactor = 0.5f;
        private static readonly FieldInfo CharacterCrouchSpeedField = AccessTools.Field(typeof(Character), nameof(Character.m_crouchSpeed));
        private static readonly MethodInfo GetSneakMoveSpeedMethod = AccessTools.Method(
            typeof(ValkyrieSneakSpeedPatch), nameof(GetSneakMoveSpeed));

        [HarmonyTranspiler]
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            foreach (var instruction in instructions)
            {
                // The ldfld used the Character on the stack, and the static call takes that same
                // Character as its argument, so the stack stays balanced.
                if (instruction.LoadsField(CharacterCrouchSpeedField))
                {
                    // Replacing the field value lets native crouch velocity
                    // and animation continue to use the shared vanilla path.
                    yield return new CodeInstruction(
                        OpCodes.Call,
                        GetSneakMoveSpeedMethod);
                }
                else yield return instruction;
            }
        }

        /// <summary>
        /// Starting at -1 forces the first call to read the cache.
        /// </summary>
        private static int _cacheVersion = -1;
        private static float _cachedMaxPct;

        private static float GetSneakMoveSpeed(Character character)
        {
            var fallback = character.m_crouchSpeed;

            // Encumbered players keep the stock crouch speed.
            if (!(character is Player player) || player.IsEncumbered())
                return fallback;
            var runtime = Core.TalentRuntimeService.GetCached(player);
            if (runtime == null)
                return fallback;

            // The cached percent is reread only when the runtime's cache version differs from the
            // one stored here.
            if (runtime.CacheVersion != _cacheVersion)
            {
                _cachedMaxPct = runtime.Cache.GetFloat("sneak_speed_pct", 0f);
                _cacheVersion = runtime.CacheVersion;
            }

            if (_cachedMaxPct <= 0f)
            {
                return fallback;
            }

            float skill = player.GetSkillFactor(Skills.SkillType.Sneak);
            float scale = Mathf.Clamp01(skill / FullBonusSkillFactor);
            // With a skill factor of 0.25, the scale is 0.5. With a max of 0.4, the speed becomes
            // fallback × 1.2.
            return fallback * (1.0f + _cachedMaxPct * scale);
        }
    }
}
