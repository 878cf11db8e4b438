/*
 * Defines the warrior talent wheel and registers it. Register first marks the talent keys that
 * other machines read from a player's ZDO. BuildWarrior then lays out the nodes ring by ring,
 * links each node to its parents, and attaches flag and stat effects whose keys the warrior
 * patches and effects look up. Parents are given either as TalentRef values or as string ids,
 * which lets a node point at a node declared later or at one in another sector.
 */
using Core;
using Talents.Shared;

namespace Talents.Warrior;

/// <summary>
/// Builds and registers the warrior talent sector.
/// </summary>
public static class WarriorTalents
{
    public static void Register()
    {
        // The hamstring flag and the two floats registered here are read back from the attacker's
        // ZDO by WarriorHamstringPatch under exactly these names.
        ZdoSyncService.RegisterFlag("warrior_even_ground");
        ZdoSyncService.RegisterFlag("warrior_triumph");
        ZdoSyncService.RegisterFlag("warrior_hamstring");
        ZdoSyncService.RegisterFloat("warrior_hamstring_speed_pct");
        ZdoSyncService.RegisterFloat("warrior_hamstring_armor_pct");

        BuildWarrior();
    }

    private static void BuildWarrior()
    {
        // Nodes that do not call Rank or set a tier themselves take rank 1 and the Keystone tier.
        var warrior = TalentBucket.ForSector("warrior", "main_wheel");
        warrior.DefaultRank(1)
               .DefaultTier(NodeTier.Keystone);

        var ring1 = warrior.Ring(1);
        var ring2 = warrior.Ring(2);
        var ring3 = warrior.Ring(3);
        var ring4 = warrior.Ring(4);
        var ring5 = warrior.Ring(5);
        var ring6 = warrior.Ring(6);
        var ring7 = warrior.Ring(7);
        var ring8 = warrior.Ring(8);
        var ring9 = warrior.Ring(9);
        var ring10 = warrior.Ring(10);

        // The spine starts with an armor minor at offset 0, and later nodes sit at signed offsets
        // from the spine or at the sector end.
        ring1.Minor(MinorEffects.Armor, out TalentRef spineR1)
             .Slot(SlotAnchor.Spine, 0);

        // Flag keys such as warrior_discipline are what TalentRuntimeService.HasTalent checks in
        // the patches, and the stat keys match the GetValue and cache lookups there.
        ring2.Add("discipline", out TalentRef spineR2)
             .From(spineR1)
             .Slot(SlotAnchor.Spine, 0)
             .Rank(3)
             .Effect(new FlagEffect("warrior_discipline", 1))
             .Effect(new PercentStatEffect("warrior_discipline_stamina_pct", 0.02f, -0.01f));

        ring3.Mid("triangle_entry_mid", out TalentRef spineR3)
             .From(spineR2)
             .Slot(SlotAnchor.Spine, 0)
             .Effect(new SectorAmplifierEffect("carry_weight_pct"));

        ring3.Minor(MinorEffects.Armor, "minor_armor_warrior_left_gate", out TalentRef leftFromR3)
             .From(spineR3)
             .Slot(SlotAnchor.Spine, -2);

        ring3.Minor(MinorEffects.CarryWeight, out TalentRef rightFromR3)
             .From(spineR3)
             .Slot(SlotAnchor.Spine, 2);

        ring4.Add("riposte", out TalentRef riposteR4)
             .From(spineR3)
             .Slot(SlotAnchor.Spine, 0)
             .Rank(3)
             .Effect(new FlagEffect("warrior_riposte", 1))
             .Effect(new PercentStatEffect("warrior_riposte_speed_pct", 0.3f, -0.1f));

        // The (string) cast turns a TalentRef into its id so it can sit beside the id of a node
        // from the berserker sector.
        ring4.Minor(MinorEffects.Armor, out TalentRef rightAdrenalineR4)
             .From((string)rightFromR3, "berserker.minor_adrenaline_2")
             .Slot(SlotAnchor.SectorEnd, 0);

        ring5.Mid("warfury_bridge_mid", out TalentRef warFuryR5)
             .From(rightAdrenalineR4)
             .Slot(SlotAnchor.SectorEnd, 0)
             .Effect(new SectorAmplifierEffect("passive_armor_multiplier"));

        // The stat is negative because WarriorIronStridePatch multiplies a negative movement
        // penalty by one plus this value, which shrinks the penalty.
        ring6.Add("iron_stride", out TalentRef ironStrideR6)
             .From(warFuryR5)
             .Slot(SlotAnchor.SectorEnd, 0)
             .Rank(3)
             .Effect(new FlagEffect("warrior_iron_stride", 1))
             .Effect(new PercentStatEffect("warrior_iron_stride_pct", -0.15f, 0f));

        ring7.Minor(MinorEffects.Armor, out TalentRef ironStrideMinorR7)
             .From(ironStrideR6)
             .Slot(SlotAnchor.SectorEnd, 0);

        ring5.Minor(MinorEffects.Armor, out TalentRef leftMinorR5)
             .From(riposteR4)
             .Slot(SlotAnchor.Spine, -1);

        ring5.Minor(MinorEffects.CarryWeight, out TalentRef rightMinorR5)
             .From(riposteR4)
             .Slot(SlotAnchor.Spine, 1);

        ring6.Mid("triangle_leg_left_mid", out TalentRef legLeftMidR6)
             .From(leftMinorR5)
             .Slot(SlotAnchor.Spine, -2)
             .Effect(new SectorAmplifierEffect("passive_armor_multiplier"));

        ring6.Mid("triangle_leg_right_mid", out TalentRef legRightMidR6)
             .From(rightMinorR5)
             .Slot(SlotAnchor.Spine, 2)
             .Effect(new SectorAmplifierEffect("carry_weight_pct"));
        ring7.Minor(MinorEffects.Armor, out TalentRef legLeftR7)
             .From(legLeftMidR6)
             .Slot(SlotAnchor.Spine, -3);

        ring7.Minor(MinorEffects.CarryWeight, out TalentRef legRightR7)
             .From(legRightMidR6)
             .Slot(SlotAnchor.Spine, 3);

        // Master at Arms has three parents, one of which, triangle_base_mid, is only declared
        // further down on ring 8.
        ring7.Add("master_at_arms", out TalentRef masterAtArmsR7)
             .From((string)legLeftMidR6, (string)legRightMidR6, "triangle_base_mid")
             .Slot(SlotAnchor.Spine, 0)
             .Rank(3)
             .Effect(new FlagEffect("warrior_master_at_arms", 1))
             .Effect(new PercentStatEffect("warrior_master_at_arms_slash_pct", 0.05f, 0f))
             .Effect(new PercentStatEffect("warrior_master_at_arms_stagger_mod", 0.25f, 0f))
             .Effect(new PercentStatEffect("warrior_master_at_arms_impale_pct", 0.15f, 0.1f));

        ring5.Minor(MinorEffects.Armor, out TalentRef leftTriumphR5)
             .From(riposteR4)
             .Slot(SlotAnchor.Spine, -3);

        ring5.Minor(MinorEffects.CarryWeight, out TalentRef rightFinalR5)
             .From(riposteR4)
             .Slot(SlotAnchor.Spine, 3);

        ring6.Add("triumph", out TalentRef triumphR6)
             .From(leftTriumphR5)
             .Slot(SlotAnchor.Spine, -4)
             .Rank(3)
             .Effect(new FlagEffect("warrior_triumph", 1))
             .Effect(new PercentStatEffect("warrior_triumph_heal_pct", 0.1f, 0.05f));

        ring7.Minor(MinorEffects.CarryWeight, out TalentRef triumphMinorR7)
             .From(triumphR6)
             .Slot(SlotAnchor.Spine, -5);

        ring6.Add("revenge", out TalentRef revengeR6)
             .From(rightFinalR5)
             .Slot(SlotAnchor.Spine, 4)
             .Rank(3)
             .Effect(new FlagEffect("warrior_revenge", 1))
             .Effect(new PercentStatEffect("warrior_revenge_dmg_pct", 0.5f, 0f));

        ring7.Minor(MinorEffects.Armor, out TalentRef revengeMinorR7)
             .From(revengeR6)
             .Slot(SlotAnchor.Spine, 5);

        // Convergence: Even Ground joins the Iron Stride and Revenge branches.
        ring8.Add("even_ground", out TalentRef evenGroundR8)
            .From(ironStrideMinorR7, revengeMinorR7)
            .Slot(SlotAnchor.SectorEnd, 0)
            .Rank(3)
            .Effect(new FlagEffect("warrior_even_ground", 1))
            .Effect(new PercentStatEffect("warrior_even_ground_armor_pct", 0.05f, 0f))
            .Effect(new FlatStatEffect("warrior_even_ground_resist_steps", 1f, 0f));

        ring8.Minor(MinorEffects.CarryWeight, out TalentRef evenGroundMinorR8)
             .From(revengeMinorR7)
             .Slot(SlotAnchor.Spine, 6);

        // Last Bastion hangs off the ring 8 carry minor, which branches from the Revenge minor
        // rather than from Even Ground.
        ring9.Add("last_bastion", out TalentRef lastBastionR9)
             .From(evenGroundMinorR8)
             .Slot(SlotAnchor.Spine, 7)
             .Rank(3)
             .Effect(new FlagEffect("warrior_last_bastion", 1))
             .Effect(new PercentStatEffect("warrior_last_bastion_armor_pct", 0.15f, 0.25f))
             .Effect(new FlatStatEffect("warrior_last_bastion_invuln_sec", 1f, 2f));

        // The speed and armor stats share their keys with the floats registered for syncing in
        // Register. The armor minor that follows leads into triangle_base_mid, which Master at
        // Arms lists as a parent.
        ring8.Add("hamstring", out TalentRef hamstringR8)
             .From(legLeftR7, triumphMinorR7)
             .Slot(SlotAnchor.Spine, -4)
             .Rank(3)
             .Effect(new FlagEffect("warrior_hamstring", 1))
             .Effect(new PercentStatEffect("warrior_hamstring_speed_pct", 0.1f, 0.2f))
             .Effect(new PercentStatEffect("warrior_hamstring_armor_pct", 0.25f, 0f));

        ring8.Minor(MinorEffects.Armor, out TalentRef hamstringMinorR8)
             .From(hamstringR8)
             .Slot(SlotAnchor.Spine, -2);

        ring8.Mid("triangle_base_mid", out TalentRef triangleBaseMidR8)
             .From(hamstringMinorR8)
             .Slot(SlotAnchor.Spine, 0)
             .Effect(new SectorAmplifierEffect("passive_armor_multiplier"));

        ring8.Minor(MinorEffects.CarryWeight, out TalentRef minorCarryR8)
             .From(triangleBaseMidR8)
             .Slot(SlotAnchor.Spine, 2);

        // Reflect joins three branches: the right triangle leg, the carry minor after
        // triangle_base_mid, and the Revenge minor.
        ring8.Add("reflect", out TalentRef reflectR8)
             .From(legRightR7, minorCarryR8, revengeMinorR7)
             .Slot(SlotAnchor.Spine, 4)
             .Rank(3)
             .Effect(new FlagEffect("warrior_reflect", 1))
             .Effect(new PercentStatEffect("warrior_reflect_pct", 0.15f, 0.05f));

        ring9.Minor(MinorEffects.CarryWeight, out TalentRef carryR9)
             .From(triangleBaseMidR8)
             .Slot(SlotAnchor.Spine, 0);

        // Focus ends the spine at ring 10 and is reached through triangle_base_mid and the ring 9
        // carry minor.
        ring10.Add("focus", out TalentRef focusR10)
             .From(carryR9)
             .Slot(SlotAnchor.Spine, 0)
             .Rank(3)
             .Effect(new FlagEffect("warrior_focus", 1))
             .Effect(new PercentStatEffect("warrior_focus_pct", 0.05f, 0.05f));

        // Registers the nodes declared above in a single call, once the whole graph has been
        // described.
        warrior.RegisterAll();
    }
}
