using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using UnityEngine;
using static ItemDrop;

namespace Balance
{
    // Weapon parries. For any blocker that is not a shield, the Blocking skill
    // no longer feeds the block power, and a weapon's own timed-block bonus
    // above 1 is divided back out of the parry bonus.
    internal static class WeaponBlock
    {
        /// <summary>
        /// Applies to any item that is not a shield; the skill scale is zero.
        /// </summary>
        public static bool Applies(ItemDrop.ItemData item, out float skillScale)
        {
            skillScale = 0f;
            // skillScale is always 0 here, so the result turns on the item alone. A null item
            // never applies.
            return skillScale < 1f &&
                item != null &&
                item.m_shared.m_itemType != ItemData.ItemType.Shield;
        }
    }

    /// <summary>
    /// Scales the skill factor a non-shield blocker's block power is computed
    /// from.
    /// </summary>
    [HarmonyPatch(typeof(ItemData), nameof(ItemData.GetBlockPower), new System.Type[] { typeof(int), typeof(float) })]
    public static class ItemData_GetBlockPower_WeaponBlockPatch
    {
        static void Prefix(ItemData __instance, ref float skillFactor)
        {
            // Scaling by 0 removes the skill from a non-shield's block power. Shields keep the
            // stock value.
            if (WeaponBlock.Applies(__instance, out float skillScale))
                skillFactor *= skillScale;
        }
    }

    /// <summary>
    /// Divides a non-shield blocker's own timed-block bonus, when above 1, out
    /// of the parry bonus.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyTimedBlockBonus))]
    public static class SEMan_ModifyTimedBlockBonus_WeaponBlockPatch
    {
        static void Postfix(SEMan __instance, ref float timedBlockBonus)
        {
            // Non-humanoid characters have no blocker and are left untouched.
            if (!(__instance.m_character is Humanoid humanoid)) return;
            var weapon = humanoid.GetCurrentBlocker();

            // A null blocker fails Applies, so no null check is needed before reading it.
            if (!WeaponBlock.Applies(weapon, out float skillScale)) return;
            float weaponMult = weapon.m_shared.m_timedBlockBonus;
            // A bonus of 1 or less would leave the parry unchanged or raise it. For example, a
            // parry bonus of 3 with a weapon bonus of 1.5 becomes 2.
            if (weaponMult <= 1.0f) return;
            timedBlockBonus /= weaponMult;
        }
    }

    /// <summary>
    /// Raises the 0.2 factor in the bow draw percentage to 0.3.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAttackDrawPercentage))]
    public static class Humanoid_GetAttackDrawPercentage_Transpiler
    {
        private const float NewMinFactor = 0.3f;

        [HarmonyTranspiler]
        static System.Collections.Generic.IEnumerable<CodeInstruction>
            Transpiler(System.Collections.Generic.IEnumerable<CodeInstruction> instructions)
        {
            var codes = new System.Collections.Generic.List<CodeInstruction>(instructions);
            for (int i = 0; i < codes.Count - 1; i++)
            {
                // Only the first 0.2 (within 0.0001) that is followed directly by a multiply is
                // replaced.
                if (codes[i].opcode == OpCodes.Ldc_R4 && codes[i].operand is float f
                    && System.Math.Abs(f - 0.2f) < 0.0001f
                    && codes[i + 1].opcode == OpCodes.Mul)
                {
                    codes[i].operand = NewMinFactor;
                    return codes;
                }
            }
            // When the constant is not found, the patch throws rather than leaving the stock
            // factor in place.
            throw new System.Exception(
                "Failed to find '* 0.2f' in Humanoid.GetAttackDrawPercentage.");
        }
    }

