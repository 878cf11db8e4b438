/*
 * Maps each talent to the labelled numbers its tooltip shows under the description. TryGet first
 * looks a definition up by Id in a fixed switch. If that finds nothing, it tries tier and NameKey
 * for mid-tier talents. Both paths return arrays of Fact built by small private factories. Each
 * factory pairs a label key with a value already formatted by the Seconds, Meters, Percent or
 * OfYourMaxHealth helpers. Those helpers localize unit patterns through TalentLocalization and
 * StatFormat, so every value is produced in the language active at call time.
 */
using System.Collections.Generic;
using Core;
using Talents.Cultist.Effects;
using Talents.Shared;

namespace Integration;

/// <summary>The numbers behind one talent's tooltip, shown under its description: each a labelled
/// value such as a duration, cooldown or radius.</summary>
internal static class TalentFacts
{
    /// <summary>
    /// Each factory builds its value string when it is called, so facts fetched after a language
    /// change use the new unit patterns. The label is stored as an unlocalized key.
    /// </summary>
    private static Fact Duration(float seconds) => new("tt_ui_tooltip_duration_label", Seconds(seconds));
    private static Fact Cooldown(float seconds) => new("tt_ui_tooltip_cooldown_label", Seconds(seconds));
    private static Fact Interval(float seconds) => new("tt_ui_tooltip_interval_label", Seconds(seconds));
    private static Fact Radius(float meters) => new("tt_ui_tooltip_radius_label", Meters(meters));
    private static Fact ChargeTime(float seconds) => new("tt_ui_tooltip_charge_time_label", Seconds(seconds));
    private static Fact Window(float seconds) => new("tt_ui_tooltip_window_label", Seconds(seconds));
    /// <summary>
    /// Fractions run from 0 to 1. For example, HealthThreshold(0.4f) gives Percent(0.4f), which is
    /// StatFormat.Plain(40) followed by a percent sign.
    /// </summary>
    private static Fact HealthThreshold(float fraction) => new("tt_ui_tooltip_health_threshold_label", Percent(fraction));
    private static Fact MaxStacks(int stacks) => new("tt_ui_tooltip_max_stacks_label", stacks.ToString());
    private static Fact BonusFrom(float meters) => new("tt_ui_tooltip_bonus_from_label", Meters(meters));
    private static Fact FullBonusAt(float meters) => new("tt_ui_tooltip_full_bonus_at_label", Meters(meters));
    /// <summary>
    /// MaxDelayed(0.5f) puts the Percent text for 0.5 into the localized of-your-max-health
    /// pattern.
    /// </summary>
    private static Fact MaxDelayed(float fraction) => new("tt_ui_tooltip_max_delayed_label", OfYourMaxHealth(fraction));
    private static Fact MaxAllies(int players) => new("tt_ui_tooltip_max_allies_label", players.ToString());
    private static Fact MaxFollowers(int creatures) => new("tt_ui_tooltip_max_followers_label", creatures.ToString());
    /// <summary>
    /// DamageCap puts the health share in Value and the period in LabelArg, the third constructor
    /// argument. DamageCap(0.25f, 5f) gives a Value of Percent(0.25f) inside the max-health pattern
    /// and a LabelArg of Seconds(5f).
    /// </summary>
    private static Fact DamageCap(float fraction, float seconds) => new("tt_ui_tooltip_max_per_label", OfYourMaxHealth(fraction), Seconds(seconds));
    private static Fact StackDuration(float seconds) => new("tt_ui_tooltip_stack_duration_label", Seconds(seconds));
    private static Fact BlocksRequired(int blocks) => new("tt_ui_tooltip_blocks_required_label", blocks.ToString());
    private static Fact HitsRequired(int hits) => new("tt_ui_tooltip_hits_required_label", hits.ToString());
    /// <summary>
    /// The factor is multiplied by 100 before formatting, so 0.5f is shown as Plain(50).
    /// </summary>
    private static Fact FullBonusSkillLevel(float skillFactor) => new("tt_ui_tooltip_full_bonus_skill_label", StatFormat.Plain(skillFactor * 100f));
    private static Fact EitrCost(float eitr) => new("tt_ui_tooltip_eitr_cost_label", StatFormat.Plain(eitr));
    /// <summary>
    /// Only the upper bound carries the metre unit. The lower bound is plain and joined to it by an
    /// en dash, so the range reads as from, dash, then to with its unit.
    /// </summary>
    private static Fact Distance(float from, float to) => new("tt_ui_tooltip_distance_label", StatFormat.Plain(from) + "–" + Meters(to));
    private static Fact FalloffFrom(float meters) => new("tt_ui_tooltip_falloff_from_label", Meters(meters));
    /// <summary>
    /// As with DamageCap, the share becomes Value and the distance goes to LabelArg: DamageAt(25f,
    /// 0.4f) gives a Value of Percent(0.4f) and a LabelArg of Meters(25f).
    /// </summary>
    private static Fact DamageAt(float meters, float share) => new("tt_ui_tooltip_damage_at_label", Percent(share), Meters(meters));
    private static Fact SummonsPerCall(int creatures) => new("tt_ui_tooltip_summons_per_call_label", creatures.ToString());
    private static Fact SummonStrength(float share) => new("tt_ui_tooltip_summon_strength_label", Percent(share));
    private static Fact FrostHitsToFreeze(int hits) => new("tt_ui_tooltip_frost_hits_to_freeze_label", hits.ToString());
    private static Fact FrozenFor(float seconds) => new("tt_ui_tooltip_frozen_for_label", Seconds(seconds));
    private static Fact LightningHitsPerDischarge(int hits) => new("tt_ui_tooltip_lightning_hits_per_discharge_label", hits.ToString());
    private static Fact DischargeRadius(float meters) => new("tt_ui_tooltip_discharge_radius_label", Meters(meters));

