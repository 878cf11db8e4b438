/*
 * Builds two read-only tables when the type initializes: an array of stat definitions and an
 * ordinal map from tooltip keys to lists of display rows. The small factory helpers fill in
 * defaults so that each table entry fits on one line. Rows refer to stats only by id string and to
 * text only by key constants. A third table indexes the definitions by id; it is built from the
 * definitions array and depends on static field initializers running in textual order. Callers
 * read through Stats and AllRows, through Stat (lookup by id, throws on an unknown id) and through
 * RowsFor (lookup by key, empty result on an unknown or null key).
 */
using System;
using System.Collections.Generic;

namespace Talents.Shared
{
    // Single source of truth for talent stat display: what a stat is called (name + group + whether the
    // talent tool's stat vocabulary has a word for it) and how its values read on the tooltip. Both the
    // in-game tooltip and the talent-tool bridge project from here, so the two cannot drift again.
    public static class StatCatalog
    {
        /// <summary>
        /// The "Of…" keys fill the base-pattern slot (baseKey) of Share-form rows only. For
        /// example, bulwark_warden_heal_pct pairs OfYourMaxHealth with PerHit. Each constant in
        /// this group is used at least once in _rows, so renaming one also means checking the rows
        /// that pass it.
        /// </summary>
        public const string OfYourMaxHealth = "tt_fmt_of_your_max_health";
        public const string OfTargetMaxHealth = "tt_fmt_of_target_max_health";
        public const string OfYourMissingHealth = "tt_fmt_of_your_missing_health";
        public const string OfYourArmour = "tt_fmt_of_your_armour";
        public const string OfSummonMaxHealth = "tt_fmt_of_summon_max_health";
        public const string OfYourMaxStamina = "tt_fmt_of_your_max_stamina";
        public const string OfYourMaxAdrenaline = "tt_fmt_of_your_max_adrenaline";
        public const string OfYourMaxEitr = "tt_fmt_of_your_max_eitr";
        public const string OfYourStaffForTheEitr = "tt_fmt_of_your_staff_for_the_eitr";
        public const string OfDamageTaken = "tt_fmt_of_damage_taken";
        public const string OfTheHealing = "tt_fmt_of_the_healing";
        public const string OfTheHit = "tt_fmt_of_the_hit";
        public const string OfTheOriginal = "tt_fmt_of_the_original";
        public const string OfTheBomb = "tt_fmt_of_the_bomb";
        public const string OfParriedDamage = "tt_fmt_of_parried_damage";
        public const string OfNearbyPlayersDamageTaken = "tt_fmt_of_nearby_players_damage_taken";

        // Suffix family: phrases a base pattern ("+{0~}") attaches to.
        public const string PerHit = "tt_fmt_per_hit";
        /// <summary>
        /// The "Per…" keys go into the suffix slot, for both Bonus rows (PerEnemy, PerPlayer,
        /// PerHealth, PerArmourPoint) and Share rows (PerHit). Since Bonus and Share take the
        /// suffix at different argument positions, place each by the helper's own signature.
        /// </summary>
        public const string PerEnemy = "tt_fmt_per_enemy";
        public const string PerPlayer = "tt_fmt_per_player";
        public const string PerHealth = "tt_fmt_per_health";
        public const string PerArmourPoint = "tt_fmt_per_armour_point";

