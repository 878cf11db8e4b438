/*
 * Maps a talent ID to a fixed list of tooltip facts, each a localization label key paired with
 * already-formatted value text. Private helpers choose the label key and format the value. All
 * time values go through Seconds, so every duration, cooldown and interval uses the same style.
 * The numbers are literals in the switch table, and unknown talents have no facts. TryGet is the
 * only public entry point.
 */
using System.Collections.Generic;

namespace Integration;

/// <summary>
/// Timing facts shown in talent tooltips — duration, cooldown, interval, radius and
/// similar — as pairs of a localization label key and a formatted value.
/// </summary>
internal static class TalentFacts
{
    /// <summary>
    /// Duration, Cooldown, Interval and StackDuration format through Seconds; for example, 600
    /// shows "10 min" and 2.5 shows "2.5s".
    /// </summary>
    private static Fact Duration(float seconds) => new Fact("tt_ui_tooltip_duration_label", Seconds(seconds));
    private static Fact Cooldown(float seconds) => new Fact("tt_ui_tooltip_cooldown_label", Seconds(seconds));
    private static Fact Interval(float seconds) => new Fact("tt_ui_tooltip_interval_label", Seconds(seconds));
    /// <summary>
    /// Keeps at most one decimal place, so 5 shows "5m" and 7.5 shows "7.5m".
    /// </summary>
    private static Fact Radius(float meters) => new Fact("tt_ui_tooltip_radius_label", $"{meters:0.#}m");
    /// <summary>
    /// Takes a fraction, not a percent, so 0.3 shows "30%" and 0.7 shows "70%".
    /// </summary>
    private static Fact HpThreshold(float fraction) => new Fact("tt_ui_tooltip_hp_threshold_label", $"{fraction * 100f:0}%");
    private static Fact MaxStacks(int stacks) => new Fact("tt_ui_tooltip_max_stacks_label", stacks.ToString());
    private static Fact StackDuration(float seconds) => new Fact("tt_ui_tooltip_stack_duration_label", Seconds(seconds));
    private static Fact BlocksRequired(int blocks) => new Fact("tt_ui_tooltip_blocks_required_label", blocks.ToString());
    private static Fact HitsRequired(int hits) => new Fact("tt_ui_tooltip_hits_required_label", hits.ToString());
    /// <summary>
    /// The skill factor is shown times 100 with no decimals, so 0.5 displays "50".
    /// </summary>
    private static Fact FullBonusSkillLevel(float skillFactor) => new Fact("tt_ui_tooltip_full_bonus_skill_label", $"{skillFactor * 100f:0}");
    /// <summary>Absolute health per bonus step.</summary>
    private static Fact HpPerBonusStep(float hp) => new Fact("tt_ui_tooltip_hp_per_step_label", $"{hp:0}");
    /// <summary>
    /// Uses a caller-chosen label with the rank as the value; Seafarer passes rank 3, which
    /// displays "3".
    /// </summary>
    private static Fact FromRank(string labelKey, int rank) => new Fact(labelKey, rank.ToString());

    /// <summary>
    /// Returns false and sets facts to null for an unknown or null ID; otherwise the result is a
    /// newly built array on each call.
    /// </summary>
    public static bool TryGet(string talentId, out IReadOnlyList<Fact> facts)
    {
        facts = Get(talentId);
        return facts != null;
    }

    /// <summary>
    /// A null ID matches no constant and takes the discard arm, which returns null.
    /// </summary>
    private static Fact[] Get(string talentId) => talentId switch
    {
        "valkyrie.weapon_swap" => new[] { Duration(3f), Cooldown(20f) },
        "valkyrie.weapon_flow" => new[] { Duration(3f), Cooldown(20f) },
        "bulwark.warden" => new[] { Duration(10f), Cooldown(30f) },
        "bulwark.shield_charge" => new[] { Duration(4f), Cooldown(30f) },
        "bulwark.shield_slam" => new[] { BlocksRequired(5) },
        "bulwark.immolation" => new[] { Interval(4f), Radius(5f) },
        "bulwark.bulwarks_edge" => new[] { HpPerBonusStep(25f) },
        "warrior.hamstring" => new[] { Duration(12f) },
        "warrior.last_bastion" => new[] { Cooldown(600f) },
        "warrior.triumph" => new[] { Radius(20f), Duration(1.5f), Cooldown(20f) },
        "warrior.revenge" => new[] { Duration(2.5f) },
        "warrior.focus" => new[] { Duration(20f) },
        "warrior.even_ground" => new[] { MaxStacks(5), StackDuration(15f) },
        "warrior.riposte" => new[] { Duration(2.5f) },
        "hunter.hit_and_run" => new[] { Duration(2.5f) },
        "valkyrie.shadow_dash" => new[] { Duration(2f) },
        "valkyrie.feint" => new[] { Duration(2f) },
        "valkyrie.cripple" => new[] { Duration(5f) },
        "valkyrie.duel_series" => new[] { MaxStacks(25), StackDuration(3f) },
        "valkyrie.silent_stride" => new[] { FullBonusSkillLevel(0.5f) },
        "berserker.deferred_pain" => new[] { Duration(5f) },
        "berserker.blood_rush" => new[] { HpThreshold(0.3f) },
        "berserker.execution" => new[] { HpThreshold(0.3f) },
        "berserker.forged_in_pain" => new[] { HpThreshold(0.3f) },
        "warcaller.lifeline" => new[] { Radius(30f), HpThreshold(0.7f), Interval(3f), Duration(10f) },
        "warcaller.battle_march" => new[] { Radius(30f) },
        "warcaller.traveler" => new[] { FullBonusSkillLevel(0.5f) },
        "warcaller.seafarer" => new[] { FromRank("tt_ui_tooltip_wet_immunity_rank_label", 3) },
        "warcaller.storm_lord" => new[] { HitsRequired(8), Radius(15f) },
        "warcaller.chain_lightning" => new[] { Duration(10f) },
        "warcaller.necromancer" => new[] { Duration(30f) },
        "warcaller.demoralize" => new[] { Duration(12f) },
        _ => null
    };

    private static string Seconds(float seconds)
    {
        // Only whole minutes switch to minutes, so 600 becomes "10 min", while 90 fails the modulo
        // check and stays "90s".
        if (seconds >= 60f && seconds % 60f == 0f) return $"{seconds / 60f:0} min";
        // Whole seconds drop the decimal, so 20 becomes "20s"; other values keep one optional
        // decimal, so 1.5 becomes "1.5s".
        return seconds % 1f == 0f ? $"{seconds:0}s" : $"{seconds:0.#}s";
    }

    /// <summary>
    /// A default-constructed Fact has null LabelKey and Value; Facts returned from the table always
    /// have both set.
    /// </summary>
    public readonly struct Fact
    {
        public readonly string LabelKey;
        public readonly string Value;
        public Fact(string labelKey, string value) { LabelKey = labelKey; Value = value; }
    }
}
