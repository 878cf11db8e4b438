/*
 * Grants the Weapon Swap status effect when a local player with the weapon_swap flag successfully
 * swaps between a ranged and a melee weapon. Nothing is granted while that effect or its cooldown
 * is already running. A Prefix records the held weapon, and the Postfix compares it with the newly
 * held one. It patches the same EquipItem method as the Weapon Flow patch but has its own melee
 * test.
 */
using Core;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    // Valkyrie -- Weapon Swap. Swapping between a ranged and a melee weapon grants the
    // Weapon Swap status effect, unless it or its cooldown is already active. The weapon
    // held before and after a successful equip is compared.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    public static class ValkyrieWeaponSwapPatch
    {
        /// <summary>
        /// These names must match the ones ValkyrieSetup registers, since the status effects are
        /// looked up and added by these hashes.
        /// </summary>
        private static readonly int EffectHash = "TT_Valkyrie_WeaponSwap".GetStableHashCode();
        private static readonly int CooldownHash = "TT_Valkyrie_WeaponSwap_CD".GetStableHashCode();

        private struct State
        {
            public ItemDrop.ItemData PrevWeapon;
        }

        private static void Prefix(Humanoid __instance, ref State __state)
        {
            // Reset first, so equips by anyone but the local player leave PrevWeapon null and
            // Postfix exits early.
            __state = default;
            if (__instance is not Player player || player != Player.m_localPlayer) return;
            __state.PrevWeapon = player.GetCurrentWeapon();
        }

        private static void Postfix(Humanoid __instance, ref State __state, bool __result)
        {
            if (!__result) return;
            if (__instance is not Player player || player != Player.m_localPlayer) return;

            var prev = __state.PrevWeapon;
            var curr = player.GetCurrentWeapon();
            if (prev == null || curr == null || ReferenceEquals(prev, curr)) return;

            // Only a category swap counts -- ranged <-> melee.
            bool rangedToMelee = IsRanged(prev) && IsMelee(curr);
            bool meleeToRanged = IsMelee(prev) && IsRanged(curr);
            if (!rangedToMelee && !meleeToRanged) return;

            var runtime = TalentRuntimeService.Get(player);
            // A missing runtime or a missing flag stops here, before any status effect check.
            if (runtime == null || !runtime.Cache.HasFlag("valkyrie_weapon_swap")) return;
            var se = player.GetSEMan();
            if (se == null) return;
            if (se.HaveStatusEffect(EffectHash) || se.HaveStatusEffect(CooldownHash)) return;

            se.AddStatusEffect(EffectHash, false, 0);
        }

        private static bool IsRanged(ItemDrop.ItemData item) =>
            item?.m_shared?.m_skillType is
                Skills.SkillType.Bows or Skills.SkillType.Crossbows or Skills.SkillType.ElementalMagic;

        /// <summary>
        /// Melee here is a fixed list of six skill types rather than the PatchGuards check Weapon
        /// Flow uses. Any skill not listed, such as unarmed, never counts.
        /// </summary>
        private static bool IsMelee(ItemDrop.ItemData item) =>
            item?.m_shared?.m_skillType is
                Skills.SkillType.Swords or Skills.SkillType.Knives or Skills.SkillType.Clubs
                or Skills.SkillType.Polearms or Skills.SkillType.Spears or Skills.SkillType.Axes;
    }
}