        // Tail clauses for extra condition rows; these keep a "from X" / "against Y" line reading as one phrase.
        public const string OnTopOfUsualCost = "tt_fmt_on_top_of_usual_cost";
        /// <summary>
        /// In _rows, only the first two of these tail keys go in the suffix slot (OnTopOfUsualCost,
        /// OnRemainingBurnOrPoison). The From…/Against… keys are passed as a row's label instead,
        /// which is why rows that use them go through R or the label parameter of Bonus.
        /// </summary>
        public const string OnRemainingBurnOrPoison = "tt_fmt_on_remaining_burn_or_poison";
        public const string FromFocusTarget = "tt_fmt_from_focus_target";
        public const string FromOtherEnemies = "tt_fmt_from_other_enemies";
        public const string AgainstPoisoned = "tt_fmt_against_poisoned";
        public const string AgainstFrozen = "tt_fmt_against_frozen";
        /// <summary>
        /// MaxLabel is passed as a label, not a suffix, on rows that show a ceiling. Examples are
        /// rampage damage, iron skin armour and corrosion.
        /// </summary>
        public const string MaxLabel = "tt_fmt_max_label";

        /// <summary>
        /// Levels is the unit of the single Flat row warrior_even_ground_resist_steps, whose scale
        /// is -1, so no percent sign applies. The three Unit keys are passed as the unit argument
        /// of Param rows.
        /// </summary>
        public const string Levels = "tt_fmt_levels";
        public const string UnitMetres = "tt_fmt_unit_m";
        public const string UnitSeconds = "tt_fmt_unit_s";
        public const string UnitDegrees = "tt_fmt_unit_deg";

        /// <summary>
        /// Positional shorthand for a StatDef, with defaults of group None, searchable true and no
        /// tool name. For example, S("stagger", Own("stagger"), StatGroup.Offense) yields id
        /// "stagger", name key "tt_stat_stagger", group Offense, searchable true and a null tool
        /// name. In _stats, every entry that passes a toolNameEn uses a key not built by Own.
        /// </summary>
        static StatDef S(string id, string nameKey, StatGroup group = StatGroup.None, bool searchable = true, string toolNameEn = null)
            => new StatDef(id, nameKey, group, searchable, toolNameEn);

        /// <summary>
        /// Builds the name key for a stat that has no reused key from elsewhere, by prefixing the
        /// id. For example, Own("zoom") returns "tt_stat_zoom", so the id and the key must change
        /// together.
        /// </summary>
        static string Own(string id)
        {
            return "tt_stat_" + id;
        }

        /// <summary>
        /// Full-argument row factory that every other row helper forwards to. Its argument order is
        /// stat, form, scale, baseKey, suffix, unit, others, label. Positional calls in _rows
        /// depend on this order: R("fire", StatForm.Share, 100f, OfYourArmour, null, null, false,
        /// AgainstPoisoned) sets the base key and the label and leaves suffix and unit null.
        /// </summary>
        static StatRow R(string stat, StatForm form, float scale, string baseKey = null, string suffix = null, string unit = null, bool others = false, string label = null)
            => new StatRow(stat, form, scale, baseKey, suffix, unit, others, label);

        /// <summary>
        /// Bonus rows never carry a base key or a unit. A scale of -100 flips the displayed sign.
        /// Traced through StatFormat.Number, Number(StatForm.Bonus, 0.15f, -100f) gives a result of
        /// -15 and a magnitude of "15%", and the Bonus branch prefixes "-", giving "-15%". A raw
        /// 0.15 with the default scale of 100 reads "+15%".
        /// </summary>
        static StatRow Bonus(string stat, float scale = 100f, string suffix = null, bool others = false, string label = null)
            => R(stat, StatForm.Bonus, scale, null, suffix, null, others, label);

        /// <summary>
        /// The baseKey comes second and scale comes last, unlike Bonus, which is why
        /// hunter_hunters_mark_stamina passes scale: 1f by name. There is no label parameter, so a
        /// Share row that needs a label is written with R directly.
        /// </summary>
        static StatRow Share(string stat, string baseKey = null, string suffix = null, bool others = false, float scale = 100f)
            => R(stat, StatForm.Share, scale, baseKey, suffix, null, others, null);

