/*
 * String constants that name localization entries, so code can refer to a constant instead of
 * repeating a literal key. Every value begins with tt_ followed by a group marker that matches
 * where the constant is declared: tt_ui_ for the top-level interface keys, tt_sector_ inside
 * Sectors and tt_stat_ inside Stats. Nothing here holds logic or state, and a lookup sees only the
 * string value. A constant can therefore be renamed freely, but changing its value separates it
 * from any text stored under the old key.
 */
using HarmonyLib;

namespace Integration
{
    /// <summary>
    /// The nested static classes group the sector and stat keys, so callers write
    /// LocalizationKeys.Stats.Hp and similar without any instance.
    /// </summary>
    public static class LocalizationKeys
    {
        /// <summary>
        /// These top-level keys cover general window text: the title, reset and its confirmation,
        /// the search placeholder, and the Minor bonus and stats headings.
        /// </summary>
        public const string UiTalentsTitle = "tt_ui_talents_title";
        public const string UiReset = "tt_ui_reset";
        public const string UiResetConfirm = "tt_ui_reset_confirm";
        public const string UiSearchPlaceholder = "tt_ui_search_placeholder";
        public const string UiMinorBonuses = "tt_ui_minor_bonuses";
        public const string UiStats = "tt_ui_stats";
        public const string UiApply = "tt_ui_apply";
        public const string UiResetDraft = "tt_ui_reset_draft";
        public const string UiStage = "tt_ui_stage";
        public const string UiDeselect = "tt_ui_deselect";
        /// <summary>
        /// UiYes and UiNo carry no context in their keys, unlike UiResetConfirm and
        /// UiApplyConfirmText, which name what they confirm.
        /// </summary>
        public const string UiYes = "tt_ui_yes";
        public const string UiNo = "tt_ui_no";
        public const string UiApplyConfirmText = "tt_ui_apply_confirm_text";
        /// <summary>
        /// The key hint labels share the tt_ui_keyhint_ prefix. UiKeyHintWheelKey is a separate
        /// entry from UiKeyHintZoom, so each text is stored and translated on its own.
        /// </summary>
        public const string UiKeyHintShowTalent = "tt_ui_keyhint_show_talent";
        public const string UiKeyHintAllRanks = "tt_ui_keyhint_all_ranks";
        public const string UiKeyHintDeselectAll = "tt_ui_keyhint_deselect_all";
        public const string UiKeyHintZoom = "tt_ui_keyhint_zoom";
        public const string UiKeyHintWheelKey = "tt_ui_keyhint_wheel_key";
        public const string UiKeyHintSelectTalent = "tt_ui_keyhint_select_talent";
        public const string UiKeyHintSector = "tt_ui_keyhint_sector";
        public const string UiKeyHintPan = "tt_ui_keyhint_pan";
        public const string UiUnlock = "tt_ui_unlock";
        /// <summary>
        /// The tooltip labels share the tt_ui_tooltip_ prefix, and all but the last end in _label;
        /// each names one field, from key and duration through to wet immunity rank.
        /// </summary>
        public const string UiTooltipKeyLabel = "tt_ui_tooltip_key_label";
        public const string UiTooltipDurationLabel = "tt_ui_tooltip_duration_label";
        public const string UiTooltipCooldownLabel = "tt_ui_tooltip_cooldown_label";
        public const string UiTooltipIntervalLabel = "tt_ui_tooltip_interval_label";
        public const string UiTooltipRadiusLabel = "tt_ui_tooltip_radius_label";
        public const string UiTooltipHpThresholdLabel = "tt_ui_tooltip_hp_threshold_label";
        public const string UiTooltipMaxStacksLabel = "tt_ui_tooltip_max_stacks_label";
        public const string UiTooltipStackDurationLabel = "tt_ui_tooltip_stack_duration_label";
        public const string UiTooltipBlocksRequiredLabel = "tt_ui_tooltip_blocks_required_label";
        public const string UiTooltipHitsRequiredLabel = "tt_ui_tooltip_hits_required_label";
        public const string UiTooltipFullBonusSkillLabel = "tt_ui_tooltip_full_bonus_skill_label";
        public const string UiTooltipHpPerStepLabel = "tt_ui_tooltip_hp_per_step_label";
        public const string UiTooltipWetImmunityRankLabel = "tt_ui_tooltip_wet_immunity_rank_label";
        public const string UiTooltipAmplifiedLabel = "tt_ui_tooltip_amplified_label";
        /// <summary>
        /// This is the only tooltip key ending in _prefix rather than _label, and it is a distinct
        /// entry from UiTooltipAmplifiedLabel even though both share the amplified stem.
        /// </summary>
        public const string UiTooltipAmplifiedBonusPrefix = "tt_ui_tooltip_amplified_bonus_prefix";

