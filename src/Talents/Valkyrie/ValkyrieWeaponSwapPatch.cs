/*
 * Starts the Valkyrie weapon swap burst when the local player swaps between a ranged and a melee
 * weapon. The prefix saves the weapon held before EquipItem, and the postfix compares it with the
 * new one. If the talent flag is set and neither the burst nor its cooldown is active, the burst
 * effect is added. The effect then chains into its cooldown when it stops.
 */
using HarmonyLib;
using UnityEngine;

namespace Talents.Valkyrie
{
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    public static class ValkyrieWeaponSwapPatch
    {
        /// <summary>
        /// These hashes come from the same name constants the status effects are registered under.
        /// </summary>
        private static readonly int EffectHash    = SE_ValkyrieWeaponSwap.EffectName.GetStableHashCode();
        private static readonly int CooldownHash  = SE_ValkyrieWeaponSwapCooldown.EffectName.GetStableHashCode();

        private struct State
        {
            public ItemDrop.ItemData PrevWeapon;
        }

        private static void Prefix(Humanoid __instance, ref State __state)
        {
            // Clearing __state leaves PrevWeapon null for non-local humanoids, and that null makes
            // the postfix return early.
            __state = default;
            if (!(__instance is Player player)) return;
            if (player != Player.m_localPlayer) return;
            __state.PrevWeapon = player.GetCurrentWeapon();
        }

        private static void Postfix(Humanoid __instance, ref State __state, bool __result)
        {
            if (!__result) return;
            if (!(__instance is Player player)) return;
            if (player != Player.m_localPlayer) return;

            var prev = __state.PrevWeapon;
            var current = player.GetCurrentWeapon();
            if (prev == null || current == null || prev == current) return;

            // Only a swap across the two classes counts. This file's melee list has the six weapon
            // families and not Unarmed.
            bool switched = (IsRanged(prev) && IsMelee(current)) ||
                            (IsMelee(prev) && IsRanged(current));
            if (!switched) return;

            var rt = Core.TalentRuntimeService.Get(player);
            if (rt == null || !rt.Cache.HasFlag("valkyrie_weapon_swap")) return;

            var seman = player.GetSEMan();
            if (seman == null) return;
            // While the burst is running or on cooldown, another swap does nothing. That prevents
            // refreshing the burst by swapping back and forth.
            if (seman.HaveStatusEffect(EffectHash) || seman.HaveStatusEffect(CooldownHash)) return;

            // The effect starts with default arguments. Its duration and stamina come from its own
            // Setup.
            seman.AddStatusEffect(EffectHash);
        }

        private static bool IsRanged(ItemDrop.ItemData item)
        {
            var skill = item?.m_shared?.m_skillType;
            // A missing item or missing shared data yields a null skill, which matches none of
            // these values.
            return skill == Skills.SkillType.Bows
                || skill == Skills.SkillType.ElementalMagic
                || skill == Skills.SkillType.Crossbows;
        }

        private static bool IsMelee(ItemDrop.ItemData item)
        {
            var skill = item?.m_shared?.m_skillType;
            return skill == Skills.SkillType.Swords
                || skill == Skills.SkillType.Knives
                || skill == Skills.SkillType.Clubs
                || skill == Skills.SkillType.Axes
                || skill == Skills.SkillType.Polearms
                || skill == Skills.SkillType.Spears;
        }
    }
}