        /// <summary>
        /// Parameter rows carry only a scale and a unit: base, suffix and label stay null and
        /// others stays false. Through StatFormat.Number, Param("chance", 100f) with 0.25 reads
        /// "25%", without a plus sign because Parameter is not Flat or Bonus. Param("zoom", -1f,
        /// UnitDegrees) with 10 reads "-10", with no percent sign since |scale| is below 100.
        /// </summary>
        static StatRow Param(string stat, float scale = 1f, string unit = null)
            => R(stat, StatForm.Parameter, scale, null, null, unit, false, null);

        /// <summary>
        /// Wraps a single row so it fits the dictionary's list-typed value. Each call allocates its
        /// own one-element array, so no two keys share a list instance.
        /// </summary>
        static IReadOnlyList<StatRow> One(StatRow row)
        {
            return new[] { row };
        }

        // Every catalogued game stat, grouped by what it governs.
        static readonly StatDef[] _stats = new[]
        {
            S("damage", "inventory_damage", StatGroup.None, true, "Damage"),
            S("physical_damage", Own("physical_damage"), StatGroup.Offense),
            S("elemental_damage", Own("elemental_damage"), StatGroup.Offense),
            S("attack_speed", Own("attack_speed"), StatGroup.Offense),
            S("extra_hit", Own("extra_hit")),
            S("blunt", "inventory_blunt", StatGroup.None, true, "Blunt"),
            S("pierce", "inventory_pierce", StatGroup.None, true, "Pierce"),
            S("fire", "inventory_fire", StatGroup.None, true, "Fire"),
            S("frost", "inventory_frost", StatGroup.None, true, "Frost"),
            S("lightning", "inventory_lightning", StatGroup.None, true, "Lightning"),
            S("armour_penetration", Own("armour_penetration")),
            S("stagger", Own("stagger"), StatGroup.Offense),
            S("melee_knockback", Own("melee_knockback"), StatGroup.Offense),
            S("ranged_knockback", Own("ranged_knockback"), StatGroup.Offense),
            S("projectile_velocity", Own("projectile_velocity"), StatGroup.Offense),
            S("adrenaline", "item_maxadrenaline", StatGroup.Offense, true, "Adrenaline"),
            S("adrenaline_gain", Own("adrenaline_gain")),
            S("health", "se_health", StatGroup.Defense, true, "Health"),
            S("health_regen", "se_healthregen", StatGroup.Defense, true, "Health regen"),
            S("health_gain", "se_health_upfront", StatGroup.None, true, "Health gain"),
            S("healing_limit", Own("healing_limit")),
            S("armour", "item_armor", StatGroup.Defense, true, "Armour"),
            S("stagger_resistance", "se_stagger", StatGroup.Defense, true, "Stagger resistance"),
            S("knockback_taken", Own("knockback_taken"), StatGroup.Defense),
            S("damage_taken", Own("damage_taken")),
            S("projectile_damage_taken", Own("projectile_damage_taken"), StatGroup.Defense),
            S("elemental_damage_taken", Own("elemental_damage_taken"), StatGroup.Defense),
            S("damage_taken_for_allies", Own("damage_taken_for_allies")),
            S("delayed_damage", Own("delayed_damage")),
            S("damage_reflected", Own("damage_reflected")),
            S("stamina", "se_stamina", StatGroup.Stamina, true, "Stamina"),
            S("stamina_regen", "se_staminaregen", StatGroup.Stamina, true, "Stamina regen"),
            S("stamina_gain", "se_stamina_upfront", StatGroup.None, true, "Stamina gain"),
            S("melee_stamina_usage", Own("melee_stamina_usage"), StatGroup.Stamina),
            S("dodge_stamina_usage", "se_dodgestamina", StatGroup.Stamina, true, "Dodge stamina usage"),
            S("run_stamina_usage", "se_runstamina", StatGroup.Stamina, true, "Run stamina usage"),
            S("draw_stamina", "item_staminahold", StatGroup.Stamina, true, "Draw stamina"),
            S("eitr", "item_food_eitr", StatGroup.Eitr, true, "Eitr"),
            S("eitr_regen", "se_eitrregen", StatGroup.Eitr, true, "Eitr regen"),
            S("spell_eitr_cost", Own("spell_eitr_cost"), StatGroup.Eitr),
            S("blood_magic_health_cost", Own("blood_magic_health_cost"), StatGroup.Eitr),
            S("eitr_gain", "se_eitr_upfront", StatGroup.None, true, "Eitr gain"),
            S("movement_speed", "item_movement_modifier", StatGroup.None, true, "Movement speed"),
            S("sneak_speed", Own("sneak_speed"), StatGroup.Utility),
            S("riding_speed", Own("riding_speed"), StatGroup.Utility),
            S("sail_force", Own("sail_force")),
            S("max_carry_weight", "se_max_carryweight", StatGroup.Utility, true, "Max carry weight"),
            S("equipment_speed_penalty", Own("equipment_speed_penalty"), StatGroup.Utility),
            S("durability_loss", Own("durability_loss"), StatGroup.Utility),
            S("sneak_detection_range", Own("sneak_detection_range"), StatGroup.Utility),
            S("draw_and_reload_time", Own("draw_and_reload_time")),
            S("forsaken_power_cooldown", Own("forsaken_power_cooldown")),
            S("mead_cooldown", Own("mead_cooldown")),
            S("debuff_duration", Own("debuff_duration")),
            S("aura_strength", Own("aura_strength")),
            S("follower_damage", Own("follower_damage")),
            S("follower_movement_speed", Own("follower_movement_speed")),
            S("follower_attack_speed", Own("follower_attack_speed")),
            S("enemy_armour", Own("enemy_armour")),
            S("enemy_movement_speed", Own("enemy_movement_speed")),
            S("enemy_attack_speed", Own("enemy_attack_speed")),
            S("enemy_damage", Own("enemy_damage")),
            S("enemy_resistance", Own("enemy_resistance")),
            S("chance", Own("chance"), StatGroup.None, false),
            S("radius", "tt_ui_tooltip_radius_label", StatGroup.None, false),
            S("health_threshold", "tt_ui_tooltip_health_threshold_label", StatGroup.None, false),
            S("max_enemies", Own("max_enemies"), StatGroup.None, false),
            S("invulnerability", Own("invulnerability"), StatGroup.None, false),
            S("charge_time", "tt_ui_tooltip_charge_time_label", StatGroup.None, false),
            S("duration", "tt_ui_tooltip_duration_label", StatGroup.None, false),
            S("cooldown", "tt_ui_tooltip_cooldown_label", StatGroup.None, false),
            S("zoom", Own("zoom"), StatGroup.None, false),
            S("use_stamina", "item_staminause", StatGroup.None, false, "Use stamina"),
            S("placeholder", Own("placeholder"), StatGroup.None, false),
        };