        /// <summary>
        /// There are six keys, one per sector, each formed from tt_sector_ followed by the sector
        /// name in lowercase.
        /// </summary>
        public static class Sectors
        {
            public const string Bulwark = "tt_sector_bulwark";
            public const string Warrior = "tt_sector_warrior";
            public const string Berserker = "tt_sector_berserker";
            public const string Valkyrie = "tt_sector_valkyrie";
            public const string Hunter = "tt_sector_hunter";
            public const string Warcaller = "tt_sector_warcaller";
        }

        /// <summary>
        /// All stat keys are prefixed tt_stat_, and most values are the constant name in snake
        /// case. Several shorten or change that name, so check the value rather than deriving a key
        /// from the constant name.
        /// </summary>
        public static class Stats
        {
            public const string Hp = "tt_stat_hp";
            public const string Stamina = "tt_stat_stamina";
            public const string CarryWeight = "tt_stat_carry_weight";
            public const string Adrenaline = "tt_stat_adrenaline";
            public const string Armor = "tt_stat_armor";
            /// <summary>
            /// ArmorAtFullStacks drops the At, so its value is tt_stat_armor_full_stacks.
            /// </summary>
            public const string ArmorAtFullStacks = "tt_stat_armor_full_stacks";
            public const string PhysDamage = "tt_stat_phys_damage";
            public const string ArmorPen = "tt_stat_armor_pen";
            public const string MoveSpeed = "tt_stat_move_speed";
            public const string RunStamina = "tt_stat_run_stamina";
            public const string JumpStamina = "tt_stat_jump_stamina";
            public const string DodgeStamina = "tt_stat_dodge_stamina";
            public const string HealthRegen = "tt_stat_health_regen";
            public const string StaggerBuildup = "tt_stat_stagger_buildup";
            public const string AttackSpeed = "tt_stat_attack_speed";
            public const string ExecutionDamage = "tt_stat_execution_damage";
            public const string SavageDamage = "tt_stat_savage_damage";
            public const string SavageChance = "tt_stat_savage_chance";
            public const string EquipPenalty = "tt_stat_equip_penalty";
            public const string HealOnLethal = "tt_stat_heal_on_lethal";
            public const string LifelineHealPct = "tt_stat_lifeline_heal_pct";
            public const string BlockCharges = "tt_stat_block_charges";
            /// <summary>
            /// ProjectileVelocity is stored under the shortened tt_stat_proj_velocity.
            /// </summary>
            public const string ProjectileVelocity = "tt_stat_proj_velocity";
            public const string WardenRadius = "tt_stat_warden_radius";
            public const string WardenHeal = "tt_stat_warden_heal";
            public const string ShieldChargeCost = "tt_stat_shield_charge_cost";
            /// <summary>
            /// Damage suffixes vary: ShieldChargeDamage uses _dmg, while ExecutionDamage and
            /// SavageDamage above keep _damage.
            /// </summary>
            public const string ShieldChargeDamage = "tt_stat_shield_charge_dmg";
            public const string RangedDefense = "tt_stat_ranged_defense";
            /// <summary>
            /// ThornsReflect and DamageReflect further down are separate keys with separate text.
            /// </summary>
            public const string ThornsReflect = "tt_stat_thorns_reflect";
            public const string DmgPerHp = "tt_stat_dmg_per_hp";
            public const string ImmolationDamage = "tt_stat_immolation_dmg";
            public const string ArmorToHp = "tt_stat_armor_to_hp";
            public const string BattleHardenedCap = "tt_stat_battle_hardened_cap";
            public const string DisciplineStamina = "tt_stat_discipline_stamina";
            public const string RevengeDamage = "tt_stat_revenge_dmg";
            public const string SlashDamage = "tt_stat_slash_dmg";
            /// <summary>
            /// StaggerMultiplier ends in _mult and is a separate entry from StaggerBuildup above
            /// and OverwhelmStagger below.
            /// </summary>
            public const string StaggerMultiplier = "tt_stat_stagger_mult";
            public const string ImpaleDamage = "tt_stat_impale_dmg";
            public const string DamageReflect = "tt_stat_damage_reflect";
            public const string InvulnDuration = "tt_stat_invuln_duration";
            public const string HamstringSlow = "tt_stat_hamstring_slow";
            /// <summary>
            /// HamstringDmgDebuff drops Debuff from its value, giving tt_stat_hamstring_dmg, while
            /// HamstringSlow keeps its full stem.
            /// </summary>
            public const string HamstringDmgDebuff = "tt_stat_hamstring_dmg";
            /// <summary>
            /// FocusBonus is stored as plain tt_stat_focus, without the Bonus part.
            /// </summary>
            public const string FocusBonus = "tt_stat_focus";
            public const string TriumphHeal = "tt_stat_triumph_heal";
            public const string EvenGroundResistSteps = "tt_stat_even_ground_resist_steps";
            /// <summary>
            /// There are three knockback keys, each with its own value: KnockbackReduction,
            /// KnockbackResist and plain Knockback further down.
            /// </summary>
            public const string KnockbackReduction = "tt_stat_knockback_reduction";
            public const string KnockbackResist = "tt_stat_knockback_resist";
            public const string AdrenalineReturn = "tt_stat_adrenaline_return";
            public const string DeferredPain = "tt_stat_deferred_pain";
            public const string AxeStaminaCost = "tt_stat_axe_stamina";
            public const string HpCap = "tt_stat_hp_cap";
            public const string GlassCannonDamage = "tt_stat_glass_cannon_dmg";
            public const string DamageReduction = "tt_stat_damage_reduction";
            public const string OverwhelmStagger = "tt_stat_overwhelm_stagger";
            public const string MissingHpHeal = "tt_stat_missing_hp_heal";
            public const string HealToStamina = "tt_stat_heal_to_stamina";
            /// <summary>
            /// AmmoSaveChance drops chance from its value, tt_stat_ammo_save, whereas
            /// DoubleShotChance and TripleShotChance keep _chance.
            /// </summary>
            public const string AmmoSaveChance = "tt_stat_ammo_save";
            public const string DoubleShotChance = "tt_stat_double_shot_chance";
            public const string DoubleShotDamage = "tt_stat_double_shot_dmg";
            public const string PostShotSpeed = "tt_stat_post_shot_speed";
            public const string TripleShotChance = "tt_stat_triple_shot_chance";
            public const string TripleShotDamage = "tt_stat_triple_shot_dmg";
            public const string Knockback = "tt_stat_knockback";
            public const string DrawTime = "tt_stat_draw_time";
            public const string DrawDamage = "tt_stat_draw_dmg";
            public const string DrawStaminaDrain = "tt_stat_draw_stamina_drain";
            public const string DeadeyeArmorPen = "tt_stat_deadeye_armor_pen";
            public const string ExplosiveShotDamage = "tt_stat_explosive_shot_dmg";
            public const string HawkEyeDistanceDamage = "tt_stat_hawk_eye_distance_dmg";
            public const string HawkEyeFov = "tt_stat_hawk_eye_fov";
            public const string SneakSpeed = "tt_stat_sneak_speed";
            public const string LethalPatienceCap = "tt_stat_lethal_patience_cap";
            /// <summary>
            /// LethalPatienceDamage spells out _damage, where most of the neighbouring damage keys
            /// use _dmg.
            /// </summary>
            public const string LethalPatienceDamage = "tt_stat_lethal_patience_damage";
            public const string StaminaReturn = "tt_stat_stamina_return";
            public const string DodgeSpeed = "tt_stat_dodge_speed";
            public const string MaxStackDamage = "tt_stat_max_stack_dmg";
            public const string RiposteDamage = "tt_stat_riposte_dmg";
            public const string FeintDamage = "tt_stat_feint_dmg";
            public const string SwapStamina = "tt_stat_swap_stamina";
            public const string CrippleAttackSlow = "tt_stat_cripple_attack_slow";
            public const string EvasionDodgeRefund = "tt_stat_evasion_dodge_refund";
            public const string RideSkill = "tt_stat_ride_skill";
            public const string MarchSpeed = "tt_stat_march_speed";
            public const string ShipSpeed = "tt_stat_ship_speed";
            /// <summary>
            /// LightningArmorDebuff drops Debuff, so its value is tt_stat_lightning_armor.
            /// </summary>
            public const string LightningArmorDebuff = "tt_stat_lightning_armor";
            /// <summary>
            /// GuardianCooldown is shortened to tt_stat_guardian_cd.
            /// </summary>
            public const string GuardianCooldown = "tt_stat_guardian_cd";
            public const string StormLordDamage = "tt_stat_storm_lord_dmg";
            public const string RaiseChance = "tt_stat_raise_chance";
            public const string FrostSlow = "tt_stat_frost_slow";
            public const string AuraAmplify = "tt_stat_aura_amplify";
            /// <summary>
            /// DemoralizeDamage keeps the full _damage suffix, tt_stat_demoralize_damage.
            /// </summary>
            public const string DemoralizeDamage = "tt_stat_demoralize_damage";
        }
    }
}
