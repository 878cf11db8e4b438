using Core;
using Integration;
using Talents.Shared;

namespace Talents.Bulwark {
    public static class BulwarkTalents {
        public static void Register() {
            BuildBulwark();
        }

        /// <summary>
        /// Builds the Bulwark sector of the main wheel, linking each node to the nodes it is
        /// reached from.
        /// </summary>
        static void BuildBulwark() {
            // ---- Bulwark sector (BuildBulwark) ----
            var sector = TalentBucket.ForSector("bulwark", "main_wheel");
            // Nodes default to rank 1 and keystone tier unless a builder call overrides them.
            sector.DefaultRank(1).DefaultTier(NodeTier.Keystone);
            var ring1 = sector.Ring(1);
            var ring2 = sector.Ring(2);
            var ring3 = sector.Ring(3);
            var ring4 = sector.Ring(4);
            var ring5 = sector.Ring(5);
            var ring6 = sector.Ring(6);
            var ring7 = sector.Ring(7);
            var ring8 = sector.Ring(8);
            var ring9 = sector.Ring(9);
            var ring10 = sector.Ring(10);

            // Ring 1: Spine offset 0, no cross-sector exit.
            ring1.Minor(MinorEffects.Hp, out var spineStart).Slot(SlotAnchor.Spine, 0);

            // Ring 2: Immovable (3x) on the spine.
            ring2.Add("immovable", out var immovable).From(spineStart).Slot(SlotAnchor.Spine, 0)
                .Rank(3).Effect(new PercentStatEffect("passive_stagger_modifier", -0.05f, 0f));
            // Spine mid amplifies the sector's health percentage bonuses.
            ring3.Mid("bulwark_spine_mid", out var spineMid).From(immovable).Slot(SlotAnchor.Spine, 0)
                .Effect(new SectorAmplifierEffect("hp_pct"));

            // Ring 3: Two minors on either side of the spine mid.
            ring3.Minor(MinorEffects.Armor, "minor_armor_bulwark_left_gate", out var ring3Left).From(spineMid).Slot(SlotAnchor.Spine, -2);
            // Ring 3 minors sit two slots either side of the spine, wider than ring 4's at one
            // slot.
            ring3.Minor(MinorEffects.Armor, out var ring3Right).From(spineMid).Slot(SlotAnchor.Spine, 2);
            // Ring 4: Two minors inside ring 3's.
            ring4.Minor(MinorEffects.Hp, out var ring4Left).From(spineMid).Slot(SlotAnchor.Spine, -1);
            ring4.Minor(MinorEffects.Armor, out var ring4Right).From(spineMid).Slot(SlotAnchor.Spine, 1);
            // ring 5: bulwark mids (left/right).
            ring5.Mid("bulwark_mid_left", out var ring5Left).From(ring4Left).Slot(SlotAnchor.Spine, -3)
                .Effect(new SectorAmplifierEffect("hp_pct"));
            // The right-hand mids amplify armour and the left-hand ones health.
            ring5.Mid("bulwark_mid_right", out var ring5Right).From(ring4Right).Slot(SlotAnchor.Spine, 3)
                .Effect(new SectorAmplifierEffect("passive_armor_multiplier"));

            // Shield Slam gate: spine mid between two mids.
            ring5.Add("shield_slam", out var shieldSlam).From(new[] { ring5Left, ring5Right }).Slot(SlotAnchor.Spine, 0)
                .Effect(new FlagEffect("bulwark_block_charges", 1));

            // ring 6 fork from mids.
            ring6.Minor(MinorEffects.Hp, out var ring6FromLeft).From(ring5Left).Slot(SlotAnchor.Spine, -2);
            // Each fork minor continues outward from its own ring 5 mid, two slots off the spine.
            ring6.Minor(MinorEffects.Hp, out var ring6FromRight).From(ring5Right).Slot(SlotAnchor.Spine, 2);

            // Ring 6: Triumph-side min on the fork.
            ring6.Minor(MinorEffects.Armor, "minor_adrenaline_outer_offset_left", out var triumphSide).From(ring6FromLeft).Slot(SlotAnchor.Spine, -4);
            // ring 6 armor min on the Avalanche side of the fork.
            ring6.Minor(MinorEffects.Armor, out var avalancheSide).From(ring6FromRight).Slot(SlotAnchor.Spine, 4);

            // Ring 4: sector-end min.
            ring4.Minor(MinorEffects.Armor, out var sectorEndMin).From(new[] { (string)ring3Right, "warrior.minor_armor_warrior_left_gate" }).Slot(SlotAnchor.SectorEnd, 0);
            // Triumph-side gate: one ring outside its entry min.
            ring5.Minor(MinorEffects.Hp, out var triumphGate).From(sectorEndMin).Slot(SlotAnchor.SectorEnd, 0);
            // Triumph-side link min: one ring outside the Triumph gate.
            ring6.Minor(MinorEffects.Hp, out var triumphLink).From(new[] { (string)triumphGate, "warrior.triumph", (string)avalancheSide }).Slot(SlotAnchor.SectorEnd, 0);

            // ring 7: BattleHardened keystone (3x).
            ring7.Add("battle_hardened", out var battleHardened).From(triumphLink).Slot(SlotAnchor.SectorEnd, 0)
                .Rank(3).Effect(new FlagEffect("bulwark_battle_hardened", 1)).Effect(new PercentStatEffect("bulwark_battle_hardened_stagger_pct", -0.03f, 0f)).Effect(new FlatStatEffect("bulwark_battle_hardened_enemy_cap", 0f, 5f));

            // Ring 7 keystones (warden, pavise); thorns and shield charge sit out on ring 9, as ring 7
            // has no room left for them beside Battle Hardened and the neighbouring sector.
            ring7.Add("warden", out var warden).From(ring6FromLeft).Slot(SlotAnchor.Spine, -2)
                .Rank(3).Effect(new FlagEffect("bulwark_warden", 1)).Effect(new FlatStatEffect("bulwark_warden_radius", 10f, 10f)).Effect(new PercentStatEffect("bulwark_warden_heal_pct", 0.02f, 0.02f));
            ring7.Add("pavise", out var pavise).From(ring6FromRight).Slot(SlotAnchor.Spine, 2)
                .Rank(3).Effect(new FlagEffect("bulwark_pavise", 1)).Effect(new PercentStatEffect("bulwark_pavise_pct", 0.1f, 0f));
            ring9.Add("thorns", out var thorns).From(triumphSide)
                .Slot(SlotAnchor.Spine, -6).Rank(3)
                .Effect(new FlagEffect("bulwark_thorns", 1)).Effect(new PercentStatEffect("bulwark_thorns_reflect_pct", 0.025f, 0.025f));
            // Shield charge stamina cost starts 10 lower and climbs by 50 per rank.
            ring9.Add("shield_charge", out var shieldCharge).From(avalancheSide)
                .Slot(SlotAnchor.Spine, 6).Rank(3)
                .Effect(new FlatStatEffect("bulwark_shield_charge_cost", -10f, 50f))
                .Effect(new PercentStatEffect("bulwark_shield_charge_damage_pct", 0.25f, 0f));

            // Ring 8: four minors below the keystones.
            ring8.Minor(MinorEffects.Hp, out var r8Stem).From(warden).Slot(SlotAnchor.Spine, -3);
            ring8.Minor(MinorEffects.Armor, out var r8Pavise).From(pavise).Slot(SlotAnchor.Spine, 3);
            // Joins the warden path to the thorns keystone.
            ring8.Minor(MinorEffects.Armor, out var r8Thorns).From(new[] { r8Stem, thorns }).Slot(SlotAnchor.Spine, -4);
            ring8.Minor(MinorEffects.Hp, out var r8ShieldCharge).From(new[] { r8Pavise, shieldCharge }).Slot(SlotAnchor.Spine, 4);

            // Ring 10: Immolation + Bulwark's Edge keystones.
            ring10.Add("immolation", out var immolation).From(new[] { r8Thorns }).Slot(SlotAnchor.Spine, -4)
                .Rank(3).Effect(new FlagEffect("bulwark_immolation", 1)).Effect(new PercentStatEffect("bulwark_immolation_armor_pct", 0.1f, 0f));
            // Bulwark's Edge adds half a percent bonus per rank.
            ring10.Add("bulwarks_edge", out var bulwarksEdge).From(new[] { r8ShieldCharge }).Slot(SlotAnchor.Spine, 4)
                .Rank(3).Effect(new FlagEffect("bulwarks_edge", 1)).Effect(new PercentStatEffect("bulwarks_edge_bonus", 0.005f, 0f));
            // Ring 9: two bulwark mids, one on each fork running into Iron Skin.
            ring9.Mid("bulwark_mid_left_r9", out var ring9Left).From(new[] { r8Stem }).Slot(SlotAnchor.Spine, -2)
                .Effect(new SectorAmplifierEffect("hp_pct"));
            ring9.Mid("bulwark_mid_right_r9", out var ring9Right).From(new[] { r8Pavise }).Slot(SlotAnchor.Spine, 2)
                .Effect(new SectorAmplifierEffect("passive_armor_multiplier"));

            // Ring 10: Iron Skin keystone on the spine (midpoint of the two bulwark mids).
            ring10.Add("iron_skin", out var ironSkin).From(new[] { ring9Left, ring9Right }).Slot(SlotAnchor.Spine, 0)
                .Rank(3).Effect(new PercentStatEffect("passive_armor_multiplier", 0.05f, 0f));
            // The post-Iron-Skin spine minor sits on ring 9 inside Iron Skin, and Ironclad on ring
            // 8 inside that, so the spine turns back inward.
            ring9.Minor(MinorEffects.Hp, out var spineMinorPostIronSkin).From(ironSkin).Slot(SlotAnchor.Spine, 0);

            // Ring 8: Ironclad keystone (4x) terminating the spine.
            ring8.Add("ironclad", out var ironclad).From(spineMinorPostIronSkin).Slot(SlotAnchor.Spine, 0)
                .Rank(4).Effect(new PercentStatEffect("bulwark_ironclad_factor", 0.15f, 0f));

            // Registers the whole sector after every node is declared, since nodes refer to one
            // another by id.
            sector.RegisterAll();
        }
    }
}
