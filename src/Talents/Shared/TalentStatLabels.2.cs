/*
 * Maps talent cache keys to a label key, a scale and a percent flag, and turns a key and a raw
 * value into tooltip text. All three methods look the key up in one static dictionary. A
 * registered key has its label passed through the replaceable Translate delegate and its value
 * multiplied by its scale. An unregistered key falls back to itself and its unscaled value.
 * PercentStatEffect calls GetLabel for its rank lines and progression rows, but formats its own
 * percentages.
 */
using System;
using System.Collections.Generic;

namespace Talents.Shared
{
    /// <summary>
    /// Lookup table from talent cache key to display label key and scale, so
    /// talent tooltips can render effect values.
    /// </summary>
    public static class TalentStatLabels
    {
        /// <summary>Translates a label key; identity by default.</summary>
        public static Func<string, string> Translate = key => key;

        /// <summary>Returns the display label for a modifier key, or the key itself
        /// if no label was registered (so unknown effects don't crash the UI).</summary>
        public static string GetLabel(string cacheKey)
        {
            // Only registered label keys go through Translate; an unregistered cache key comes
            // back exactly as given. Several cache keys share one label key. For example,
            // warrior_riposte_speed_pct, berserker_blood_rush_speed_pct and
            // valkyrie_battle_waltz_speed_pct all return the translation of tt_stat_attack_speed.
            return _entries.TryGetValue(cacheKey, out var e) ? Translate(e.LabelKey) : cacheKey;
        }

        /// <summary>Format a single value with the registered scale. Falls back to a
        /// signed value with up to two decimals when the key is unregistered.</summary>
        public static string FormatValue(string cacheKey, float value)
        {
            // An unknown key gets no scale, so a stored fraction stays a fraction: 0.05 for an
            // unlisted key prints as "+0.05", not "+5%".
            if (!_entries.TryGetValue(cacheKey, out var e))
            {
                // Zero counts as non-negative and gets a plus sign, so 0 prints as "+0". Negative
                // values need no sign added because the number format already writes the minus.
                string sign = value >= 0 ? "+" : "";
                // The "0.##" format keeps at most two decimals and drops trailing zeros: 3.456
                // gives "+3.46", 2.5 gives "+2.5" and 7 gives "+7". String interpolation uses the
                // current culture, so the decimal separator follows it.
                return $"{sign}{value:0.##}";
            }
            // The scale is applied before the sign test, so the sign matches the number shown. For
            // hp_pct (scale 100, percent), 0.05 becomes 5 and prints "+5%". For carry_weight_flat
            // (scale 1, not percent), 25 stays 25 and prints "+25".
            float scaled = value * e.Scale;
            string s = scaled >= 0 ? "+" : "";
            // Percent entries round to one decimal and add "%"; other entries keep up to two
            // decimals. hunter_double_shot_chance at 0.123 scales to 12.3 and prints "+12.3%".
            // passive_speed_modifier at -0.2 scales to -20 and prints "-20%".
            return e.Percent ? $"{s}{scaled:0.#}%" : $"{s}{scaled:0.##}";
        }

        /// <summary>Format "Label: value" using the registered scale and a sensible
        /// number of decimals. Falls back to the raw key and a signed value with up to
        /// two decimals if the key isn't registered.</summary>
        public static string Format(string cacheKey, float value)
        {
            // Gives the same text as GetLabel(cacheKey) + ": " + FormatValue(cacheKey, value), but
            // repeats the lookup and formatting itself. A change to the rounding, sign or suffix
            // rules in one of these methods is therefore not picked up by the other.
            string label, formatted;
            if (_entries.TryGetValue(cacheKey, out var e))
            {
                // One dictionary lookup supplies both the translated label and the scale used for
                // the value below.
                label = Translate(e.LabelKey);
                float scaled = value * e.Scale;
                string s = scaled >= 0 ? "+" : "";
                // The sign is taken from the scaled value, as in FormatValue. For example,
                // bulwark_block_charges at 2 prints "+2", and stamina_pct at 0.1 prints "+10%".
                formatted = e.Percent ? $"{s}{scaled:0.#}%" : $"{s}{scaled:0.##}";
            }
            else
            {
                // Unregistered keys skip both Translate and scaling, so "unknown_key" with -1.5
                // returns "unknown_key: -1.5".
                label = cacheKey;
                string s = value >= 0 ? "+" : "";
                formatted = $"{s}{value:0.##}";
            }
            return label + ": " + formatted;
        }

