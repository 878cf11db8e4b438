/*
 * Declares the berserker main-wheel talent tree. Register first registers the overwhelm flag with
 * ZdoSyncService, then builds every node in one TalentBucket for the berserker sector and commits
 * them with RegisterAll. Nodes sit on rings 1 to 10 at slot offsets from the spine or the sector
 * end, and each is linked to earlier nodes through From. Each node carries flag or percent-stat
 * effects whose keys other code reads, such as berserker_blood_rush and
 * berserker_blood_rush_speed_pct. The out variables carry node handles forward, so the declaration
 * order has to follow the links.
 */
using Core;
using JetBrains.Annotations;
using Talents.Shared;

namespace Talents.Berserker;

[PublicAPI]
public static class BerserkerTalents
{
    public static void Register()
    {
        // Register the overwhelm flag for syncing before the tree is built.
        ZdoSyncService.RegisterFlag("berserker_overwhelm");

        BuildBerserker();
    }

    // Builds the berserker main wheel.
    private static void BuildBerserker()
    {
        // Every node added through the ring handles below belongs to this bucket until RegisterAll
        // commits it at the end.
        var c = TalentBucket.ForSector("berserker", "main_wheel");
        // Nodes that never call Rank, which here means every Minor and Mid, stay at rank 1. The
        // keystones override this with Rank(3), and Savage with Rank(4).
        c.DefaultRank(1).DefaultTier(NodeTier.Keystone);
        // The ring handles are fetched once and reused out of order below. For example, ring5 gets
        // nodes both before and after ring6's first node, so ring membership comes from the handle
        // used, not from the statement order.
        var ring1 = c.Ring(1);
        var ring2 = c.Ring(2);
        var ring3 = c.Ring(3);
        var ring4 = c.Ring(4);
        var ring5 = c.Ring(5);
        var ring6 = c.Ring(6);
        var ring7 = c.Ring(7);
        var ring8 = c.Ring(8);
        var ring9 = c.Ring(9);
        var ring10 = c.Ring(10);

        // 1. Bridge anchor
        ring1.Minor(MinorEffects.Adrenaline, out var b1s0).Slot(SlotAnchor.Spine, 0);

        // 2. Tether keystone
        ring2.Add("tether", out var tether)
            .From(b1s0)
            .Slot(SlotAnchor.Spine, 0)
            .Rank(3)
            .Effect(new FlagEffect("berserker_tether"))
            .Effect(new PercentStatEffect("berserker_tether_knockback_pct", 0.10f, 0.20f))
            .Effect(new PercentStatEffect("berserker_tether_knockback_resist_pct", 0.15f, 0.15f));

        // 3. Mid minors
        ring3.Minor(MinorEffects.PhysDamage, out var b3Main)
            .From(tether)
            .Slot(SlotAnchor.Spine, 0);
        // The two side minors hang from the central ring-3 minor, two slots either side of the
        // spine, which mirrors the left/right split used on later rings.
        ring3.Minor(MinorEffects.Adrenaline, out var b3Left)
            .From(b3Main)
            .Slot(SlotAnchor.Spine, -2);
        ring3.Minor(MinorEffects.PhysDamage, out var b3Right)
            .From(b3Main)
            .Slot(SlotAnchor.Spine, +2);

        // 4. Sector amplifier anchors
        ring4.Mid("spine_mid", out var mid4Spine)
            .From(b3Main)
            .Slot(SlotAnchor.Spine, 0)
            .Effect(new SectorAmplifierEffect("phys_dmg_pct"));

        // Takes two prerequisites: b3Right cast to its string id, and a node id given only as a
        // string from the valkyrie sector. This node opens the sector-end branch.
        ring4.Minor(MinorEffects.Adrenaline, out var ecL)
            .From((string)b3Right, "valkyrie.minor_adrenaline_1")
            .Slot(SlotAnchor.SectorEnd, 0);

        // 5. Blood Rush (fan): thin slot 0, spines at ±2.
        ring5.Add("blood_rush", out var r4s0)
            .From(mid4Spine)
            .Slot(SlotAnchor.Spine, 0)
            .Rank(3)
            .Effect(new FlagEffect("berserker_blood_rush"))
            .Effect(new PercentStatEffect("berserker_blood_rush_speed_pct", 0.15f, 0f));

        // These fan minors also hang from spine_mid. Their ±2 slots line up with the fan mids on
        // ring 6 and the width gates on ring 7.
        ring5.Minor(MinorEffects.Adrenaline, out var r4Left)
            .From(mid4Spine)
            .Slot(SlotAnchor.Spine, -2);
        ring5.Minor(MinorEffects.PhysDamage, out var r4Right)
            .From(mid4Spine)
            .Slot(SlotAnchor.Spine, +2);

        // This single ring-6 minor is the only link from Blood Rush to Axe Mastery, which hangs
        // from it.
        ring6.Minor(MinorEffects.PhysDamage, out var gateB5Range)
            .From(r4s0)
            .Slot(SlotAnchor.Spine, 0);

        // Two ring-5 minors off ecL at sector-end ±1 start the lean (adrenaline) and strong
        // (physical damage) columns. Each column runs through a ring-6 mid and a ring-7 gate to
        // Relentless or Glass Cannon on ring 8.
        ring5.Minor(MinorEffects.Adrenaline, out var gateR4Lean)
            .From(ecL)
            .Slot(SlotAnchor.SectorEnd, -1);
        ring5.Minor(MinorEffects.PhysDamage, out var gateR4Strong)
            .From(ecL)
            .Slot(SlotAnchor.SectorEnd, +1);

        // 6. Bridge mids
        ring6.Mid("bridge_mid_left", out var m6Lean)
            .From(gateR4Lean)
            .Slot(SlotAnchor.SectorEnd, -1)
            .Effect(new SectorAmplifierEffect("adrenaline_pct"));
        ring6.Mid("bridge_mid_right", out var m6Strong)
            .From(gateR4Strong)
            .Slot(SlotAnchor.SectorEnd, +1)
            .Effect(new SectorAmplifierEffect("phys_dmg_pct"));

        // 7. Axe Mastery keystone
        ring7.Add("axe_mastery", out var r6s0)
            .From(gateB5Range)
            .Slot(SlotAnchor.Spine, 0)
            .Rank(3)
            .Effect(new FlagEffect("berserker_axe_mastery"))
            // Stamina REDUCTION (negative pct → negative stamina drain value).
            .Effect(new PercentStatEffect("berserker_axe_mastery_stamina_pct", -0.075f, 0.075f));

        // This ring-8 minor after Axe Mastery is the parent of Overwhelm on ring 9 and also the
        // second parent of both ring-7 width gates.
        ring8.Minor(MinorEffects.PhysDamage, out var gateR6Range)
            .From(r6s0)
            .Slot(SlotAnchor.Spine, 0);

        // The fan mids amplify adrenaline on the left and physical damage on the right. They are
        // also the parents of Execution and Deferred Pain.
        ring6.Mid("fan_mid_left", out var r5L)
            .From(r4Left)
            .Slot(SlotAnchor.Spine, -2)
            .Effect(new SectorAmplifierEffect("adrenaline_pct"));
        ring6.Mid("fan_mid_right", out var r5R)
            .From(r4Right)
            .Slot(SlotAnchor.Spine, +2)
            .Effect(new SectorAmplifierEffect("phys_dmg_pct"));

        // Each width gate has two parents: its side's fan mid and the ring-8 gate after Axe
        // Mastery.
        ring7.Minor(MinorEffects.Adrenaline, out var gateB5WidthLeft).From(r5L, gateR6Range).Slot(SlotAnchor.Spine, -2);
        ring7.Minor(MinorEffects.PhysDamage, out var gateB5WidthRight).From(r5R, gateR6Range).Slot(SlotAnchor.Spine, +2);

        // 7c. Execution & Deferred Pain keystones (mirrored spine ring 7)
        ring7.Add("execution", out var execution)
            .From(r5L)
            .From("warrior.iron_stride")
            .Slot(SlotAnchor.Spine, -4)
            .Rank(3)
            .Effect(new FlagEffect("berserker_execution"))
            .Effect(new PercentStatEffect("berserker_execution_dmg_pct", 0.10f, 0.10f));
        // Deferred Pain has two parents, the right fan mid and the left bridge mid. It is the only
        // keystone here with no FlagEffect, just a percent stat.
        ring7.Add("deferred_pain", out var deferredPain)
            .From(r5R, m6Lean)
            .Slot(SlotAnchor.Spine, 4)
            .Rank(3)
            .Effect(new PercentStatEffect("berserker_deferred_pain_pct", 0.10f, 0f));


        // 8. Ring-8 dead-end leaves before the mid-ring sector-ends.
        ring8.Minor(MinorEffects.Adrenaline, out var deliberateMinorRing8Left).From(execution).Slot(SlotAnchor.Spine,-4);
        // The mirrored ring-8 leaves at spine ±4 are the only parents of Forged in Pain (-3) and
        // Savage (+3) on ring 9.
        ring8.Minor(MinorEffects.PhysDamage, out var deliberateMinorRing8Right).From(deferredPain).Slot(SlotAnchor.Spine,4);

        // These ring-7 gates continue the lean and strong columns from the bridge mids at
        // sector-end ±1 to the ring-8 alternates.
        ring7.Minor(MinorEffects.Adrenaline, out var gateR7Lean)
            .From(m6Lean)
            .Slot(SlotAnchor.SectorEnd, -1);
        ring7.Minor(MinorEffects.PhysDamage, out var gateR7Strong)
            .From(m6Strong)
            .Slot(SlotAnchor.SectorEnd, +1);

        // 8b. Relentless & Glass Cannon (alternates)
        ring8.Add("relentless", out var bloodBlessing)
            .From(gateR7Lean)
            .Slot(SlotAnchor.SectorEnd, -1)
            .Rank(3)
            .Effect(new FlagEffect("berserker_blood_pact"))
            .Effect(new PercentStatEffect("berserker_blood_pact_return_pct", 0.05f, 0f));
        // Glass Cannon pairs its health-cap and damage stats with a negative
        // passive_armor_multiplier as its cost. The Relentless node above uses
        // berserker_blood_pact keys, which are what readers of that talent must look up.
        ring8.Add("glass_cannon", out var bloodPact)
            .From(gateR7Strong)
            .Slot(SlotAnchor.SectorEnd, +1)
            .Rank(3)
            .Effect(new FlagEffect("berserker_glass_cannon"))
            .Effect(new PercentStatEffect("berserker_glass_cannon_hp_cap_pct", 0.10f, 0))
            .Effect(new PercentStatEffect("berserker_glass_cannon_dmg_pct", 0.10f, 0))
            .Effect(new PercentStatEffect("passive_armor_multiplier", -0.10f, 0f));

        // Forged in Pain (ring 9 capstone after the left ring-8 leaf, dead-end).
        ring9.Add("forged_in_pain", out var forgedInPain)
            .From(deliberateMinorRing8Left)
            .Slot(SlotAnchor.Spine, -3)
            .Rank(3)
            .Effect(new FlagEffect("berserker_apex"))
            .Effect(new PercentStatEffect("berserker_apex_dr_pct", 0.10f, 0f));

        // Overwhelm (ring 9 spine capstone after the ring-8 Axe Mastery gate)
        ring9.Add("overwhelm", out var overwhelm)
            .From(gateR6Range)
            .Slot(SlotAnchor.Spine, 0)
            .Rank(3)
            .Effect(new FlagEffect("berserker_overwhelm"))
            .Effect(new PercentStatEffect("berserker_overwhelm_stagger_pct", 0.1f, 0.2f))
            .Effect(new PercentStatEffect("berserker_overwhelm_heal_pct", 0.05f, 0f));

        // Savage (ring 9 capstone after the right ring-8 leaf, dead-end, mirror of Forged in Pain)
        ring9.Add("savage", out var savage)
            .From(deliberateMinorRing8Right)
            .Slot(SlotAnchor.Spine, 3)
            .Rank(4)
            .Effect(new FlagEffect("berserker_savage"))
            .Effect(new PercentStatEffect("berserker_savage_dmg_pct", 0.10f, 0.10f))
            .Effect(new PercentStatEffect("berserker_savage_proc_chance_pct", 0.10f, 0.10f));

        // 9. Blood Blessing keystone
        ring10.Add("blood_blessing", out var r11Bridge)
            .From(overwhelm)
            .Slot(SlotAnchor.Spine, 0)
            .Rank(3)
            .Effect(new FlagEffect("berserker_blood_blessing"))
            .Effect(new PercentStatEffect("berserker_blood_blessing_stamina_pct", 0.25f, 0f));

        // Must stay last: only nodes added to the bucket before this call are committed.
        c.RegisterAll();
    }
}