    /// Whether this talent has facts to show, keyed by Id first and then by mid-tier NameKey.
    public static bool TryGet(TalentDefinition def, out IReadOnlyList<Fact> facts)
    {
        // The Id lookup wins. The mid-tier fallback runs only when Get returns null, so an Id
        // entry hides any NameKey match.
        facts = Get(def.Id) ?? GetForMidType((def));
        // A false result leaves facts null. That happens for any talent with neither an Id entry
        // nor a matching mid-tier NameKey.
        return facts != null;
    }

    /// Facts for a mid-tier talent keyed by NameKey.
    private static Fact[] GetForMidType(TalentDefinition def)
    {
        // Talents of any tier other than Mid never match here, even if they share the SneakSpeed
        // NameKey.
        if (def.Tier != NodeTier.Mid) return null;
        // SneakSpeed shows a full-bonus skill level of 0.5 × 100, formatted as Plain(50).
        if (def.NameKey == MidTypes.SneakSpeed.NameKey) return new[] { FullBonusSkillLevel(0.5f) };
        return null;
    }

    /// <summary>
    /// Every call builds fresh arrays and formats their values again. The string switch is
    /// case-sensitive, so any Id not listed exactly falls to null.
    /// </summary>
    private static Fact[] Get(string talentId) => talentId switch
    {
        // Valkyrie
        "valkyrie.weapon_swap"     => new[] { Duration(3f), Cooldown(20f) },
        "valkyrie.weapon_flow"     => new[] { Duration(5f), Cooldown(20f) },

        // Bulwark
        "bulwark.warden"           => new[] { Duration(10f), Cooldown(30f) },
        "bulwark.shield_charge"    => new[] { Duration(4f), Cooldown(30f) },
        "bulwark.sworn_shield"     => new[] { Radius(10f), DamageCap(0.25f, 5f), HealthThreshold(0.4f) },
        "bulwark.shield_slam"      => new[] { BlocksRequired(5) },
        "bulwark.immolation"       => new[] { Interval(4f), Radius(5f) },
        "bulwark.iron_skin"        => new[] { Radius(8f) },

        // Warrior
        "warrior.discipline"       => new[] { Window(3f) },
        "warrior.master_at_arms"   => new[] { Duration(4f) },
        "warrior.second_wind"      => new[] { Duration(3f), Cooldown(45f) },
        "warrior.hamstring"        => new[] { Duration(12f) },
        "warrior.last_bastion"     => new[] { Cooldown(900f) },
        "warrior.triumph"          => new[] { Radius(20f), Duration(1.5f),
                                             Cooldown(30f) },
        "warrior.revenge"          => new[] { Duration(2.5f) },
        "warrior.focus"            => new[] { Duration(20f) },
        "warrior.even_ground"      => new[] { MaxStacks(5), StackDuration(15f) },
        "warrior.riposte"          => new[] { Window(2f) },

        // Hunter
        "hunter.quickshot"         => new[] { HitsRequired(4), StackDuration(10f) },
        "hunter.staggering_shot"   => new[] { ChargeTime(3f) },
        "hunter.hunters_mark"      => new[] { Duration(10f), Interval(0.5f) },
        "hunter.hawk_eye"          => new[] { BonusFrom(20f), FullBonusAt(80f) },
        "hunter.pack_leader"       => new[] { Radius(30f), MaxFollowers(3) },
        "hunter.hit_and_run"       => new[] { Duration(2.5f) },

        // Valkyrie
        "valkyrie.shadow_dash"     => new[] { Duration(2f) },
        "valkyrie.peak_condition"  => new[] { HealthThreshold(0.9f) },
        "valkyrie.feint"           => new[] { Duration(2f) },
        "valkyrie.cripple"         => new[] { Duration(5f) },
        "valkyrie.duel_series"     => new[] { MaxStacks(25), StackDuration(5f) },

        // Berserker
        "berserker.rampage"        => new[] { MaxStacks(5), StackDuration(25f) },
        "berserker.deferred_pain"  => new[] { Duration(5f), MaxDelayed(0.5f) },
        "berserker.blood_rush"     => new[] { HealthThreshold(0.3f) },
        "berserker.execution"      => new[] { HealthThreshold(0.3f) },
        "berserker.forged_in_pain" => new[] { HealthThreshold(0.3f) },

        // Warcaller
        "warcaller.lifeline"       => new[] { Radius(30f), HealthThreshold(0.7f),
                                             Interval(3f), Duration(10f) },
        "warcaller.warband"        => new[] { MaxAllies(4), Radius(20f) },
        "warcaller.battle_march"   => new[] { Radius(30f) },
        "warcaller.storm_lord"     => new[] { HitsRequired(8), Radius(15f), StackDuration(10f) },
        "warcaller.chain_lightning" => new[] { Duration(10f) },
        "warcaller.necromancer"    => new[] { Radius(20f), Duration(30f) },
        "warcaller.frost_emperor"  => new[] { Radius(15f) },
        "warcaller.demoralize"     => new[] { Duration(12f) },

        // Cultist
        "cultist.blink"            => new[] { Distance(BlinkEffect.ReachAt(0f), BlinkEffect.ReachAt(1f)), Cooldown(6f), Duration(3f) },
        "cultist.elemental_mastery" => new[] { FrostHitsToFreeze(9), FrozenFor(3f),
                                             LightningHitsPerDischarge(3), DischargeRadius(4f) },
        "cultist.elemental_reactions" => new[] { Cooldown(6f) },
        "cultist.soul_harvest"     => new[] { Radius(20f) },
        "cultist.spellguard"       => new[] { FalloffFrom(6f), DamageAt(25f, 0.4f) },
        "cultist.blood_pact"       => new[] { Radius(30f) },
        "cultist.horde"            => new[] { SummonsPerCall(2), SummonStrength(0.5f) },
        "cultist.chain_blink"      => new[] { EitrCost(30f),
                                              Radius(4f),
                                              Window(3f) },
        "cultist.cleansing_aura"   => new[] { Radius(20f) },

        _ => null,
    };

