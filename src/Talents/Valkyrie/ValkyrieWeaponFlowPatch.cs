/*
 * Runs Weapon Flow, triggered by swapping between ranged and melee weapons. Around EquipItem, the
 * prefix saves the local player's previous weapon for the postfix. If the swap crosses between
 * ranged and melee, the talent is owned, and neither the flow effect nor its cooldown is active,
 * the postfix applies the flow effect. Its direction is set through itemLevel. Later, the damage
 * prefix and ArmorPenetration read that direction: knockback for ranged hits, stagger and armor
 * penetration for melee hits.
 */
using HarmonyLib;
using UnityEngine;
using Talents.Shared;

namespace Talents.Valkyrie
{
    // Alternating weapon classes set flow direction on the new weapon so
    // the matching damage hook on the next hit reads the right mode.
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.EquipItem))]
    public static class ValkyrieWeaponFlowPatch
    {
        private const int DirectionKnockback = 1;
        private const int DirectionStagger = 2;

        private struct State
        {
            /// <summary>
            /// This is the weapon held before EquipItem runs, passed from Prefix to Postfix through
            /// Harmony's __state.
            /// </summary>
            public ItemDrop.ItemData PrevWeapon;
        }

        private static void Prefix(Humanoid __instance, ref State __state)
        {
            // __state is reset first, so non-local calls reach the postfix with a null weapon and
            // stop there.
            __state = default;
            if (!(__instance is Player player)) return;
            if (player != Player.m_localPlayer) return;
            __state.PrevWeapon = player.GetCurrentWeapon();
        }

        private static void Postfix(Humanoid __instance, ref State __state, bool __result)
        {
            // A failed equip, or one that left the same weapon in hand, starts no flow.
            if (!__result) return;
            if (!(__instance is Player player)) return;
            if (player != Player.m_localPlayer) return;

            var prev = __state.PrevWeapon;
            var current = player.GetCurrentWeapon();
            if (prev == null || current == null || prev == current) return;

            bool prevRanged = IsRanged(prev);
            bool currRanged = IsRanged(current);
            bool prevMelee = IsMelee(prev);
            bool currMelee = IsMelee(current);

            // Swaps within one class, such as bow to crossbow, do not count. Neither do swaps to
            // items that are neither ranged nor melee.
            bool isSwitch = (prevRanged && currMelee) || (prevMelee && currRanged);
            if (!isSwitch) return;

            if (!Core.TalentRuntimeService.HasTalent(player, "valkyrie_weapon_flow")) return;

            var seman = player.GetSEMan();
            if (seman == null) return;
            // A flow that is running, or one on cooldown, blocks a new one. The first direction
            // stays until it ends.
            if (seman.HaveStatusEffect(SE_ValkyrieFlow.Hash) ||
                seman.HaveStatusEffect(SE_ValkyrieFlowCooldown.Hash))
                return;

            // Switching to a ranged weapon sets knockback for ranged hits. Switching to melee sets
            // stagger.
            int dir = currRanged ? DirectionKnockback : DirectionStagger;
            seman.AddStatusEffect(SE_ValkyrieFlow.Hash, itemLevel: dir);
        }

        // Runs on every hit; applies only the matching flow state.
        public static void OnCharacterDamagePrefix(Character instance, HitData hit)
        {
            if (instance == null || instance.IsPlayer() || instance.IsDead()) return;
            if (!(hit?.GetAttacker() is Player attacker)) return;
            if (attacker != Player.m_localPlayer) return;

            bool isRangedSkill = IsRanged(hit.m_skill);
            bool isMeleeSkill = PatchGuards.IsMeleeWeaponSkill(hit.m_skill);
            if (!isRangedSkill && !isMeleeSkill) return;

            var seman = attacker.GetSEMan();
            // Nothing happens unless a flow effect is active. Its Direction decides which branch
            // below can apply.
            if (!(seman.GetStatusEffect(SE_ValkyrieFlow.Hash) is SE_ValkyrieFlow flow))
                return;

            if (isRangedSkill && flow.Direction == DirectionKnockback)
            {
                float bonus = Core.TalentRuntimeService.GetValue(attacker, "valkyrie_weapon_flow_knockback", 0f);
                if (bonus > 0f)
                    hit.m_pushForce += bonus;
            }
            else if (isMeleeSkill && flow.Direction == DirectionStagger)
            {
                // Bonus stacks on top of vanilla stagger multipliers.
                float pct = Core.TalentRuntimeService.GetValue(attacker, "valkyrie_weapon_flow_stagger_pct", 0f);
                if (pct > 0f)
                    hit.m_staggerMultiplier *= (1f + pct);
            }
        }

        // Adds melee armor penetration only while stagger flow is active.
        public static float ArmorPenetration(Player attacker, Skills.SkillType skill)
        {
            if (attacker == null || !PatchGuards.IsMeleeWeaponSkill(skill))
                return 0f;

            var seman = attacker.GetSEMan();
            if (!(seman.GetStatusEffect(SE_ValkyrieFlow.Hash) is SE_ValkyrieFlow flow))
                return 0f;
            if (flow.Direction != DirectionStagger)
                return 0f;
            // Negative configured values are clamped to 0.
            return Mathf.Max(0f, Core.TalentRuntimeService.GetValue(attacker, "valkyrie_weapon_flow_armor_pen_pct", 0f));
        }

        private static bool IsRanged(ItemDrop.ItemData item) =>
            IsRanged(item?.m_shared?.m_skillType);

        /// <summary>
        /// A null nullable skill compares unequal to all three values, so a missing item or shared
        /// data counts as not ranged.
        /// </summary>
        private static bool IsRanged(Skills.SkillType? skill) =>
            skill == Skills.SkillType.Bows
            || skill == Skills.SkillType.ElementalMagic
            || skill == Skills.SkillType.Crossbows;

        private static bool IsMelee(ItemDrop.ItemData item) =>
            PatchGuards.IsMeleeWeaponSkill(item?.m_shared?.m_skillType);
    }
}