        /// <summary>
        /// The display rule for one key. As a readonly struct stored by value in the dictionary, an
        /// entry cannot be changed after the table is built.
        /// </summary>
        private readonly struct Entry
        {
            public readonly string LabelKey;
            /// <summary>
            /// The multiplier from the stored value to the displayed number. Every entry in the
            /// table uses either 100, for fractions shown as percents, or 1, for values shown as
            /// they are, such as charges, radii, seconds or field of view.
            /// </summary>
            public readonly float Scale;
            /// <summary>
            /// This flag only changes the decimals and the "%" suffix; it does not apply any
            /// scaling. A percent entry with scale 1 would print 0.5 as "+0.5%", not "+50%".
            /// </summary>
            public readonly bool Percent;

            /// <summary>
            /// With the defaults of scale 1 and no percent, an entry given only a label key shows
            /// its value unchanged, with up to two decimals.
            /// </summary>
            public Entry(string labelKey, float scale = 1f, bool percent = false)
            {
                LabelKey = labelKey;
                Scale = scale;
                Percent = percent;
            }
        }

        /// <summary>
        /// Private, and only read by the methods above. The indexer-style initializer assigns
        /// rather than calling Add, so a repeated cache key would replace the earlier entry instead
        /// of throwing. Lookups use the default string comparer, so keys are case-sensitive.
        /// quiver_economy_chance, which HunterQuiverEconomy reads, is scaled by 100, so a cached
        /// 0.15 shows as "+15%". tt_stat_carry_weight labels both carry_weight_pct (scale 100,
        /// percent) and carry_weight_flat (scale 1).
        /// </summary>
        private static readonly Dictionary<string, Entry> _entries = new Dictionary<string, Entry>
        {
            // Vitality
            ["hp_pct"]                        = new Entry("tt_stat_hp",                        100f, percent: true),
            ["stamina_pct"]                   = new Entry("tt_stat_stamina",                   100f, percent: true),
            ["carry_weight_pct"]              = new Entry("tt_stat_carry_weight",              100f, percent: true),
            ["carry_weight_flat"]             = new Entry("tt_stat_carry_weight",                1f),
            ["adrenaline_pct"]                = new Entry("tt_stat_adrenaline",                100f, percent: true),
            ["passive_stagger_modifier"]      = new Entry("tt_stat_stagger_buildup",            100f, percent: true),
            ["passive_speed_modifier"]        = new Entry("tt_stat_move_speed",               100f, percent: true),
            ["passive_run_stamina_drain"]     = new Entry("tt_stat_run_stamina",                100f, percent: true),
            ["passive_jump_stamina_use"]      = new Entry("tt_stat_jump_stamina",               100f, percent: true),
            ["passive_dodge_stamina_use"]     = new Entry("tt_stat_dodge_stamina",              100f, percent: true),
            ["passive_health_regen"]          = new Entry("tt_stat_health_regen",                 1f),
            ["phys_dmg_pct"]                  = new Entry("tt_stat_phys_damage",                100f, percent: true),
            ["passive_armor_multiplier"]      = new Entry("tt_stat_armor",                      100f, percent: true),
            ["bulwark_block_charges"]         = new Entry("tt_stat_block_charges",                1f),
            ["bulwark_warden_radius"]         = new Entry("tt_stat_warden_radius",                1f),
            ["bulwark_warden_heal_pct"]       = new Entry("tt_stat_warden_heal",                100f, percent: true),
            ["bulwark_shield_charge_cost"]    = new Entry("tt_stat_shield_charge_cost",           1f),
            ["bulwark_shield_charge_damage_pct"] = new Entry("tt_stat_shield_charge_dmg",      100f, percent: true),
            ["bulwark_pavise_pct"]            = new Entry("tt_stat_ranged_defense",             100f, percent: true),
            ["bulwark_thorns_reflect_pct"]    = new Entry("tt_stat_thorns_reflect",              100f, percent: true),
            ["bulwarks_edge_bonus"]           = new Entry("tt_stat_dmg_per_hp",                   100f, percent: true),
            ["bulwark_immolation_armor_pct"]  = new Entry("tt_stat_immolation_dmg",               100f, percent: true),
            ["bulwark_ironclad_factor"]       = new Entry("tt_stat_armor_to_hp",                  100f, percent: true),
            ["bulwark_battle_hardened_stagger_pct"] = new Entry("tt_stat_stagger_buildup",   100f, percent: true),
            ["bulwark_battle_hardened_enemy_cap"] = new Entry("tt_stat_battle_hardened_cap",     1f),

            // Warrior tree
            ["warrior_iron_stride_pct"]       = new Entry("tt_stat_equip_penalty",              100f, percent: true),
            ["warrior_last_bastion_armor_pct"] = new Entry("tt_stat_heal_on_lethal",            100f, percent: true),
            ["warrior_last_bastion_invuln_sec"] = new Entry("tt_stat_invuln_duration",            1f),
            ["warrior_discipline_stamina_pct"] = new Entry("tt_stat_discipline_stamina",        100f, percent: true),
            ["warrior_riposte_speed_pct"]     = new Entry("tt_stat_attack_speed",               100f, percent: true),
            ["warrior_revenge_dmg_pct"]       = new Entry("tt_stat_revenge_dmg",                100f, percent: true),
            ["warrior_master_at_arms_slash_pct"] = new Entry("tt_stat_slash_dmg",               100f, percent: true),
            ["warrior_master_at_arms_stagger_mod"] = new Entry("tt_stat_stagger_mult",          100f, percent: true),
            ["warrior_master_at_arms_impale_pct"] = new Entry("tt_stat_impale_dmg",             100f, percent: true),
            ["warrior_reflect_pct"]           = new Entry("tt_stat_damage_reflect",               100f, percent: true),
            ["warrior_hamstring_speed_pct"]   = new Entry("tt_stat_hamstring_slow",              100f, percent: true),
            ["warrior_hamstring_armor_pct"]   = new Entry("tt_stat_hamstring_dmg",              100f, percent: true),
            ["warrior_focus_pct"]             = new Entry("tt_stat_focus",                      100f, percent: true),
            ["warrior_triumph_heal_pct"]      = new Entry("tt_stat_triumph_heal",               100f, percent: true),
            ["warrior_even_ground_armor_pct"] = new Entry("tt_stat_armor_full_stacks",          100f, percent: true),
            ["warrior_even_ground_resist_steps"] = new Entry("tt_stat_even_ground_resist_steps",  1f),

            // Berserker tree
            ["berserker_blood_rush_speed_pct"] = new Entry("tt_stat_attack_speed",                100f, percent: true),
            ["berserker_tether_knockback_pct"] = new Entry("tt_stat_knockback_reduction",         100f, percent: true),
            ["berserker_tether_knockback_resist_pct"] = new Entry("tt_stat_knockback_resist",      100f, percent: true),
            ["berserker_blood_pact_return_pct"] = new Entry("tt_stat_adrenaline_return",          100f, percent: true),
            ["berserker_deferred_pain_pct"]    = new Entry("tt_stat_deferred_pain",               100f, percent: true),
            ["berserker_axe_mastery_stamina_pct"] = new Entry("tt_stat_axe_stamina",              100f, percent: true),
            ["berserker_execution_dmg_pct"]    = new Entry("tt_stat_execution_damage",             100f, percent: true),
            ["berserker_glass_cannon_hp_cap_pct"] = new Entry("tt_stat_hp_cap",                   100f, percent: true),
            ["berserker_glass_cannon_dmg_pct"] = new Entry("tt_stat_glass_cannon_dmg",            100f, percent: true),
            ["berserker_apex_dr_pct"]          = new Entry("tt_stat_damage_reduction",             100f, percent: true),
            ["berserker_overwhelm_stagger_pct"] = new Entry("tt_stat_overwhelm_stagger",          100f, percent: true),
            ["berserker_overwhelm_heal_pct"]   = new Entry("tt_stat_missing_hp_heal",              100f, percent: true),
            ["berserker_savage_dmg_pct"]       = new Entry("tt_stat_savage_damage",                100f, percent: true),
            ["berserker_savage_proc_chance_pct"] = new Entry("tt_stat_savage_chance",              100f, percent: true),
            ["berserker_blood_blessing_stamina_pct"] = new Entry("tt_stat_heal_to_stamina",       100f, percent: true),

            // Marksman — bow
            ["projectile_velocity_pct"]        = new Entry("tt_stat_proj_velocity",                100f, percent: true),
            ["quiver_economy_chance"]          = new Entry("tt_stat_ammo_save",                    100f, percent: true),
            ["hunter_double_shot_chance"]      = new Entry("tt_stat_double_shot_chance",            100f, percent: true),
            ["hunter_double_shot_damage_pct"]  = new Entry("tt_stat_double_shot_dmg",               100f, percent: true),
            ["hunter_after_attack_move_speed_pct"] = new Entry("tt_stat_post_shot_speed",          100f, percent: true),
            ["hunter_triple_shot_chance"]      = new Entry("tt_stat_triple_shot_chance",            100f, percent: true),
            ["hunter_triple_shot_damage_pct"]  = new Entry("tt_stat_triple_shot_dmg",               100f, percent: true),
            ["hunter_knockback_flat"]          = new Entry("tt_stat_knockback",                     1f),
            ["hunter_power_draw_duration_pct"] = new Entry("tt_stat_draw_time",                    100f, percent: true),
            ["hunter_power_draw_damage_pct"]   = new Entry("tt_stat_draw_dmg",                     100f, percent: true),
            ["quickshot_draw_stamina_pct"]     = new Entry("tt_stat_draw_stamina_drain",           100f, percent: true),
            ["hunter_deadeye_armor_pen_pct"]   = new Entry("tt_stat_deadeye_armor_pen",            100f, percent: true),
            ["hunter_explosive_shot_damage_pct"] = new Entry("tt_stat_explosive_shot_dmg",        100f, percent: true),
            ["hunter_hawk_eye_distance_damage_pct"] = new Entry("tt_stat_hawk_eye_distance_dmg",   100f, percent: true),
            ["hunter_hawk_eye_zoom_fov"]       = new Entry("tt_stat_hawk_eye_fov",                1f),

            // Valkyrie
            ["valkyrie_sneak_move_speed_pct"]  = new Entry("tt_stat_sneak_speed",                 100f, percent: true),
            ["valkyrie_lethal_patience_cap_sec"] = new Entry("tt_stat_lethal_patience_cap",       1f),
            ["valkyrie_lethal_patience_damage_pct"] = new Entry("tt_stat_lethal_patience_damage", 100f, percent: true),
            ["valkyrie_battle_rhythm_stamina_return_pct"] = new Entry("tt_stat_stamina_return",   100f, percent: true),
            ["valkyrie_evasion_dodge_refund_pct"] = new Entry("tt_stat_evasion_dodge_refund",     100f, percent: true),
            ["valkyrie_shadow_dash_speed_pct"] = new Entry("tt_stat_dodge_speed",                  100f, percent: true),
            ["valkyrie_battle_waltz_speed_pct"] = new Entry("tt_stat_attack_speed",                100f, percent: true),
            ["valkyrie_duel_series_max_damage_pct"] = new Entry("tt_stat_max_stack_dmg",          100f, percent: true),
            ["valkyrie_feint_damage_pct"]      = new Entry("tt_stat_feint_dmg",                    100f, percent: true),
            ["valkyrie_weapon_swap_stamina_per_sec"] = new Entry("tt_stat_swap_stamina",          100f, percent: true),
            ["valkyrie_weapon_swap_speed_pct"]  = new Entry("tt_stat_move_speed",                  100f, percent: true),
            ["valkyrie_cripple_slow_pct"]      = new Entry("tt_stat_cripple_attack_slow",          100f, percent: true),
            ["valkyrie_weapon_flow_knockback"] = new Entry("tt_stat_knockback",                    1f),
            ["valkyrie_weapon_flow_stagger_pct"] = new Entry("tt_stat_stagger_mult",               100f, percent: true),
            ["valkyrie_weapon_flow_armor_pen_pct"] = new Entry("tt_stat_armor_pen",                100f, percent: true),

            // Warcaller — passive
            ["warcaller_lifeline_heal_pct"]    = new Entry("tt_stat_lifeline_heal_pct",           100f, percent: true),

            // Traveler
            ["traveler_ride_pct"]               = new Entry("tt_stat_ride_skill",                  100f, percent: true),

            // Warcaller — minor
            ["warcaller_battle_march_pct"]      = new Entry("tt_stat_march_speed",                 100f, percent: true),
            ["warcaller_battle_march_stamina_pct"] = new Entry("tt_stat_run_stamina",              100f, percent: true),
            ["warcaller_seafarer_ship_speed_pct"] = new Entry("tt_stat_ship_speed",                100f, percent: true),
            ["warcaller_seafarer_wet_speed_pct"] = new Entry("tt_stat_move_speed",               100f, percent: true),
            ["warcaller_chain_lightning_armor_pct"] = new Entry("tt_stat_lightning_armor",         100f, percent: true),
            ["warcaller_divine_favor_pct"]      = new Entry("tt_stat_guardian_cd",                 100f, percent: true),
            ["warcaller_storm_lord_damage_pct"] = new Entry("tt_stat_storm_lord_dmg",              100f, percent: true),
            ["warcaller_necromancer_chance"]    = new Entry("tt_stat_raise_chance",                100f, percent: true),
            ["warcaller_frost_emperor_slow_pct"] = new Entry("tt_stat_frost_slow",                 100f, percent: true),
            ["warcaller_banner_bearer_amplify_pct"] = new Entry("tt_stat_aura_amplify",           100f, percent: true),

            // Warcaller — major
            ["warcaller_demoralize_damage_pct"] = new Entry("tt_stat_demoralize_damage",          100f, percent: true),
        };
    }
}
