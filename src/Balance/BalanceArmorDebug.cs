using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;

namespace Balance
{
    internal static class ArmorDebug
    {
        public static BepInEx.Configuration.ConfigEntry<bool> Enabled;

        /// <summary>Armor figure captured by the ApplyArmorMods prefix below.</summary>
        public static float RawGearArmor;

        public static bool IsEnabled => Enabled != null && Enabled.Value;

        public static void Register(BepInEx.Configuration.ConfigFile config)
        {
            Enabled = config.Bind(
                "Debug",
                "LogArmorMitigation",
                false,
                "Writes one line per hit you take to the BepInEx log (LogOutput.log): how much damage the hit does\n" +
                "with vanilla's armor, with TalentTree's armor rule on your gear alone, and with your talents on top —\n" +
                "each with the effective HP and the number of such hits you could survive. Meant for balance testing;\n" +
                "leave it off otherwise. Only affects your own log.");
        }

        /// <summary>Hook a balance patch calls right after choosing its blockable-armor figure for a player.</summary>
        public static void Log(Character character, HitData hit, float bodyArmor, float effectiveArmor)
        {
            if (!IsEnabled) return;

            float dmg = hit.m_damage.GetTotalBlockableDamage();
            if (dmg <= 0f) return; // status ticks and other non-armor-checked damage.

            // Gear alone = the raw figure captured in the prefix; falls back to the body armor when none was captured.
            float gear = RawGearArmor > 0f ? RawGearArmor : bodyArmor;
            float hp = character.GetMaxHealth();
            // Must match the 0.65 in EffectivePlayerArmor, or the "gear only" line no longer shows
            // what the patch does.
            const float factor = 0.65f;

            Jotunn.Logger.LogInfo(
                $"[ArmorDebug] hit: {dmg:0.0} damage, max HP {hp:0}, armor from gear {gear:0.0}, with talents {bodyArmor:0.0} || "
                + "vanilla (gear only): " + Describe(dmg, gear, hp)
                + " | TalentTree (gear only): " + Describe(dmg, gear * factor, hp)
                + " | TalentTree (with talents): " + Describe(dmg, effectiveArmor, hp));
        }

        private static string Describe(float dmg, float ac, float hp)
        {
            float after = ac > 0f ? HitData.DamageTypes.ApplyArmor(dmg, ac) : dmg;
            // Effective HP scales max HP by damage over damage taken. For example, 100 HP with 50
            // of 100 damage taken gives 200 effective HP, which survives 2 such hits.
            float ehp = after > 0f ? hp * dmg / after : float.PositiveInfinity;
            return $"{after:0.0} taken ({(1f - after / dmg) * 100f:0.0}% blocked), effective HP {ehp:0}, survives {ehp / dmg:0.0} hits";
        }
    }

    /// <summary>Sees the same figure the rest of the chain sees, before any of it is applied.</summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ApplyArmorMods))]
    internal static class SEMan_ApplyArmorMods_DebugPatch
    {
        [HarmonyPrefix]
        private static void Prefix(float armor) { if (ArmorDebug.IsEnabled) { ArmorDebug.RawGearArmor = armor; } }
    }