        /// <summary>
        /// Definitions in declaration order. The same array feeds the id index.
        /// </summary>
        public static IReadOnlyList<StatDef> Stats
        {
            get { return _stats; }
        }

        /// <summary>
        /// Every tooltip key with its rows. Keys compare ordinally, so lookups are case-sensitive.
        /// </summary>
        public static IReadOnlyDictionary<string, IReadOnlyList<StatRow>> AllRows
        {
            get { return _rows; }
        }

        /// <summary>
        /// Strict lookup for an id that is expected to exist. Rows name stats by id string, and
        /// nothing at initialization checks those ids against _stats. A misspelled stat id in _rows
        /// therefore surfaces only when it reaches this method.
        /// </summary>
        public static StatDef Stat(string id)
        {
            StatDef def;
            // An unknown id throws KeyNotFoundException with the id in the message, rather than
            // returning null. A null id makes the dictionary throw ArgumentNullException before
            // this check is reached.
            if (!_byId.TryGetValue(id, out def)) throw new KeyNotFoundException("Unknown stat: " + id);
            return def;
        }

        /// <summary>
        /// Lenient counterpart to Stat, for keys that may have no tooltip rows.
        /// </summary>
        public static IReadOnlyList<StatRow> RowsFor(string cacheKey)
        {
            IReadOnlyList<StatRow> rows;
            // The null test comes first because Dictionary.TryGetValue throws on a null key. A
            // missing or null key returns the shared empty array from Array.Empty, so callers can
            // iterate the result without a null check.
            return cacheKey != null && _rows.TryGetValue(cacheKey, out rows) ? rows : Array.Empty<StatRow>();
        }