    /// <summary>
    /// While the local player is drawing an attack, movement is slowed by half
    /// at the start of the draw, easing off to no slow at full draw. Gated on
    /// the local player, since Humanoid is shared with other creatures.
    /// </summary>
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.GetAttackSpeedFactorMovement))]
    public static class Humanoid_GetAttackSpeedFactorMovement_BowDrawPatch
    {
        private const Curve ActiveCurve = Curve.LinearFromMaxDraw;

        private const float MaxSlowPct = 0.5f;

        static void Postfix(Humanoid __instance, ref float __result)
        {
            if (!(__instance is Player player) || player != Player.m_localPlayer)
                return;

            float draw = player.GetAttackDrawPercentage();
            if (draw <= 0f)
                return; // not mid-draw: the movement line has already answered this

            // For example, a draw of 0.4 gives a slow of 0.3, so speed is multiplied by 0.7. At
            // full draw there is no slow.
            float slow = MaxSlowPct * (1f - draw);

            __result *= 1f - slow;
        }

        /// <summary>
        /// How GetAttackDrawPercentage is mapped onto the speed slow.
        /// </summary>
        private enum Curve
        {
            LinearToMaxDraw,
            LinearFromMaxDraw,
            DipThenRecover,
        }
    }

    /// <summary>
    /// On a perfect parry with a weapon whose timed-block bonus exceeds 1, the
    /// blocked damage is recomputed against the weapon's own block power and
    /// damage modifiers. Parries without such a weapon keep the stock path.
    /// </summary>
    internal static class ParryBlockPower
    {
        /// <summary>
        /// All callers share this one slot. The prefix resets it on every call and the postfix
        /// consumes it, so a capture lasts a single BlockAttack.
        /// </summary>
        private static HitData _incoming;

        /// <summary>
        /// Captures a clone of the incoming hit for the local player when the
        /// current blocker's timed-block bonus exceeds 1, so the shared HitData
        /// is never mutated here. Otherwise nothing is cached.
        /// </summary>
        internal static void OnHumanoidBlockAttackPrefix(Humanoid instance, HitData hit)
        {
            // The reset comes first, so a capture the postfix never consumed cannot reach a later
            // hit.
            _incoming = null;
            if (instance != Player.m_localPlayer || hit == null)
                return;

            ItemData weapon = instance.GetCurrentBlocker();
            if (weapon == null || weapon.m_shared.m_timedBlockBonus <= 1f)
                return;

            // The resistance below changes only this clone, never the hit that other code reads.
            _incoming = hit.Clone();
        }

        /// <summary>
        /// Consumes the captured hit. On a perfect parry, applies the weapon's
        /// damage modifiers to the clone, blocks it with the weapon's block
        /// power and writes the result back onto the hit.
        /// </summary>
        internal static void OnHumanoidBlockAttackPostfix(Humanoid instance, HitData hit, bool perfectParry)
        {
            HitData incoming = _incoming;
            // The slot is cleared before any early return, so a capture is never used twice.
            _incoming = null;

            if (incoming == null || !perfectParry)
                return;

            ItemData weapon = instance.GetCurrentBlocker();
            if (weapon == null)
                return;

            // With an empty modifier list, no resistance is applied.
            if (weapon.m_shared.m_damageModifiers.Count > 0)
            {
                // The modifiers start from default, so only the weapon's own entries take effect.
                HitData.DamageModifiers modifiers = default;
                modifiers.Apply(weapon.m_shared.m_damageModifiers);
                incoming.ApplyResistance(modifiers, out _);
            }

            float blockPower = weapon.GetBlockPower(instance.GetSkillFactor(Skills.SkillType.Blocking));
            // The difference between the two totals is what the armor absorbed. For example, 100
            // blockable damage reduced to 30 gives 70 blocked.
            HitData.DamageTypes blocked = incoming.m_damage.Clone();
            blocked.ApplyArmor(blockPower);
            float blockedDamage = incoming.m_damage.GetTotalBlockableDamage() - blocked.GetTotalBlockableDamage();

            // The hit takes the resisted damage before BlockDamage subtracts the blocked amount.
            hit.m_damage = incoming.m_damage;
            hit.BlockDamage(blockedDamage);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.CheckRun))]
    public static class RunAttackStaminaPatch
    {
        static void Postfix(Character __instance, ref bool __result)
        {
            // A player in the middle of an attack is reported as not running.
            if (__result && __instance.IsPlayer() && __instance.InAttack())
                __result = false;
        }
    }

    /// <summary>
    /// Floors the stagger modifier at zero.
    /// </summary>
    [HarmonyPatch(typeof(SEMan), nameof(SEMan.ModifyStagger))]
    public static class SEMan_ModifyStagger_FloorPatch
    {
        static void Postfix(ref float use)
        {
            // Only negative values change. Zero and positive values pass through as they are.
            if (use < 0f) use = 0f;
        }
    }

    /// <summary>
    /// After a shield status effect absorbs part of a hit, the hit's damage
    /// from before the call is restored and the absorbed fraction is applied
    /// to it as a block modifier instead.
    /// </summary>
    [HarmonyPatch(typeof(SE_Shield), nameof(SE_Shield.OnDamaged))]
    public static class SE_Shield_OnDamaged_PassThroughPatch
    {
        public struct State
        {
            public HitData.DamageTypes Damage;
            public float Total, Remaining;
        }
        /// <summary>
        /// Remaining may be negative once the shield's damage passes its total absorb. The postfix
        /// clamps it at zero.
        /// </summary>
        static void Prefix(HitData hit, float ___m_totalAbsorbDamage, float ___m_damage, out State __state)
        {
            // The shield's remaining absorb is its total minus the damage it
            // has taken so far.
            __state = new State
            {
                Damage    = hit.m_damage.Clone(),
                Total     = hit.GetTotalDamage(),
                Remaining = ___m_totalAbsorbDamage - ___m_damage
            };
        }
        static void Postfix(HitData hit, State __state)
        {
            // No damage, or more shield left than the hit's total: leave the
            // hit as it is.
            if (__state.Total <= 0f || __state.Total <= __state.Remaining)
                return;
            // For example, a total of 100 against 30 remaining gives 0.7. Nothing remaining gives
            // 1.
            float fraction = (__state.Total - Mathf.Max(0f, __state.Remaining)) / __state.Total;
            // The pre-call damage is restored first, so the modifier scales the full hit rather
            // than the shield's reduced one.
            hit.m_damage = __state.Damage;
            hit.ApplyModifier(fraction);
        }
    }
}