    // --- Value formatting, the shared <n> pattern plus "% of your max health" compositions -------

    private static string Percent(float fraction) => StatFormat.Plain(fraction * 100f) + "%";

    /// <summary>
    /// Meters and Seconds both go through Pattern, so where the unit sits comes from the localized
    /// tt_fmt_unit string rather than being appended here.
    /// </summary>
    private static string Meters(float meters) => Pattern("tt_fmt_unit_m", StatFormat.Plain(meters));

    /// <summary>
    /// T adds the $ prefix and returns the key itself when no Localization instance exists. In that
    /// case StatFormat.Apply receives the raw key as its pattern.
    /// </summary>
    private static string Pattern(string key, string value) => StatFormat.Apply(TalentLocalization.T(key), value);

    /// "{Percent} of your max health", the unit a percentage means when it names a damage cap.
    private static string OfYourMaxHealth(float fraction) =>
        StatFormat.Apply(TalentLocalization.T("tt_fmt_of_your_max_health"), Percent(fraction));

    /// Whole minutes from 60 s up read as minutes; anything else as seconds.
    private static string Seconds(float seconds)
    {
        // Only multiples of 60, from 60 up, switch to minutes. Cooldown(900f) gives 900 % 60 = 0
        // and shows 15 min. A value of 90 leaves 30 and stays in seconds through the localized
        // pattern. The minute text is built directly with a literal unit and does not pass through
        // Pattern.
        if (seconds >= 60f && seconds % 60f == 0f) return $"{seconds / 60f:0} min";
        return Pattern("tt_fmt_unit_s", StatFormat.Plain(seconds));
    }

    /// One row of a talent's tooltip: the key of what the number means and the number itself.
    public readonly struct Fact
    {
        /// A fact's value is passed pre-formatted.
        public Fact(string labelKey, string value, string labelArg = null)
        {
            // The constructor only stores what it is given; no localizing or formatting happens
            // here.
            LabelKey = labelKey;
            Value = value;
            LabelArg = labelArg;
        }

        /// <summary>
        /// LabelKey stays an unlocalized key. Value already holds its units and percent sign.
        /// </summary>
        public readonly string LabelKey;
        public readonly string Value;

        /// A formatted value to splice into a label that names one, null for the plain labels.
        public readonly string LabelArg;
    }
}