        // Read-out rows per tooltip key. Most keys have a single row; the array shape admits multi-row
        // tooltips. An unknown key yields no rows.
        static readonly Dictionary<string, IReadOnlyList<StatRow>> _rows = new Dictionary<string, IReadOnlyList<StatRow>>(StringComparer.Ordinal)
        {
            // Warrior — Bulwark.
            { "hp_pct", One(Bonus("health")) },
            { "stamina_pct", One(Bonus("stamina")) },
            { "carry_weight_flat", One(R("max_carry_weight", StatForm.Flat, 1f)) },
            { "adrenaline_pct", One(Bonus("adrenaline")) },
            { "passive_armor_multiplier", One(Bonus("armour")) },
            { "phys_dmg_pct", One(Bonus("physical_damage")) },
            { "attack_speed_pct", One(Bonus("attack_speed")) },
            { "elemental_dmg_pct", One(Bonus("elemental_damage")) },
            { "eitr_flat", One(R("eitr", StatForm.Flat, 1f)) },
            { "passive_stagger_modifier", One(Bonus("stagger_resistance", -100f)) },
            { "projectile_defense_pct", One(Bonus("projectile_damage_taken", -100f)) },
            { "passive_health_regen", One(Bonus("health_regen")) },
            { "equipment_speed_penalty_pct", One(Bonus("equipment_speed_penalty")) },
            { "durability_loss_pct", One(Bonus("durability_loss")) },
            { "knockback_taken_pct", One(Bonus("knockback_taken")) },
            { "attack_knockback_pct", One(Bonus("melee_knockback")) },
            { "melee_stamina_pct", One(Bonus("melee_stamina_usage")) },
            { "stagger_damage_pct", One(Bonus("stagger")) },
            { "sneak_speed_pct", One(Bonus("sneak_speed")) },
            { "passive_stealth_modifier", One(Bonus("sneak_detection_range")) },
            { "passive_dodge_stamina_use", One(Bonus("dodge_stamina_usage")) },
            { "projectile_velocity_pct", One(Bonus("projectile_velocity")) },
            { "passive_run_stamina_drain", One(Bonus("run_stamina_usage")) },
            { "ranged_knockback_flat", One(R("ranged_knockback", StatForm.Flat, 1f)) },
            { "bow_draw_stamina_pct", One(Bonus("draw_stamina")) },
            { "riding_speed_pct", One(Bonus("riding_speed")) },
            { "elemental_defense_pct", One(Bonus("elemental_damage_taken")) },
            { "passive_stamina_regen", One(Bonus("stamina_regen")) },
            { "passive_eitr_regen", One(Bonus("eitr_regen")) },
            { "spell_eitr_cost_pct", One(Bonus("spell_eitr_cost")) },
            { "blood_magic_health_cost_pct", One(Bonus("blood_magic_health_cost")) },
            { "bulwark_rampart_armor_pct", One(Bonus("armour")) },
            { "bulwark_rampart_hold_sec", One(Param("duration", 1f, UnitSeconds)) },
            { "bulwark_rampart_rebuild_sec", One(Param("cooldown", 1f, UnitSeconds)) },
            { "bulwark_battle_hardened_heal_pct", One(Share("health_gain", OfYourMaxHealth, PerHit)) },
            { "bulwark_battle_hardened_stagger_pct", One(Bonus("stagger_resistance", -100f, PerEnemy)) },
            { "bulwark_battle_hardened_enemy_cap", One(Param("max_enemies")) },
            { "bulwark_warden_radius", One(Param("radius", 1f, UnitMetres)) },
            { "bulwark_warden_heal_pct", One(Share("health_gain", OfYourMaxHealth, PerHit)) },
            { "bulwark_sworn_shield_share_pct", One(Share("damage_taken_for_allies", OfNearbyPlayersDamageTaken, null, others: true)) },
            { "bulwark_pavise_pct", One(Bonus("projectile_damage_taken", -100f)) },
            { "bulwark_thorns_reflect_pct", One(Share("damage_reflected", OfDamageTaken)) },
            { "bulwark_shield_charge_cost", One(Param("use_stamina")) },
            { "bulwark_shield_charge_damage_pct", One(Share("blunt", OfYourMaxHealth)) },
            { "bulwark_immolation_armor_pct", One(Share("fire", OfYourArmour)) },
            { "bulwark_immolation_poisoned_armor_pct", One(R("fire", StatForm.Share, 100f, OfYourArmour, null, null, false, AgainstPoisoned)) },
            { "bulwarks_edge_bonus", One(Bonus("damage", 100f, PerHealth)) },
            { "bulwark_iron_skin_armor_pct", One(Bonus("armour", 100f, null, false, MaxLabel)) },
            { "bulwark_iron_skin_enemy_cap", One(Param("max_enemies")) },
            { "bulwark_ironclad_factor", One(Share("health", OfYourArmour)) },

            // Warrior — Blademaster.
            { "warrior_discipline_stamina_pct", One(Share("stamina_gain", OfYourMaxStamina)) },
            { "warrior_riposte_speed_pct", One(Bonus("attack_speed")) },
            { "warrior_second_wind_armor_pct", One(Share("stamina_gain", OfYourArmour)) },
            { "warrior_master_at_arms_slash_pct", One(Bonus("damage")) },
            { "warrior_master_at_arms_stagger_mod", One(Bonus("stagger")) },
            { "warrior_master_at_arms_impale_pct", One(Share("pierce", OfTheHit)) },
            { "warrior_triumph_heal_pct", One(Share("health_gain", OfYourArmour, null, others: true)) },
            { "warrior_revenge_dmg_pct", One(Share("blunt", OfDamageTaken)) },
            { "warrior_even_ground_armor_pct", One(Bonus("armour", 100f, null, false, MaxLabel)) },
            { "warrior_even_ground_resist_steps", One(R("enemy_resistance", StatForm.Flat, -1f, null, null, Levels)) },
            { "warrior_last_bastion_armor_pct", One(Share("health_gain", OfYourArmour)) },
            { "warrior_last_bastion_invuln_sec", One(Param("invulnerability", 1f, UnitSeconds)) },
            { "warrior_hamstring_speed_pct", One(Bonus("enemy_movement_speed", -100f)) },
            { "warrior_hamstring_armor_pct", One(Bonus("enemy_armour", -100f)) },
            { "warrior_reflect_pct", One(Share("damage_reflected", OfParriedDamage)) },
            { "warrior_focus_pct", new[]
                {
                    Bonus("damage_taken", -100f, null, false, FromOtherEnemies),
                    Bonus("damage_taken", 100f, null, false, FromFocusTarget),
                } },

            // Berserker.
            { "berserker_rampage_damage_pct", One(Bonus("damage", 100f, null, false, MaxLabel)) },
            { "berserker_blood_rush_speed_pct", One(Bonus("attack_speed")) },
            { "berserker_axe_mastery_stamina_pct", One(Bonus("melee_stamina_usage")) },
            { "berserker_execution_dmg_pct", One(Bonus("damage")) },
            { "berserker_deferred_pain_pct", One(Share("delayed_damage", OfDamageTaken)) },
            { "berserker_blood_pact_return_pct", One(Share("adrenaline_gain", OfYourMaxAdrenaline)) },
            { "berserker_glass_cannon_hp_cap_pct", One(Share("healing_limit", OfYourMaxHealth)) },
            { "berserker_glass_cannon_dmg_pct", One(Bonus("damage")) },
            { "berserker_apex_dr_pct", One(Bonus("damage_taken", -100f)) },
            { "berserker_overwhelm_stagger_pct", One(Bonus("stagger")) },
            { "berserker_overwhelm_heal_pct", One(Share("health_gain", OfYourMissingHealth)) },
            { "berserker_savage_proc_chance_pct", One(Param("chance", 100f)) },
            { "berserker_savage_dmg_pct", One(Share("extra_hit", OfTheHit)) },
            { "berserker_blood_blessing_stamina_pct", One(Share("stamina_gain", OfTheHealing)) },

            // Valkyrie.
            { "valkyrie_peak_condition_damage_pct", One(Bonus("damage")) },
            { "valkyrie_lethal_patience_cap_sec", One(Param("charge_time", 1f, UnitSeconds)) },
            { "valkyrie_lethal_patience_damage_pct", One(Bonus("damage")) },
            { "valkyrie_weapon_swap_stamina_per_sec", One(Share("stamina_gain", OfYourMaxStamina)) },
            { "valkyrie_weapon_swap_speed_pct", One(Bonus("movement_speed")) },
            { "valkyrie_shadow_dash_speed_pct", One(Bonus("movement_speed")) },
            { "valkyrie_cripple_slow_pct", One(Bonus("enemy_attack_speed", -100f)) },
            { "valkyrie_battle_rhythm_stamina_return_pct", One(Share("stamina_gain", OfYourMaxStamina)) },
            { "valkyrie_feint_damage_pct", One(Bonus("damage")) },
            { "valkyrie_weapon_flow_knockback", One(R("ranged_knockback", StatForm.Flat, 1f)) },
            { "valkyrie_weapon_flow_stagger_pct", One(Bonus("stagger")) },
            { "valkyrie_weapon_flow_armor_pen_pct", One(Share("armour_penetration")) },
            { "valkyrie_battle_waltz_speed_pct", One(Bonus("attack_speed")) },
            { "valkyrie_duel_series_max_damage_pct", One(Bonus("damage", 100f, null, false, MaxLabel)) },

            // Hunter.
            { "hunter_staggering_shot_stagger_pct", One(Bonus("stagger")) },
            { "hunter_hawk_eye_distance_damage_pct", One(Bonus("damage", 100f, null, false, MaxLabel)) },
            { "hunter_hawk_eye_zoom_fov", One(Param("zoom", -1f, UnitDegrees)) },
            { "hunter_explosive_shot_damage_pct", One(Share("extra_hit", OfTheBomb)) },
            { "quiver_economy_chance", One(Param("chance", 100f)) },
            { "hunter_hunters_mark_stamina", One(Share("stamina_gain", null, PerHit, others: true, scale: 1f)) },
            { "hunter_after_attack_move_speed_pct", One(Bonus("movement_speed")) },
            { "hunter_quickshot_damage_pct", One(Bonus("damage")) },
            { "hunter_pack_leader_damage_pct", One(Bonus("follower_damage")) },
            { "hunter_power_draw_duration_pct", One(Bonus("draw_and_reload_time")) },
            { "hunter_power_draw_damage_pct", One(Bonus("damage")) },
            { "hunter_deadeye_armor_pen_pct", One(Share("armour_penetration")) },
            { "hunter_double_shot_chance", One(Param("chance", 100f)) },
            { "hunter_double_shot_damage_pct", One(Share("extra_hit", OfTheOriginal)) },
            { "hunter_triple_shot_chance", One(Param("chance", 100f)) },
            { "hunter_triple_shot_damage_pct", One(Share("extra_hit", OfTheOriginal)) },

            // Warcaller.
            { "warcaller_warband_per_player_pct", One(Bonus("stamina_regen", 100f, PerPlayer, others: true)) },
            { "warcaller_seafarer_ship_speed_pct", One(Bonus("sail_force")) },
            { "warcaller_seafarer_wet_speed_pct", One(Bonus("movement_speed")) },
            { "warcaller_battle_march_pct", new[]
                {
                    Bonus("movement_speed", 100f, null, others: true),
                    Bonus("run_stamina_usage", -100f, null, others: true),
                } },
            { "warcaller_chain_lightning_armor_pct", One(Bonus("enemy_armour", -100f)) },
            { "warcaller_divine_favor_pct", One(Bonus("forsaken_power_cooldown", -100f)) },
            { "warcaller_lifeline_heal_pct", One(Share("health_gain", OfTargetMaxHealth, null, others: true)) },
            { "warcaller_frost_emperor_slow_pct", One(Bonus("enemy_movement_speed", -100f)) },
            { "warcaller_necromancer_chance", One(Param("chance", 100f)) },
            { "warcaller_storm_lord_damage_pct", One(Share("lightning", OfYourMaxHealth)) },
            { "warcaller_demoralize_damage_pct", One(Bonus("enemy_damage", -100f)) },
            { "warcaller_banner_bearer_amplify_pct", new[]
                {
                    Bonus("armour"),
                    Bonus("aura_strength", 100f, null, others: true),
                } },

            // Cultist.
            { "cultist_mastery_shatter_pct", One(R("damage", StatForm.Bonus, 100f, null, null, null, false, AgainstFrozen)) },
            { "cultist_mastery_corrosion_pct", One(Bonus("enemy_armour", -100f, null, false, MaxLabel)) },
            { "cultist_mastery_discharge_pct", One(Share("lightning", OfTheHit)) },
            { "cultist_mastery_incinerate_pct", One(Param("health_threshold", 100f)) },
            { "cultist_reactions_burst_pct", One(Bonus("damage", 100f, OnRemainingBurnOrPoison)) },
            { "cultist_soul_harvest_eitr_pct", One(Share("eitr_gain", OfYourMaxEitr)) },
            { "cultist_spellguard_eitr_regen_per_armor", One(Bonus("eitr_regen", 100f, PerArmourPoint)) },
            { "cultist_blood_pact_cost_pct", One(Bonus("blood_magic_health_cost", 100f, OnTopOfUsualCost)) },
            { "cultist_blood_pact_heal_pct", One(Share("health_gain", OfSummonMaxHealth)) },
            { "cultist_horde_move_speed_pct", One(Bonus("follower_movement_speed")) },
            { "cultist_horde_attack_speed_pct", One(Bonus("follower_attack_speed")) },
            { "cultist_chain_blink_nova_pct", One(Share("damage", OfYourStaffForTheEitr)) },
            { "cultist_nimble_hands_cooldown_pct", One(Bonus("mead_cooldown", -100f)) },
            { "cultist_cleansing_aura_duration_cut_pct", One(Bonus("debuff_duration", -100f)) },
        };

        /// <summary>
        /// Static field initializers run in textual order, and Index reads _stats. That makes this
        /// field depend on sitting below _stats. If it were moved above, Index would iterate a null
        /// array and type initialization would fail. _rows does not depend on it, since the row
        /// helpers never read the index.
        /// </summary>
        static readonly Dictionary<string, StatDef> _byId = Index();

        static Dictionary<string, StatDef> Index()
        {
            var map = new Dictionary<string, StatDef>(StringComparer.Ordinal);
            // Indexer assignment instead of Add means a repeated id does not throw. The later
            // definition silently replaces the earlier one in the index, while Stats still lists
            // both.
            foreach (StatDef def in _stats) map[def.Id] = def;
            return map;
        }
    }
}
