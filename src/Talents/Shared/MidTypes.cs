/*
 * Defines the fixed table of mid-tier talents as read-only MidType instances. Each is built from a
 * string id, a description key, a "mid."-prefixed id, a branch name, a stat cache key and a signed
 * amount. Entries come in blocks by branch: bulwark, warrior, berserker, valkyrie, hunter,
 * warcaller and cultist. Each branch has three entries except hunter, which has four. All collects
 * the 22 entries in declaration order so callers can enumerate the table without naming each
 * field.
 */
using Core;

namespace Talents.Shared
{
    // Mid-tier talents: one stat per talent, grouped by branch.

    public static class MidTypes
    {
        /// <summary>
        /// Every entry uses the same argument order: id, description key, prefixed id, branch,
        /// cache key, amount. The description key is the id wrapped as "tt_mid_" + id + "_desc",
        /// and the prefixed id is "mid." + id, so renaming an entry means changing all three
        /// strings together.
        /// </summary>
        public static readonly MidType StaggerResistance = new MidType(
            "stagger_resistance", "tt_mid_stagger_resistance_desc",
            "mid.stagger_resistance", "bulwark", "passive_stagger_modifier", -0.0225f);

        public static readonly MidType ProjectileDamageTaken = new MidType(
            "projectile_damage_taken", "tt_mid_projectile_damage_taken_desc",
            "mid.projectile_damage_taken", "bulwark", "projectile_defense_pct", 0.0225f);

        public static readonly MidType HealthRegen = new MidType(
            "health_regen", "tt_mid_health_regen_desc",
            "mid.health_regen", "bulwark", "passive_health_regen", 0.02f);

        public static readonly MidType EquipmentSpeedPenalty = new MidType(
            "equipment_speed_penalty", "tt_mid_equipment_speed_penalty_desc",
            "mid.equipment_speed_penalty", "warrior", "equipment_speed_penalty_pct", -0.0375f);

        public static readonly MidType DurabilityLoss = new MidType(
            "durability_loss", "tt_mid_durability_loss_desc",
            "mid.durability_loss", "warrior", "durability_loss_pct", -0.0125f);

        public static readonly MidType KnockbackTaken = new MidType(
            "knockback_taken", "tt_mid_knockback_taken_desc",
            "mid.knockback_taken", "warrior", "knockback_taken_pct", -0.02f);

        public static readonly MidType MeleeKnockback = new MidType(
            "melee_knockback", "tt_mid_melee_knockback_desc",
            "mid.melee_knockback", "berserker", "attack_knockback_pct", -0.0425f);

        public static readonly MidType MeleeStaminaUsage = new MidType(
            "melee_stamina_usage", "tt_mid_melee_stamina_usage_desc",
            "mid.melee_stamina_usage", "berserker", "melee_stamina_pct", -0.0125f);

        public static readonly MidType Stagger = new MidType(
            "stagger", "tt_mid_stagger_desc",
            "mid.stagger", "berserker", "stagger_damage_pct", 0.0225f);

        public static readonly MidType SneakSpeed = new MidType(
            "sneak_speed", "tt_mid_sneak_speed_desc",
            "mid.sneak_speed", "valkyrie", "sneak_speed_pct", 0.025f);

        public static readonly MidType SneakDetectionRange = new MidType(
            "sneak_detection_range", "tt_mid_sneak_detection_range_desc",
            "mid.sneak_detection_range", "valkyrie", "passive_stealth_modifier", -0.0225f);

        public static readonly MidType DodgeStaminaUsage = new MidType(
            "dodge_stamina_usage", "tt_mid_dodge_stamina_usage_desc",
            "mid.dodge_stamina_usage", "valkyrie", "passive_dodge_stamina_use", -0.0225f);

        public static readonly MidType ProjectileVelocity = new MidType(
            "projectile_velocity", "tt_mid_projectile_velocity_desc",
            "mid.projectile_velocity", "hunter", "projectile_velocity_pct", 0.0725f);

        public static readonly MidType RunStaminaUsage = new MidType(
            "run_stamina_usage", "tt_mid_run_stamina_usage_desc",
            "mid.run_stamina_usage", "hunter", "passive_run_stamina_drain", -0.0275f);

        /// <summary>
        /// This is the only entry with a seventh argument (true) and a whole-number amount, 10. Its
        /// cache key ends in "_flat", where the other entries end in "_pct" or start with
        /// "passive_".
        /// </summary>
        public static readonly MidType RangedKnockback = new MidType(
            "ranged_knockback", "tt_mid_ranged_knockback_desc",
            "mid.ranged_knockback", "hunter", "ranged_knockback_flat", 10f, true);

        public static readonly MidType DrawStamina = new MidType(
            "draw_stamina", "tt_mid_draw_stamina_desc",
            "mid.draw_stamina", "hunter", "bow_draw_stamina_pct", -0.055f);

        public static readonly MidType RidingSpeed = new MidType(
            "riding_speed", "tt_mid_riding_speed_desc",
            "mid.riding_speed", "warcaller", "riding_speed_pct", 0.0125f);

        public static readonly MidType ElementalDamageTaken = new MidType(
            "elemental_damage_taken", "tt_mid_elemental_damage_taken_desc",
            "mid.elemental_damage_taken", "warcaller", "elemental_defense_pct", -0.0175f);

        public static readonly MidType StaminaRegen = new MidType(
            "stamina_regen", "tt_mid_stamina_regen_desc",
            "mid.stamina_regen", "warcaller", "passive_stamina_regen", 0.02f);

        public static readonly MidType EitrRegen = new MidType(
            "eitr_regen", "tt_mid_eitr_regen_desc",
            "mid.eitr_regen", "cultist", "passive_eitr_regen", 0.02f);

        public static readonly MidType SpellEitrCost = new MidType(
            "spell_eitr_cost", "tt_mid_spell_eitr_cost_desc",
            "mid.spell_eitr_cost", "cultist", "spell_eitr_cost_pct", -0.03f);

        public static readonly MidType BloodMagicHealthCost = new MidType(
            "blood_magic_health_cost", "tt_mid_blood_magic_health_cost_desc",
            "mid.blood_magic_health_cost", "cultist", "blood_magic_health_cost_pct", -0.0125f);

        /// <summary>
        /// Static fields are initialized in textual order, so All must stay below the entries it
        /// lists; moved above them, it would capture unset values. A new entry has to be added here
        /// as well as declared, or enumeration will not see it.
        /// </summary>
        public static readonly MidType[] All = new[]
        {
            StaggerResistance,
            ProjectileDamageTaken,
            HealthRegen,
            EquipmentSpeedPenalty,
            DurabilityLoss,
            KnockbackTaken,
            MeleeKnockback,
            MeleeStaminaUsage,
            Stagger,
            SneakSpeed,
            SneakDetectionRange,
            DodgeStaminaUsage,
            ProjectileVelocity,
            RunStaminaUsage,
            RangedKnockback,
            DrawStamina,
            RidingSpeed,
            ElementalDamageTaken,
            StaminaRegen,
            EitrRegen,
            SpellEitrCost,
            BloodMagicHealthCost,
        };
    }
}