    /// <summary>
    /// Replaces the block tooltip; the parry bonus line is left out for items WeaponBlock handles.
    /// </summary>
    [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.AddBlockTooltip))]
    public static class ItemData_AddBlockTooltip_Patch
    {
        /// <summary>
        /// Returns false, which skips the vanilla tooltip, so every vanilla line that should stay
        /// has to be rebuilt here.
        /// </summary>
        private static bool Prefix(ItemDrop.ItemData item, int qualityLevel, System.Text.StringBuilder text)
        {
            if (item.GetBaseBlockPower(qualityLevel) > 1f)
            {
                int adjusted = Mathf.RoundToInt(item.GetBlockPower(qualityLevel, 1f));
                int blocking = Mathf.RoundToInt(item.GetBlockPowerTooltip(qualityLevel));
                // The bracketed blocking figure is shown only when skill changes block power, that
                // is when the value at skill 1 differs from the value at skill 0.
                if (adjusted == Mathf.RoundToInt(item.GetBlockPower(qualityLevel, 0f)))
                    text.AppendFormat("\n$item_blockarmor: <color=orange>{0}</color>", adjusted);
                else
                    text.AppendFormat("\n$item_blockarmor: <color=orange>{0}</color> <color=yellow>({1})</color>", adjusted, blocking);
            }

            float deflectionForce = item.GetDeflectionForce(qualityLevel);
            if (deflectionForce > 1f)
                text.AppendFormat("\n$item_blockforce: <color=orange>{0}</color>", deflectionForce);

            // The parry bonus line is shown only for items WeaponBlock does not handle.
            if (item.m_shared.m_timedBlockBonus > 1f && !WeaponBlock.Applies(item, out _))
                text.AppendFormat("\n$item_parrybonus: <color=orange>{0}x</color>", item.m_shared.m_timedBlockBonus);

            if (item.m_shared.m_perfectBlockAdrenaline > 0f)
                text.AppendFormat("\n$item_parryadrenaline: <color=orange>{0}</color>", item.m_shared.m_perfectBlockAdrenaline);

            string damageModifiersTooltipString = SE_Stats.GetDamageModifiersTooltipString(item.m_shared.m_damageModifiers);
            if (damageModifiersTooltipString.Length > 0)
                text.Append(damageModifiersTooltipString);

            return false;
        }
    }

    /// <summary>
    /// Scales the body armor Character.RPC_Damage reads by 0.65, right after its first
    /// GetBodyArmor call.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    public static class Character_RPC_Damage_ArmorPatch
    {
        /// <summary>
        /// Only the first GetBodyArmor call is wrapped. The helper takes the armor already on the
        /// stack plus the character and hit, and its result replaces the armor value.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            MethodInfo getBodyArmor = AccessTools.Method(typeof(Character), nameof(Character.GetBodyArmor));
            MethodInfo playerArmor = typeof(Character_RPC_Damage_ArmorPatch)
                .GetMethod(nameof(EffectivePlayerArmor), BindingFlags.Static | BindingFlags.NonPublic);

            bool scaled = false;
            foreach (CodeInstruction instruction in instructions)
            {
                // The original call is emitted first so its result is on the stack before the
                // helper arguments are pushed.
                yield return instruction;
                if (!scaled && instruction.Calls(getBodyArmor))
                {
                    // stack: [bodyArmor] -> [scaled bodyArmor]
                    yield return new CodeInstruction(OpCodes.Ldarg_0); // this (the character hit)
                    yield return new CodeInstruction(OpCodes.Ldarg_2); // hit
                    yield return new CodeInstruction(OpCodes.Call, playerArmor);
                    scaled = true;
                }
            }

            // Logs a warning instead of throwing, so a game update that moves the call leaves
            // vanilla armor in place.
            if (!scaled) Jotunn.Logger.LogWarning("[ArmorPatch] GetBodyArmor call not found — player armor not scaled.");
        }

        /// <summary>Armor used against blockable damage: 0.65 of the body armor.</summary>
        private static float EffectivePlayerArmor(float bodyArmor, Character character, HitData hit)
        {
            // Example: 100 body armor counts as 65 against blockable damage.
            float result = bodyArmor * 0.65f;
            ArmorDebug.Log(character, hit, bodyArmor, result); // no-op unless LogArmorMitigation is on
            return result;
        }
    }

    /// <summary>
    /// Replaces the first 2.0 constant after the stagger check in Character.RPC_Damage with a
    /// multiplier from 1.5 to 2, lerped on the attacker's blocking skill factor.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.RPC_Damage))]
    public static class Character_RPC_Damage_StaggerPatch
    {
        public static float GetStaggerMultiplier(HitData hit)
        {
            const float baseMul = 1.5f;
            const float maxMul  = 2f;

            var attacker = hit.GetAttacker();

            if (attacker == null)
                return baseMul;

            // Local player reads the live skill; other attackers read the factor published into
            // their ZDO, 0 if none.
            float factor = attacker == Player.m_localPlayer
                ? attacker.GetSkillFactor(Skills.SkillType.Blocking)
                : attacker.m_nview != null && attacker.m_nview.IsValid()
                    ? attacker.m_nview.GetZDO().GetFloat(BlockingSkillFactorKey, 0f)
                    : 0f;

            return UnityEngine.Mathf.Lerp(baseMul, maxMul, factor);
        }

        /// <summary>ZDO float key — the value feeding Character_RPC_Damage_StaggerPatch's blocking factor.</summary>
        private static readonly int BlockingSkillFactorKey = "tt_blocking_skill_factor".GetStableHashCode();

        /// <summary>Publisher-side last-published markers (re-publish only when value changed).</summary>
        private static float _publishedSkill = -1f;
        private static Player _publishedFor;

        /// <summary>
        /// Publishes the local player's current blocking skill factor into their own ZDO, where
        /// remote clients read it back (see GetStaggerMultiplier). Writes only when the value changed.
        /// </summary>
        public static void PublishBlockingSkill(Player player)
        {
            if (player != Player.m_localPlayer || player.m_nview == null || !player.m_nview.IsValid())
                return;

            float current = player.GetSkillFactor(Skills.SkillType.Blocking);
            // The player reference is compared too, so a new local player publishes even when the
            // factor happens to match.
            if (_publishedFor == player && UnityEngine.Mathf.Approximately(current, _publishedSkill))
                return;

            player.m_nview.GetZDO().Set(BlockingSkillFactorKey, current);
            _publishedFor = player;
            _publishedSkill = current;
        }

        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions)
        {
            var isStaggering    = typeof(Character).GetMethod("IsStaggering");
            var helperMethod    = typeof(Character_RPC_Damage_StaggerPatch).GetMethod("GetStaggerMultiplier", BindingFlags.Static | BindingFlags.Public);

            // Only a 2.0 after the IsStaggering call is replaced; an earlier 2.0 literal in the
            // method is left alone.
            bool afterStagger = false;
            bool patched      = false;

            foreach (var instr in instructions)
            {
                // Track whether we've already passed the stagger block entry point.
                if (instr.Calls(isStaggering))
                    afterStagger = true;

                // Replace the first `ldc.r4 2.0` that follows the stagger block open
                // with: ldarg.2 (hit) + call helper.
                if (!patched && afterStagger && instr.opcode == OpCodes.Ldc_R4 && instr.operand is float f && f == 2f)
                {
                    // The replaced constant is dropped and the helper's result takes its place on
                    // the stack.
                    yield return new CodeInstruction(OpCodes.Ldarg_2); // hit param (index 2)
                    yield return new CodeInstruction(OpCodes.Call, helperMethod);
                    patched = true;
                }
                else
                    yield return instr;
            }

            if (!patched)
                Jotunn.Logger.LogWarning(
                    "[StaggerPatch] Could not find stagger multiplier (ldc.r4 2.0) — patch not applied.");
        }
    }
}
