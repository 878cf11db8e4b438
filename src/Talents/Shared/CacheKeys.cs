namespace Talents.Shared
{
    // Typed string constants for QualityCache and CacheKeys additive entries.
    // Using these constants prevents record-vs-read typos passing silently.
    public static class CacheKeys
    {
        // Generic stat keys — for non-class named traits whose snapshot entries are
        // keyed by semantic name rather than class-prefixed strings.

        // Small_So_High: raised effective player-mass cap (carry weight)
        public const string CarryWeightFlat = "carry_weight_flat";
        // Small_So_High: more HP per vitality point spent
        public const string HpPct = "hp_pct";
        /// <summary>
        /// Percent bonus to max stamina; stored under a semantic name rather than a class-prefixed
        /// one, so any class's trait can write it.
        /// </summary>
        public const string StaminaPct = "stamina_pct";
        /// <summary>
        /// Percent bonus to carry weight, kept apart from CarryWeightFlat so the flat and the
        /// scaled parts can both be read.
        /// </summary>
        public const string CarryWeightPct = "carry_weight_pct";
        /// <summary>
        /// Percent bonus to physical damage; a reader that never recorded it should treat the key
        /// as no bonus.
        /// </summary>
        public const string PhysDmgPct = "phys_dmg_pct";
        /// <summary>
        /// Percent change to adrenaline gain.
        /// </summary>
        public const string AdrenalinePct = "adrenaline_pct";
        /// <summary>
        /// Armor value granted by the iron skin trait.
        /// </summary>
        public const string IronSkinArmor = "iron_skin_armor";
        /// <summary>
        /// Flag key marking that iron skin has reached its maximum; its value is a flag and not a
        /// stat.
        /// </summary>
        public const string IronSkinMaxFlag = "iron_skin_max";
        /// <summary>
        /// Percent change to projectile velocity.
        /// </summary>
        public const string ProjectileVelocityPct = "projectile_velocity_pct";
        /// <summary>
        /// Chance for a shot not to use up ammo from the quiver.
        /// </summary>
        public const string QuiverEconomyChance = "quiver_economy_chance";
        /// <summary>
        /// Bare trait key with no suffix; the draw stamina discount for this trait lives under
        /// QuickshotDrawStaminaPct.
        /// </summary>
        public const string Quickshot = "quickshot";

        // Vanguard affinity keys (kept in Shared so both class and branch code compile against one constant)
        // Vanguard_Onslaught: flat knockback bonus added to generic melee hits
        public const string HunterKnockbackFlat = "hunter_knockback_flat";
        // Vanguard_Fervor_Surge: after-attack move speed percent (used as surge duration base)
        public const string HunterAfterAttackMoveSpeedPct = "hunter_after_attack_move_speed_pct";
        // Vanguard_Piercing_Shot: draw duration percent multiplier for bows/crossbows
        public const string HunterPowerDrawDurationPct = "hunter_power_draw_duration_pct";
        // Vanguard_Piercing_Shot: damage percent multiplier at full draw for bows/crossbows
        public const string HunterPowerDrawDamagePct = "hunter_power_draw_damage_pct";
        // Vanguard_Piercing_Shot: cleaves (adds) this fraction of target's physical resistance to power-draw multiplier
        public const string HunterDeadeyeArmorPenPct = "hunter_deadeye_armor_pen_pct";
        // Vanguard_Storm_Rain: distance-scaling percent added to projectile damage
        public const string HunterHawkEyeDistanceDamagePct = "hunter_hawk_eye_distance_damage_pct";
        // Vanguard_Storm_Rain: FOV value written to player when bows are zoomed
        public const string HunterHawkEyeZoomFov = "hunter_hawk_eye_zoom_fov";
        // Vanguard_Storm_Rain: FOV delta applied to all non-bow weapons when zoomed
        public const string HunterBowZoomFovDelta = "hunter_bow_zoom_fov_delta";
        // Vanguard_Storm_Rain: FOV delta applied to bows/crossbows when zoomed
        public const string HunterHawkEye = "hunter_hawk_eye";
        // Vanguard_Quickshot: stamina cost reduction for bow/crossbow draw (positive = discount)
        public const string QuickshotDrawStaminaPct = "quickshot_draw_stamina_pct";
        // Vanguard_Overextend: chance to fire a second projectile from the same arrow (0 = disabled)
        public const string HunterDoubleShotChance = "hunter_double_shot_chance";
        // Vanguard_Overextend: damage of the double shot relative to the main shot (percent)
        public const string HunterDoubleShotDamagePct = "hunter_double_shot_damage_pct";
        // Vanguard_Salvo: chance to fire a third projectile when the double proc also fires (0 = disabled)
        public const string HunterTripleShotChance = "hunter_triple_shot_chance";
        // Vanguard_Salvo: damage of the triple shot relative to the main shot (percent)
        public const string HunterTripleShotDamagePct = "hunter_triple_shot_damage_pct";
        // All-class "Explosive" leaves (mod FireworkEffect isolated): swap the fired arrow AmmoType
        // for an Unstable_Gunpowder shot that detonates on impact. Chance gates the swap;
        // damage_pct scales the gunpowder arrow's DirectDamage when rolled.
        public const string HunterExplosiveShot = "hunter_explosive_shot";
        /// <summary>
        /// Scales the gunpowder arrow's DirectDamage, and is only read after the
        /// HunterExplosiveShot chance roll succeeds.
        /// </summary>
        public const string HunterExplosiveShotDamagePct = "hunter_explosive_shot_damage_pct";

        // All-class passive leaves (computed independently of affinity)
        public const string PassiveRunStaminaDrain = "passive_run_stamina_drain";     // Boundless_Sprint: negative = slower drain
        /// <summary>
        /// The sign convention differs per key: some passives are good when negative and others
        /// when positive, so check the trailing note before flipping a sign.
        /// </summary>
        public const string PassiveSpeedModifier = "passive_speed_modifier";           // Trailblazer_Cadence: positive = faster
        /// <summary>
        /// Jumps and dodges come from the same Light_Footed leaf but have separate keys, so each
        /// can be tuned on its own.
        /// </summary>
        public const string PassiveJumpStaminaUse = "passive_jump_stamina_use";        // Light_Footed: negative = cheaper jumps
        /// <summary>
        /// Positive means faster health regeneration.
        /// </summary>
        public const string PassiveHealthRegen = "passive_health_regen";              // Lifebloom_Steadfast: positive = faster regen
        /// <summary>
        /// Negative means cheaper dodges.
        /// </summary>
        public const string PassiveDodgeStaminaUse = "passive_dodge_stamina_use";      // Light_Footed: negative = cheaper dodges
        /// <summary>
        /// Negative means harder to stagger.
        /// </summary>
        public const string PassiveStaggerModifier = "passive_stagger_modifier";       // Toughened: negative = harder to stagger
        /// <summary>
        /// This is a multiplier and not a percent, so 1.0 means no change and 1.02 means +2%
        /// BaseArmor.
        /// </summary>
        public const string PassiveArmorMultiplier = "passive_armor_multiplier";       // Toughened: combat BaseArmor multiplier (e.g. 1.02)

        // Valkyrie affinity keys
        // Valkyrie_Quick_Switch: stamina cost fraction paid on weapon switch
        public const string ValkyrieWeaponSwap = "valkyrie_weapon_swap";
        /// <summary>
        /// Stamina drained per second while swapping weapons, as opposed to the one-off fraction
        /// stored under ValkyrieWeaponSwap.
        /// </summary>
        public const string ValkyrieWeaponSwapStaminaPerSec = "valkyrie_weapon_swap_stamina_per_sec";
        /// <summary>
        /// Percent speed-up to the weapon swap itself.
        /// </summary>
        public const string ValkyrieWeaponSwapSpeedPct = "valkyrie_weapon_swap_speed_pct";
        // Valkyrie_Shadow_Stalker: armed sneak move speed percent (× base 0.8 speed)
        public const string ValkyrieSneakMoveSpeedPct = "valkyrie_sneak_move_speed_pct";
        // Valkyrie_Lethal_Patience: max charge time in seconds before full bonus
        public const string ValkyrieLethalPatienceCapSec = "valkyrie_lethal_patience_cap_sec";
        // Valkyrie_Lethal_Patience: bonus damage percent at full charge
        public const string ValkyrieLethalPatienceDamagePct = "valkyrie_lethal_patience_damage_pct";
        // Valkyrie_Shadow_Dash: speed percent during dodge
        public const string ValkyrieShadowDash = "valkyrie_shadow_dash";
        /// <summary>
        /// The bare key marks that the leaf is taken, and this key holds its magnitude; the same
        /// pair pattern repeats for the Valkyrie and Berserker leaves below.
        /// </summary>
        public const string ValkyrieShadowDashSpeedPct = "valkyrie_shadow_dash_speed_pct";
        // Valkyrie_Battle_Waltz: speed percent of attack animation
        public const string ValkyrieBattleWaltz = "valkyrie_battle_waltz";
        /// <summary>
        /// Percent by which the attack animation speeds up.
        /// </summary>
        public const string ValkyrieBattleWaltzSpeedPct = "valkyrie_battle_waltz_speed_pct";
        // Valkyrie_Evasion: stamina refund percent of max from non-defend hits
        public const string ValkyrieEvasion = "valkyrie_evasion";
        /// <summary>
        /// Dodge stamina refund, given as a percent of max stamina.
        /// </summary>
        public const string ValkyrieEvasionDodgeRefundPct = "valkyrie_evasion_dodge_refund_pct";
        // Valkyrie_Feint: damage bonus percent on next swing
        public const string ValkyrieFeint = "valkyrie_feint";
        /// <summary>
        /// Bonus applied to the next swing only.
        /// </summary>
        public const string ValkyrieFeintDamagePct = "valkyrie_feint_damage_pct";
        // VFX activity flags written by branch VFX apply/cleanup hooks to prevent re-trigger
        public const string ValkyrieFeintVfxActive = "valkyrie_feint_vfx_active";
        /// <summary>
        /// Each VFX flag is set on apply and cleared on cleanup; if a cleanup hook is missed, the
        /// effect can never trigger again.
        /// </summary>
        public const string ValkyrieFlowVfxActive = "valkyrie_flow_vfx_active";
        /// <summary>
        /// Flag for the charging stage of Lethal Patience.
        /// </summary>
        public const string ValkyrieLethalPatienceChargingVfxActive = "valkyrie_lethal_patience_charging_vfx_active";
        /// <summary>
        /// The three glow flags are separate so each charge tier can show and clear its own effect.
        /// </summary>
        public const string ValkyrieLethalPatienceGlow1VfxActive = "valkyrie_lethal_patience_glow1_vfx_active";
        /// <summary>
        /// Glow flag for the second charge tier.
        /// </summary>
        public const string ValkyrieLethalPatienceGlow2VfxActive = "valkyrie_lethal_patience_glow2_vfx_active";
        /// <summary>
        /// Glow flag for the third charge tier.
        /// </summary>
        public const string ValkyrieLethalPatienceGlow3VfxActive = "valkyrie_lethal_patience_glow3_vfx_active";
        // Valkyrie_Battle_Rhythm: stamina return percent on melee hit confirm
        public const string ValkyrieBattleRhythmStaminaReturnPct = "valkyrie_battle_rhythm_stamina_return_pct";
        // Valkyrie_Duel_Series: per-target escalation damage bonus (capped)
        public const string ValkyrieDuelSeries = "valkyrie_duel_series";
        /// <summary>
        /// Ceiling on the escalating per-target bonus, so repeated hits cannot raise damage without
        /// limit.
        /// </summary>
        public const string ValkyrieDuelSeriesMaxDamagePct = "valkyrie_duel_series_max_damage_pct";
        // Valkyrie_Hamstring / Valkyrie_Cripple: Seekers-on-hit slow percent + duration
        public const string ValkyrieCripple = "valkyrie_cripple";
        /// <summary>
        /// Slow percent for the cripple effect.
        /// </summary>
        public const string ValkyrieCrippleSlowPct = "valkyrie_cripple_slow_pct";
        // Valkyrie_Weapon_Flow: chain-finisher burst damage percent
        public const string ValkyrieWeaponFlow = "valkyrie_weapon_flow";
        /// <summary>
        /// Knockback of the finisher burst.
        /// </summary>
        public const string ValkyrieWeaponFlowKnockback = "valkyrie_weapon_flow_knockback";
        /// <summary>
        /// Stagger percent of the finisher burst.
        /// </summary>
        public const string ValkyrieWeaponFlowStaggerPct = "valkyrie_weapon_flow_stagger_pct";
        /// <summary>
        /// Armor penetration percent of the finisher burst.
        /// </summary>
        public const string ValkyrieWeaponFlowArmorPenPct = "valkyrie_weapon_flow_armor_pen_pct";
        /// <summary>
        /// The TT_-prefixed values name status effects rather than cached numbers, so they must
        /// match the names the effects are registered under.
        /// </summary>
        public const string ValkyrieWeaponFlowEffect = "TT_Valkyrie_WeaponFlow";
        /// <summary>
        /// Status effect name for the cooldown that follows the Weapon Flow finisher.
        /// </summary>
        public const string ValkyrieWeaponFlowCooldownEffect = "TT_Valkyrie_WeaponFlow_Cooldown";

        // Berserker keys
        // Berserker_Fury — melee damage dealt ramps with missing-HP fraction
        public const string WarriorRevenge = "warrior_revenge";
        /// <summary>
        /// The warrior_ prefix stays even though the comment above places this under
        /// Berserker_Fury; the stored string is the contract, not the group.
        /// </summary>
        public const string WarriorRevengeDmgPct = "warrior_revenge_dmg_pct";
        // Berserker_Axe_Bias — hand-specific stamina cost reduction (left hand only)
        public const string BerserkerAxeMastery = "berserker_axe_mastery";
        /// <summary>
        /// Per the note above, this discount applies only to the left hand; see HandSlot.Left.
        /// </summary>
        public const string BerserkerAxeMasteryStaminaPct = "berserker_axe_mastery_stamina_pct";
        // Berserker_Blood — move speed bonus based on missing HP
        public const string BerserkerBloodRush = "berserker_blood_rush";
        /// <summary>
        /// Move speed bonus that scales with missing HP.
        /// </summary>
        public const string BerserkerBloodRushSpeedPct = "berserker_blood_rush_speed_pct";
        // Berserker_Overwhelm — Savaged hits amplify stagger
        public const string BerserkerOverwhelm = "berserker_overwhelm";
        /// <summary>
        /// Stagger amplification applied on Savaged hits.
        /// </summary>
        public const string BerserkerOverwhelmStaggerPct = "berserker_overwhelm_stagger_pct";
        // Berserker_Lifesteal — lifesteal on Savaged hits
        public const string BerserkerOverwhelmHealPct = "berserker_overwhelm_heal_pct";
        /// <summary>
        /// Bare leaf key; its magnitude is stored under BerserkerExecutionDmgPct.
        /// </summary>
        public const string BerserkerExecution = "berserker_execution";
        /// <summary>
        /// Damage percent for the execution leaf.
        /// </summary>
        public const string BerserkerExecutionDmgPct = "berserker_execution_dmg_pct";
        /// <summary>
        /// Bare leaf key; its magnitude is stored under BerserkerApexDrPct.
        /// </summary>
        public const string BerserkerApex = "berserker_apex";
        /// <summary>
        /// Damage reduction percent for the apex leaf.
        /// </summary>
        public const string BerserkerApexDrPct = "berserker_apex_dr_pct";
        /// <summary>
        /// Bare leaf key; its magnitude is stored under BerserkerBloodBlessingStaminaPct.
        /// </summary>
        public const string BerserkerBloodBlessing = "berserker_blood_blessing";
        /// <summary>
        /// Stamina percent for the blood blessing leaf.
        /// </summary>
        public const string BerserkerBloodBlessingStaminaPct = "berserker_blood_blessing_stamina_pct";
        /// <summary>
        /// Glass cannon has two values: an HP cap percent and a damage percent.
        /// </summary>
        public const string BerserkerGlassCannon = "berserker_glass_cannon";
        /// <summary>
        /// Percent cap on HP for glass cannon.
        /// </summary>
        public const string BerserkerGlassCannonHpCapPct = "berserker_glass_cannon_hp_cap_pct";
        /// <summary>
        /// Damage percent for glass cannon.
        /// </summary>
        public const string BerserkerGlassCannonDmgPct = "berserker_glass_cannon_dmg_pct";
        /// <summary>
        /// Bare leaf key; its damage and proc chance are stored separately below.
        /// </summary>
        public const string BerserkerSavage = "berserker_savage";
        /// <summary>
        /// Damage percent when Savage procs.
        /// </summary>
        public const string BerserkerSavageDmgPct = "berserker_savage_dmg_pct";
        /// <summary>
        /// Proc chance for Savage, given as a percent rather than a fraction.
        /// </summary>
        public const string BerserkerSavageProcChancePct = "berserker_savage_proc_chance_pct";
        /// <summary>
        /// The constant is called Relentless but its string is blood_pact; saved or recorded data
        /// is matched on the string, so keep the value as it is.
        /// </summary>
        public const string BerserkerRelentless = "berserker_blood_pact";
        /// <summary>
        /// Return percent for this leaf, under the same blood_pact string.
        /// </summary>
        public const string BerserkerRelentlessReturnPct = "berserker_blood_pact_return_pct";

        // Warrior keys
        public const string WarriorMasterAtArms = "warrior_master_at_arms";
        /// <summary>
        /// Master at Arms uses separate slash, stagger and impale values.
        /// </summary>
        public const string WarriorMasterAtArmsSlashPct = "warrior_master_at_arms_slash_pct";
        /// <summary>
        /// Named Mod rather than Pct, so it may not be a percent.
        /// </summary>
        public const string WarriorMasterAtArmsStaggerMod = "warrior_master_at_arms_stagger_mod";
        /// <summary>
        /// Impale percent for Master at Arms.
        /// </summary>
        public const string WarriorMasterAtArmsImpalePct = "warrior_master_at_arms_impale_pct";
        /// <summary>
        /// Bare leaf key for Even Ground.
        /// </summary>
        public const string WarriorEvenGround = "warrior_even_ground";
        /// <summary>
        /// Armor percent for Even Ground.
        /// </summary>
        public const string WarriorEvenGroundArmorPct = "warrior_even_ground_armor_pct";
        /// <summary>
        /// Resist steps and max stacks are counts, not percents.
        /// </summary>
        public const string WarriorEvenGroundResistSteps = "warrior_even_ground_resist_steps";
        /// <summary>
        /// Maximum stacks for Even Ground.
        /// </summary>
        public const string WarriorEvenGroundMaxStacks = "warrior_even_ground_max_stacks";
        /// <summary>
        /// Bare leaf key for Discipline.
        /// </summary>
        public const string WarriorDiscipline = "warrior_discipline";
        /// <summary>
        /// Stamina percent for Discipline.
        /// </summary>
        public const string WarriorDisciplineStaminaPct = "warrior_discipline_stamina_pct";
        /// <summary>
        /// Bare leaf key for Riposte.
        /// </summary>
        public const string WarriorRiposte = "warrior_riposte";
        /// <summary>
        /// Speed percent for Riposte.
        /// </summary>
        public const string WarriorRiposteSpeedPct = "warrior_riposte_speed_pct";
        /// <summary>
        /// Bare leaf key for Reflect.
        /// </summary>
        public const string WarriorReflect = "warrior_reflect";
        /// <summary>
        /// Reflect percent.
        /// </summary>
        public const string WarriorReflectPct = "warrior_reflect_pct";
        /// <summary>
        /// Warrior hamstring keys, separate from the Valkyrie cripple keys.
        /// </summary>
        public const string WarriorHamstring = "warrior_hamstring";
        /// <summary>
        /// Speed percent for the warrior hamstring.
        /// </summary>
        public const string WarriorHamstringSpeedPct = "warrior_hamstring_speed_pct";
        /// <summary>
        /// Armor percent for the warrior hamstring.
        /// </summary>
        public const string WarriorHamstringArmorPct = "warrior_hamstring_armor_pct";
        // VFX activity flags written by branch VFX apply/cleanup hooks to prevent re-trigger
        public const string WarriorRevengeVfxActive = "warrior_revenge_vfx_active";

        // All-class branch leaves (named via the global leaf-select dialog). Compact semantic
        // strings; the dispatch tables in ModInit bind these to the implementing classes.
        public const string WarriorFocus = "warrior_focus";                               // Warrior_Focus: stamina conservation while defending
        /// <summary>
        /// Percent for Warrior_Focus.
        /// </summary>
        public const string WarriorFocusPct = "warrior_focus_pct";

        /// <summary>
        /// Only has an effect when a Savage proc happens.
        /// </summary>
        public const string WarriorTriumph = "warrior_triumph";                             // Warrior_Triumph: heal a fraction on Savage proc
        /// <summary>
        /// Heal percent for Warrior_Triumph.
        /// </summary>
        public const string WarriorTriumphHealPct = "warrior_triumph_heal_pct";

        /// <summary>
        /// Move speed while defending.
        /// </summary>
        public const string WarriorIronStride = "warrior_iron_stride";                       // Warrior_Iron_Stride: move speed while defending
        /// <summary>
        /// Percent for Warrior_Iron_Stride.
        /// </summary>
        public const string WarriorIronStridePct = "warrior_iron_stride_pct";

        // Berserker branch keys
        // Berserker_Tether: outgoing knockback scales with missing-HP fraction
        public const string BerserkerTether = "berserker_tether";                             // Berserker_Tether leaf
        /// <summary>
        /// Knockback percent for Berserker_Tether.
        /// </summary>
        public const string BerserkerTetherKnockbackPct = "berserker_tether_knockback_pct";   // Berserker_Tether: knockback_pct read by BerserkerTetherClass
        /// <summary>
        /// Knockback resistance percent, on the same missing-HP basis.
        /// </summary>
        public const string BerserkerTetherKnockbackResistPct = "berserker_tether_knockback_resist_pct";

        // Bulwark branch keys
        // Bulwark_Immolation: armor scales with missing-HP fraction (distinct from LastBastion keys)
        public const string BulwarkImmolation = "bulwark_immolation";                         // Bulwark_Immolation leaf
        /// <summary>
        /// These keys are kept apart from the LastBastion keys so the two armor bonuses never share
        /// a cached value.
        /// </summary>
        public const string BulwarkImmolationArmorPct = "bulwark_immolation_armor_pct";       // Bulwark_Immolation: armor_pct read by BulwarkImmolationClass

        // Bulwark_Safeguard renamed display to "Pavise" (signature kit).
        public const string BulwarkPavise = "bulwark_pavise";                                 // Bulwark_Pavise leaf
        /// <summary>
        /// The internal pavise name stays in the string even though the display name differs.
        /// </summary>
        public const string BulwarkPavisePct = "bulwark_pavise_pct";                          // Bulwark_Pavise: block chip damage reduction percent

        // Bulwark_Retainer: ally proximity amplifies max HP + Vigil heal amount
        public const string BulwarkWarden = "bulwark_warden";                                 // Bulwark_Retainer leaf key (lookup token)
        /// <summary>
        /// The strings say warden while the leaf is named Retainer; the lookups depend on the
        /// string.
        /// </summary>
        public const string BulwarkWardenRadius = "bulwark_warden_radius";                    // Bulwark_Retainer: radius_m read by BulwarkWardenClass
        /// <summary>
        /// Heal percent for the Retainer leaf.
        /// </summary>
        public const string BulwarkWardenHealPct = "bulwark_warden_heal_pct";                 // Bulwark_Retainer: heal_pct read by BulwarkWardenClass

        // Valkyrie_Storm: frost slow-on-hit percent (smaller than Hamstring stamina drain)
        public const string WarcallerFrostEmperorSlowPct = "warcaller_frost_emperor_slow_pct";                               // Valkyrie_Storm: slow_pct read by WarcallerFrostEmperorClass
        /// <summary>
        /// Effect name used to find and remove the slow during cleanup.
        /// </summary>
        public const string WarcallerFrostEmperorEffect = "TT_Warcaller_FrostEmperor";                                        // Valkyrie_Storm cleanup lookup token

        // Bulwark_Brace renamed display to "Ironclad" (signature kit).
        public const string BulwarkIroncladFactor = "bulwark_ironclad_factor";               // Bulwark_Brace leaf

        // Bulwark_Ready: block-charge count + shield-charge stamina cost + charge damage percent
        public const string BulwarkBlockCharges = "bulwark_block_charges";                    // Bulwark_Ready leaf: max block charges
        /// <summary>
        /// Stamina spent per charge.
        /// </summary>
        public const string BulwarkShieldChargeCost = "bulwark_shield_charge_cost";         // Bulwark_Ready: stamina spent per charge
        /// <summary>
        /// Damage percent per charge.
        /// </summary>
        public const string BulwarkShieldChargeDamagePct = "bulwark_shield_charge_damage_pct"; // Bulwark_Ready: per-charge damage percent

        // Berserker_Pain and Berserker_Relentless (secondary, distinct slugs from primary BloodPact/BloodRush)
        public const string BerserkerDeferredPainPct = "berserker_deferred_pain_pct";       // Berserker_Pain: HP→Stamina return percent
        /// <summary>
        /// Although the prefix is warrior_, these keys serve Bulwark_FinalWall.
        /// </summary>
        public const string WarriorLastBastion = "warrior_last_bastion";                     // Bulwark_FinalWall: hidden when fallback fires
        /// <summary>
        /// Armor percent for FinalWall.
        /// </summary>
        public const string WarriorLastBastionArmorPct = "warrior_last_bastion_armor_pct";   // Bulwark_FinalWall: armor percent
        /// <summary>
        /// Duration in seconds, not a percent.
        /// </summary>
        public const string WarriorLastBastionInvulnSec = "warrior_last_bastion_invuln_sec"; // Bulwark_FinalWall: innate invuln window in seconds

        // Bulwark_Thorns: reflect a fraction of melee damage taken back when shield is raised
        public const string BulwarkThorns = "bulwark_thorns";                         // Bulwark_Thorns leaf (internal name; display = Rebuff)
        /// <summary>
        /// Percent of melee damage reflected.
        /// </summary>
        public const string BulwarkThornsReflectPct = "bulwark_thorns_reflect_pct";   // Bulwark_Thorns: reflect_pct

        // Bulwark_InnerWard renamed display to "EdgeReserves" (signature kit).
        public const string BulwarksEdge = "bulwarks_edge";                                   // Bulwark_InnerWard leaf
        /// <summary>
        /// Guard value for the InnerWard leaf.
        /// </summary>
        public const string BulwarksEdgeBonus = "bulwarks_edge_bonus";                       // Bulwark_InnerWard: guard value

        // Bulwark_BulwarksGrip: stagger percent when guarding and engaged in combat
        public const string BulwarkBattleHardened = "bulwark_battle_hardened";                   // Bulwark_BulwarksGrip: locomotion effect key base name
        /// <summary>
        /// Stagger percent read by the class.
        /// </summary>
        public const string BulwarkBattleHardenedStaggerPct = "bulwark_battle_hardened_stagger_pct"; // Bulwark_BulwarksGrip: stagger% read by class
        /// <summary>
        /// Caps how many enemies count toward the bonus.
        /// </summary>
        public const string BulwarkBattleHardenedEnemyCap = "bulwark_battle_hardened_enemy_cap";   // Bulwark_BulwarksGrip: enemy count cap
        /// <summary>
        /// Locomotion effect token for BulwarksGrip.
        /// </summary>
        public const string BulwarkBattleHardenedEffect = "TT_Bulwark_BattleHardened";               // Bulwark_BulwarksGrip locomotion token

        // Traveler branch leaf: trinket move speed multiplier percent (±).
        public const string Traveler = "traveler";
        /// <summary>
        /// Can be negative, per the ± above.
        /// </summary>
        public const string TravelerRidePct = "traveler_ride_pct";

        // Warcaller branch keys
        // Warcaller_Seafarer: ship speed bonus + wet speed compensation + wet immunity
        public const string WarcallerSeafarerShipSpeedPct = "warcaller_seafarer_ship_speed_pct";
        /// <summary>
        /// Wet speed compensation percent.
        /// </summary>
        public const string WarcallerSeafarerWetSpeedPct = "warcaller_seafarer_wet_speed_pct";
        /// <summary>
        /// Flag for immunity to being wet.
        /// </summary>
        public const string WarcallerSeafarerWetImmune = "warcaller_seafarer_wet_immune";
        /// <summary>
        /// Status effect applied to the mount rather than to the player.
        /// </summary>
        public const string WarcallerSeafarerCurrentsEffect = "TT_Warcaller_SeafarerCurrents"; // mount vehicle-speed SE
        /// <summary>
        /// Status effect applied to the wet player's speed.
        /// </summary>
        public const string WarcallerSeafarerSeabornEffect = "TT_Warcaller_SeafarerSeaborn"; // wet player-speed SE

        // Warcaller_Warband: branch buff keys
        public const string WarcallerChainLightning = "warcaller_chain_lightning";                       // Warcaller_Warband: chain-lightning secondary proc
        /// <summary>
        /// Armor fraction added by the chain-lightning proc.
        /// </summary>
        public const string WarcallerChainLightningArmorPct = "warcaller_chain_lightning_armor_pct";    // Warcaller_Warband: armor fraction added
        /// <summary>
        /// Speed percent while attacking.
        /// </summary>
        public const string WarcallerBattleMarchPct = "warcaller_battle_march_pct";                     // Warcaller_Warband: speed while attacking
        /// <summary>
        /// Stamina reduction percent.
        /// </summary>
        public const string WarcallerBattleMarchStaminaPct = "warcaller_battle_march_stamina_pct";      // Warcaller_Warband: stamina reduction
        /// <summary>
        /// Status effect token for the march buff.
        /// </summary>
        public const string WarcallerMarchBuffEffect = "TT_Warcaller_MarchBuff";                        // Warcaller_Warband SE token
        /// <summary>
        /// Branch flag for the low-HP heal-over-time.
        /// </summary>
        public const string WarcallerLifeline = "warcaller_lifeline";                                   // Warcaller_Logistics: low-hp heal-over-time branch flag
        /// <summary>
        /// Heal percent per second, not a one-off heal.
        /// </summary>
        public const string WarcallerLifelineHealPct = "warcaller_lifeline_heal_pct";                   // Warcaller_Logistics: heal percent per second when triggered
        /// <summary>
        /// Status effect token for the heal-over-time.
        /// </summary>
        public const string WarcallerLifelineEffect = "TT_Warcaller_Lifeline";                          // Warcaller_Logistics: HoT SE token

        // Warcaller_Boon: Divine Favor cycle — every Nth hit deals non-lethal holy damage
        public const string WarcallerDivineFavorPct = "warcaller_divine_favor_pct";     // Warcaller_Boon: holy partial damage percent
        /// <summary>
        /// With N = 4, every 4th hit deals the holy damage, and that damage is never lethal.
        /// </summary>
        public const string WarcallerDivineFavorCycle = "warcaller_divine_favor_cycle";  // Warcaller_Boon: hit cycle length N

        /// <summary>
        /// Chance value with no leaf comment.
        /// </summary>
        public const string WarcallerNecromancerChance = "warcaller_necromancer_chance";

        // Warcaller_Storm: tagged launcher leaf + storm-mark activation flag
        public const string WarcallerStormLord = "warcaller_storm_lord";                                 // Warcaller_Storm leaf key (lookup token)
        /// <summary>
        /// Besides blocking re-trigger, this flag also gates the knockback overrides.
        /// </summary>
        public const string WarcallerStormLordVfxActive = "warcaller_storm_lord_vfx_active";             // VFX activity flag (prevents re-trigger, gates knockback overrides)
        /// <summary>
        /// Damage percent read by the storm lord class.
        /// </summary>
        public const string WarcallerStormLordDamagePct = "warcaller_storm_lord_damage_pct";             // Warcaller_Storm: damage_pct read by WarcallerStormLordClass

        // Warcaller_Banner: NPC follower power amplification
        public const string WarcallerBannerBearer = "warcaller_banner_bearer";                           // Warcaller_Banner leaf key (lookup token)
        /// <summary>
        /// Amplify percent applied to NPC followers.
        /// </summary>
        public const string WarcallerBannerBearerAmplifyPct = "warcaller_banner_bearer_amplify_pct";    // Warcaller_Banner: amplify_pct read by WarcallerBannerBearerClass

        // Warcaller_Shriek: mass fear debuff on Seeker-killing blow
        public const string WarcallerDemoralize = "warcaller_demoralize";                                // Warcaller_Shriek leaf key (lookup token)
        /// <summary>
        /// Damage percent read by the demoralize class.
        /// </summary>
        public const string WarcallerDemoralizeDamagePct = "warcaller_demoralize_damage_pct";            // Warcaller_Shriek: damage_pct read by WarcallerDemoralizeClass
        /// <summary>
        /// Status effect token for the fear debuff.
        /// </summary>
        public const string WarcallerDemoralizeEffect = "TT_Warcaller_Demoralize";                       // Warcaller_Shriek SE token
    }

    // Selector for which hand weapon / shield slot to query on the player.
    // Used by weapon-state accessors and axe-mastery hooks.
    public enum HandSlot
    {
        /// <summary>
        /// The numeric values 0 and 1 are explicit, so code that stores or casts them keeps
        /// working.
        /// </summary>
        Right = 0,
        /// <summary>
        /// The hand the axe-mastery stamina discount applies to.
        /// </summary>
        Left = 1
    }
}
