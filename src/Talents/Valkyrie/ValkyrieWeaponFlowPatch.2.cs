/*
 * Records the local player's weapon before and after each successful EquipItem. On a
 * melee-to-ranged or ranged-to-melee swap with the weapon_flow talent, it starts Flow tagged with
 * direction 1 or 2. The damage hook then raises knockback for ranged hits under direction 1, or
 * stagger for melee hits under direction 2. ArmorPenetration gives melee hits under direction 2
 * their penetration fraction. An active Flow or its cooldown blocks a new grant.
 */
using HarmonyLib;
using UnityEngine;
using Core;
using Talents.Shared;

namespace Talents.Valkyrie
{
    // Weapon Flow: swapping between a melee and a ranged weapon grants a direction-
    // specific combat state. Melee -> ranged grants Ranged Advantage (bonus knockback);
    // ranged -> melee grants Melee Advantage (bonus stagger + armor penetration).
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    public static class ValkyrieWeaponFlowPatch
    {
        /// <summary>
        /// Carries the pre-equip weapon from Prefix to Postfix through Harmony's __state.
        /// </summary>
        private struct State
        {
            public ItemDrop.ItemData PrevWeapon;
        }

        private static void Prefix(Humanoid __instance, ref State __state)
        {
            // Reset first, so for any character other than the local player PrevWeapon stays null
            // and Postfix exits.
            __state = default;
            if (__instance is not Player player || player != Player.m_localPlayer) return;
            __state.PrevWeapon = player.GetCurrentWeapon();
        }

        private static void Postfix(Humanoid __instance, ref State __state, bool __result)
        {
            // A failed equip grants nothing.
            if (!__result) return;
            if (__instance is not Player player || player != Player.m_localPlayer) return;

            var prev = __state.PrevWeapon;
            var curr = player.GetCurrentWeapon();
            // A weapon is needed on both sides, and re-equipping the same item is not a swap.
            if (prev == null || curr == null || ReferenceEquals(prev, curr)) return;

            bool meleeToRanged = IsRanged(curr) && IsMelee(prev);
            bool rangedToMelee = IsMelee(curr) && IsRanged(prev);
            if (!meleeToRanged && !rangedToMelee) return;

            // The category test runs first, so equips that are not swaps never look up the talent.
            if (!TalentRuntimeService.HasTalent(player, "valkyrie_weapon_flow")) return;

            var se = player.GetSEMan();
            if (se == null) return;
            if (se.HaveStatusEffect(SE_ValkyrieFlow.Hash) || se.HaveStatusEffect(SE_ValkyrieFlowCooldown.Hash)) return;

            // The direction is passed as the third AddStatusEffect argument. The hooks below
            // compare SE_ValkyrieFlow.Direction against the same 1 and 2.
            int direction = meleeToRanged ? 1 : 2;
            se.AddStatusEffect(SE_ValkyrieFlow.Hash, false, direction);
        }

        // Melee / ranged detection by the weapon's skill type.
        private static bool IsRanged(ItemDrop.ItemData item) => IsRanged(item?.m_shared?.m_skillType);
        /// <summary>
        /// Elemental magic counts as ranged alongside bows and crossbows, while melee comes from
        /// the PatchGuards check.
        /// </summary>
        private static bool IsRanged(Skills.SkillType? skill) => skill is
            Skills.SkillType.Bows or Skills.SkillType.Crossbows or Skills.SkillType.ElementalMagic;

        private static bool IsMelee(ItemDrop.ItemData item) => PatchGuards.IsMeleeWeaponSkill(item?.m_shared?.m_skillType);

        /// <summary>
        /// This method is public and has no patch attribute, so it takes the damaged character and
        /// hit as plain arguments. Only living, non-player targets hit by the local player are
        /// changed.
        /// </summary>
        public static void OnCharacterDamagePrefix(Character instance, HitData hit)
        {
            if (instance == null || instance.IsPlayer() || instance.IsDead()) return;
            if (hit?.GetAttacker() is not Player player || player != Player.m_localPlayer) return;

            bool ranged = IsRanged(hit.m_skill);
            bool melee = PatchGuards.IsMeleeWeaponSkill(hit.m_skill);
            if (!ranged && !melee) return;

            var se = player.GetSEMan();
            var flow = se.GetStatusEffect(SE_ValkyrieFlow.Hash) as SE_ValkyrieFlow;
            if (flow == null) return;

            // Ranged Advantage (1): knockback added directly to hit.m_pushForce.
            if (ranged && flow.Direction == 1)
            {
                float knockbackBonus = TalentRuntimeService.GetValue(player, "valkyrie_weapon_flow_knockback");
                // Example: at rank 3 the flat bonus is 150, so a push force of 30 becomes 180.
                if (knockbackBonus > 0f) hit.m_pushForce += knockbackBonus;
            }
            // Melee Advantage (2): stagger multiply.
            else if (melee && flow.Direction == 2)
            {
                float staggerBonus = TalentRuntimeService.GetValue(player, "valkyrie_weapon_flow_stagger_pct");
                // The bonus multiplies, so a value of 0.5 turns a stagger multiplier of 1 into
                // 1.5.
                if (staggerBonus > 0f) hit.m_staggerMultiplier *= 1f + staggerBonus;
            }
        }

        // Melee Advantage (2): armor penetration fraction for melee hits while it is active,
        // zero otherwise.
        public static float ArmorPenetration(Player attacker, Skills.SkillType skill)
        {
            if (attacker == null || !PatchGuards.IsMeleeWeaponSkill(skill)) return 0f;
            if (attacker.GetSEMan().GetStatusEffect(SE_ValkyrieFlow.Hash) is not SE_ValkyrieFlow flow) return 0f;
            if (flow.Direction != 2) return 0f;
            // Negative cache values clamp to zero, so this never reduces armor penetration below
            // 0.
            return Mathf.Max(0f, TalentRuntimeService.GetValue(attacker, "valkyrie_weapon_flow_armor_pen_pct"));
        }
    }
}
