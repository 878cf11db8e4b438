/*
 * Builds the Warcaller wheel sector as a graph of nodes in rings 1 to 10 and registers it in one
 * call at the end. Each node is added to a ring, linked to its parent nodes through From, placed
 * by an anchor and offset, and given effects. Their stat keys are what the Warcaller patches read
 * at runtime, such as traveler_ride_pct, warcaller_divine_favor_pct and
 * warcaller_necromancer_chance. Nodes are referenced either by the handle returned through out or
 * by string id. String ids also reach nodes in other sectors and nodes declared further down.
 */
using Core;
using Talents.Shared;

namespace Talents.Warcaller {
    // Warcaller tree talent definitions.
    public static class WarcallerTalents {
        public static void Register() {
            BuildWarcaller();
        }

        /// <summary>
        /// Passed as the FlagEffect argument for the Seafarer wet-immunity flag, whose presence
        /// ReplaceWetPatch checks with HasTalent.
        /// </summary>
        internal const int SeafarerWetImmuneMinRank = 3;

        private static void BuildWarcaller() {
            var bucket = TalentBucket.ForSector("warcaller", "main_wheel");

            // Defaults for nodes that do not set their own rank or tier.
            bucket.DefaultRank(1).DefaultTier(NodeTier.Keystone);

            var ring1 = bucket.Ring(1);
            var ring2 = bucket.Ring(2);
            var ring3 = bucket.Ring(3);
            var ring4 = bucket.Ring(4);
            var ring5 = bucket.Ring(5);
            var ring6 = bucket.Ring(6);
            var ring7 = bucket.Ring(7);
            var ring8 = bucket.Ring(8);
            var ring9 = bucket.Ring(9);
            var ring10 = bucket.Ring(10);

            // Ring 1 centre node and the parent of traveler.
            ring1.Minor(MinorEffects.Hp, out var r1_center)
                .Slot(SlotAnchor.Spine, 0);

            // traveler_ride_pct is the key TravelerRidePatch.ApplyRideBonus reads to scale the
            // riding skill factor.
            ring2.Add("traveler", out var traveler)
                .From(r1_center)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new FlagEffect("traveler", 1))
                .Effect(new FlatStatEffect("carry_weight_flat", 40f, -20f))
                // Mount/ride speed bonus is granted when mounted.
                .Effect(new PercentStatEffect("traveler_ride_pct", 0.5f, 0f));

            ring3.Mid("spine_mid", out var spine_mid)
                .From(traveler)
                .Slot(SlotAnchor.Spine, 0)
                .Effect(new SectorAmplifierEffect("carry_weight_pct"));

            // Spine offsets are signed: nodes named left use negative offsets and nodes named
            // right use positive ones, mirrored around the spine node at 0.
            ring3.Minor(MinorEffects.CarryWeight, out var spine_minor_left)
                .From(spine_mid)
                .Slot(SlotAnchor.Spine, -2);

            ring3.Minor(MinorEffects.Hp, out var spine_minor_right)
                .From(spine_mid)
                .Slot(SlotAnchor.Spine, +2);

            // The ship speed and wet speed keys feed SeafarerShipPatch and ReplaceWetPatch
            // respectively.
            ring4.Add("seafarer", out var seafarer)
                .From(spine_mid)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new PercentStatEffect("warcaller_seafarer_ship_speed_pct", 0.2f, 0f))
                // Speed bump while wet.
                .Effect(new PercentStatEffect("warcaller_seafarer_wet_speed_pct", 0.05f, 0f))
                // At rank 3, grant the wet-immunity flag.
                .Effect(new FlagEffect("warcaller_seafarer_wet_immune", SeafarerWetImmuneMinRank));

            // Also linked to a node id prefixed with the hunter sector, joining the two sectors at
            // this edge.
            ring4.Minor(MinorEffects.CarryWeight, out var ring4_carry_left)
                .From(spine_minor_left)
                .From("hunter.minor_physdmg_r5_bridge")
                .Slot(SlotAnchor.Spine, -4);

            // The (string) cast converts the node handle to its id so it can be passed alongside a
            // cross-sector id in a single From call.
            ring4.Minor(MinorEffects.Hp, out var ring4_hp_right)
                .From((string)spine_minor_right, "bulwark.minor_armor_bulwark_left_gate")
                .Slot(SlotAnchor.SectorEnd, 0);

            ring5.Mid("inner_mid_left", out var inner_mid_left)
                .From(seafarer)
                .Slot(SlotAnchor.Spine, -2)
                .Effect(new SectorAmplifierEffect("hp_pct"));

            ring5.Mid("inner_mid_right", out var inner_mid_right)
                .From(seafarer)
                .Slot(SlotAnchor.Spine, +2)
                .Effect(new SectorAmplifierEffect("carry_weight_pct"));

            ring5.Minor(MinorEffects.Hp, out var ring5_hp_left)
                .From(ring4_carry_left)
                .Slot(SlotAnchor.Spine, -4);

            ring5.Minor(MinorEffects.CarryWeight, out var ring5_carry_right)
                .From(ring4_hp_right)
                .Slot(SlotAnchor.Spine, +4);

            ring6.Add("battle_march", out var battle_march)
                .From(ring5_hp_left)
                .From(inner_mid_left)
                .Slot(SlotAnchor.Spine, -4)
                .Rank(3)
                .Effect(new PercentStatEffect("warcaller_battle_march_pct", 0.05f, 0f))
                .Effect(new PercentStatEffect("warcaller_battle_march_stamina_pct", -0.05f, 0f));

            ring6.Add("chain_lightning", out var chain_lightning)
                .From(ring5_carry_right)
                .From(inner_mid_right)
                .Slot(SlotAnchor.Spine, +4)
                .Rank(3)
                .Effect(new FlagEffect("warcaller_chain_lightning", 1))
                .Effect(new PercentStatEffect("warcaller_chain_lightning_armor_pct", 0.15f, 0.05f));

            ring7.Minor(MinorEffects.CarryWeight, out var ring7_carry_left)
                .From(battle_march)
                .Slot(SlotAnchor.Spine, -4);

            ring7.Minor(MinorEffects.Hp, out var ring7_hp_right)
                .From(chain_lightning)
                .Slot(SlotAnchor.Spine, +4);

            ring7.Minor(MinorEffects.CarryWeight, out var ring7_carry_right)
                .From(chain_lightning)
                .Slot(SlotAnchor.Spine, +6);

            // These two minors name their parent spine_mid_r7 by string because it is declared
            // further down, on ring 8.
            ring7.Minor(MinorEffects.Hp, "minor_hp_lifeline_left")
                .From("spine_mid_r7")
                .Slot(SlotAnchor.Spine, -2);

            ring7.Minor(MinorEffects.CarryWeight, "minor_carry_lifeline_right")
                .From("spine_mid_r7")
                .Slot(SlotAnchor.Spine, +2);

            // Its cycle flag key is what DivineFavorCyclePatch checks through HasTalent, and
            // warcaller_divine_favor_pct sets the cooldown reduction applied in DivineFavorPatch.
            ring6.Add("divine_favor", out var divine_favor)
                .From("minor_hp_lifeline_left")
                .From("minor_carry_lifeline_right")
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new PercentStatEffect("warcaller_divine_favor_pct", 0.05f, 0.1f))
                .Effect(new FlagEffect("warcaller_divine_favor_cycle", 3));

            ring7.Add("lifeline", out var lifeline)
                .From(divine_favor)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new FlagEffect("warcaller_lifeline", 1))
                .Effect(new PercentStatEffect("warcaller_lifeline_heal_pct", 0.04f, -0.02f));

            ring8.Mid("spine_mid_r7", out var spine_mid_r7)
                .From(lifeline)
                .Slot(SlotAnchor.Spine, 0)
                .Effect(new SectorAmplifierEffect("carry_weight_pct"));

            ring8.Minor(MinorEffects.Hp, out var ring8_hp_left)
                .From(ring7_carry_left)
                .Slot(SlotAnchor.Spine, -2);

            ring8.Minor(MinorEffects.CarryWeight, out var ring8_carry_right)
                .From(ring7_hp_right)
                .Slot(SlotAnchor.Spine, +2);

            ring8.Minor(MinorEffects.CarryWeight, out var ring8_carry_left)
                .From(ring7_carry_left)
                .Slot(SlotAnchor.Spine, -4);

            ring8.Minor(MinorEffects.CarryWeight, out var ring8_carry_right_outer)
                .From(ring7_hp_right)
                .Slot(SlotAnchor.Spine, +4);

            ring9.Add("frost_emperor", out var frost_emperor)
                .From(ring8_carry_left)
                .Slot(SlotAnchor.Spine, -2)
                .Rank(3)
                .Effect(new PercentStatEffect("warcaller_frost_emperor_slow_pct", 0.1f, 0f));

            // warcaller_necromancer_chance matches the ZDO float name that RaiseDeadPatch reads
            // for its raise roll.
            ring9.Add("necromancer", out var necromancer)
                .From(ring8_carry_right_outer)
                .Slot(SlotAnchor.Spine, 2)
                .Rank(3)
                .Effect(new PercentStatEffect("warcaller_necromancer_chance", 0.05f, 0f));

            ring9.Mid("outer_mid", out var outer_mid)
                .From(ring8_hp_left)
                .From(ring8_carry_right)
                .From(spine_mid_r7)
                .Slot(SlotAnchor.Spine, 0)
                .Effect(new SectorAmplifierEffect("hp_pct"));

            ring8.Add("storm_lord", out var storm_lord)
                .From(ring7_carry_right)
                .Slot(SlotAnchor.Spine, +6)
                .Rank(3)
                .Effect(new FlagEffect("warcaller_storm_lord", 1))
                .Effect(new PercentStatEffect("warcaller_storm_lord_damage_pct", 0.1f, 0f));

            ring7.Add("demoralize", out var demoralize)
                .From(battle_march)
                .Slot(SlotAnchor.Spine, -6)
                .Rank(3)
                .Effect(new FlagEffect("warcaller_demoralize", 1))
                .Effect(new PercentStatEffect("warcaller_demoralize_damage_pct", 0.05f, 0f));

            // Unnamed (null id) Hp minor placed at the sector end, linking ring5_carry_right to a
            // bulwark-sector node.
            ring6.Minor(MinorEffects.Hp, (string)null)
                .From((string)ring5_carry_right, "bulwark.minor_adrenaline_outer_offset_left")
                .Slot(SlotAnchor.SectorEnd, 0);

            // Ring 10 node linked from both frost_emperor and necromancer.
            ring10.Add("banner_bearer", out var banner_bearer)
                .From(frost_emperor)
                .From(necromancer)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new FlagEffect("warcaller_banner_bearer", 1))
                .Effect(new PercentStatEffect("warcaller_banner_bearer_amplify_pct", 0.15f, 0.05f));

            // Runs after every node of the sector has been declared above.
            bucket.RegisterAll();
        }
    }
}
