/*
 * Builds the Valkyrie sector of the main talent wheel as twelve rings of nodes. Each node is wired
 * to its parents with From and placed by a slot anchor and offset, then all are registered in one
 * call. Keystones set flags and scaled stats that other Valkyrie code reads from the talent cache.
 * Minors reuse the MinorEffects presets, and mid nodes amplify a sector stat. Each node must be
 * created after the nodes it names in From, because it needs their out variables.
 */
using Core;
using Talents.Shared;

namespace Talents.Valkyrie
{
    public static class ValkyrieTalents
    {
        public static void Register()
        {
            BuildValkyrie();
        }

        private static void BuildValkyrie()
        {
            var valkyrie = TalentBucket.ForSector("valkyrie", "main_wheel");
            // Sets the sector's default rank of 1 and keystone tier before any node is added. Most
            // keystones below override the rank with Rank(3).
            valkyrie.DefaultRank(1).DefaultTier(NodeTier.Keystone);

            var r1 = valkyrie.Ring(1);
            var r2 = valkyrie.Ring(2);
            var r3 = valkyrie.Ring(3);
            var r4 = valkyrie.Ring(4);
            var r5 = valkyrie.Ring(5);
            var r6 = valkyrie.Ring(6);
            var r7 = valkyrie.Ring(7);
            var r8 = valkyrie.Ring(8);
            var r9 = valkyrie.Ring(9);
            var r10 = valkyrie.Ring(10);
            var r11 = valkyrie.Ring(11);
            var r12 = valkyrie.Ring(12);

            // ── Ring 1 ──
            r1.Minor(MinorEffects.Stamina, out var valkStam).Slot(SlotAnchor.Spine, 0);

            // ── Ring 2 ──
            r2.Add("silent_stride", out var valkSilentStride)
                .From(valkStam).Slot(SlotAnchor.Spine, 0).Rank(3)
                .Effect(new PercentStatEffect("valkyrie_sneak_move_speed_pct", 0.20f));

            // ── Ring 3 ──
            r3.Minor(MinorEffects.Stamina, out var valkStam2)
                .From(valkSilentStride).Slot(SlotAnchor.Spine, 0);
            // The adrenaline minor leads into the left mid node, and the second stamina minor
            // leads to weapon_swap and the right mid node.
            r3.Minor(MinorEffects.Adrenaline, out var valkAdren2)
                .From(valkStam2).Slot(SlotAnchor.Spine, -2);
            r3.Minor(MinorEffects.Stamina, out var valkStam3)
                .From(valkStam2).Slot(SlotAnchor.Spine, 2);

            // ── Ring 4 ──
            r4.Add("lethal_patience", out var valkLethalPatience)
                .From(valkStam2).Slot(SlotAnchor.Spine, 0).Rank(3)
                .Effect(new FlatStatEffect("valkyrie_lethal_patience_cap_sec", -2f, 12f))
                .Effect(new PercentStatEffect("valkyrie_lethal_patience_damage_pct", 0.10f, 0.20f));
            // weapon_swap sets the flag ValkyrieWeaponSwapPatch checks before granting its status
            // effect. It hangs off the ring-3 stamina minor at the sector end instead of the
            // spine.
            r4.Add("weapon_swap", out var valkWeaponSwap)
                .From(valkStam3).Slot(SlotAnchor.SectorEnd, 0).Rank(3)
                .Effect(new FlagEffect("valkyrie_weapon_swap"))
                .Effect(new PercentStatEffect("valkyrie_weapon_swap_stamina_per_sec", 0.10f))
                .Effect(new PercentStatEffect("valkyrie_weapon_swap_speed_pct", 0.10f));
            // Mid nodes amplify a sector stat. This left one takes adrenaline_pct, and its
            // right-hand twin below takes stamina_pct.
            r4.Mid("ambush_mid_left", out var valkMidLeft)
                .From(valkAdren2).Slot(SlotAnchor.Spine, -2)
                .Effect(new SectorAmplifierEffect("adrenaline_pct"));
            r4.Mid("ambush_mid_right", out var valkMidRight)
                .From(valkStam3).Slot(SlotAnchor.Spine, 2)
                .Effect(new SectorAmplifierEffect("stamina_pct"));

            // ── Ring 5 ──
            r5.Minor(MinorEffects.Stamina, out var valkMidStamCenter)
                .From(valkMidLeft, valkMidRight).Slot(SlotAnchor.Spine, 0);
            // Evasion branches left off the mid node and feeds the two ring-6 minors that lead to
            // battle_rhythm and the outer left mid node.
            r5.Add("evasion", out var valkEvasion)
                .From(valkMidLeft).Slot(SlotAnchor.Spine, -2).Rank(3)
                .Effect(new FlagEffect("valkyrie_evasion"))
                .Effect(new PercentStatEffect("valkyrie_evasion_dodge_refund_pct", 0.15f, 0.05f));
            // Opens the sector-end branch under weapon_swap that leads to cripple and, through two
            // more adrenaline minors, to weapon_flow.
            r5.Minor(MinorEffects.Adrenaline, out var valkMidXAdrenCenter)
                .From(valkWeaponSwap).Slot(SlotAnchor.SectorEnd, 0);

            // ── Ring 6 ──
            r6.Mid("spine_mid", out var valkMidXStamCenterBranch)
                .From(valkMidStamCenter).Slot(SlotAnchor.Spine, 0)
                .Effect(new SectorAmplifierEffect("stamina_pct"));
            // The stamina minor becomes a parent of battle_rhythm, while the adrenaline minor
            // below feeds outer_mid_left.
            r6.Minor(MinorEffects.Stamina, out var valkStamEvade)
                .From(valkEvasion).Slot(SlotAnchor.Spine, -2);
            r6.Minor(MinorEffects.Adrenaline, out var valkAdrenEvade)
                .From(valkEvasion).Slot(SlotAnchor.Spine, -4);
            // shadow_dash sits right of the spine and leads both to feint and to the adrenaline
            // minor that opens weapon_flow.
            r6.Add("shadow_dash", out var valkShadowDash)
                .From(valkMidStamCenter).Slot(SlotAnchor.Spine, 2).Rank(3)
                .Effect(new FlagEffect("valkyrie_shadow_dash"))
                .Effect(new PercentStatEffect("valkyrie_shadow_dash_speed_pct", 0.15f));
            r6.Minor(MinorEffects.Adrenaline, out var valkAdrenWs2)
                .From(valkMidXAdrenCenter).Slot(SlotAnchor.SectorEnd, -1);
            // cripple ends its branch, because no later node names it in From.
            r6.Add("cripple", out var valkCripple)
                .From(valkMidXAdrenCenter).Slot(SlotAnchor.SectorEnd, 1).Rank(3)
                .Effect(new FlagEffect("valkyrie_cripple"))
                .Effect(new PercentStatEffect("valkyrie_cripple_slow_pct", 0.05f, 0.1f));

            // ── Ring 7 ──
            r7.Add("battle_rhythm", out var valkBattleRhythm)
                .From(valkMidXStamCenterBranch, valkStamEvade).Slot(SlotAnchor.Spine, -2).Rank(3)
                .Effect(new PercentStatEffect("valkyrie_battle_rhythm_stamina_return_pct", 0.03f));
            // This spine minor connects the ring-6 mid node to the ring-8 adrenaline minor that
            // feeds fan_mid_right.
            r7.Minor(MinorEffects.Stamina, out var valkStamCenter)
                .From(valkMidXStamCenterBranch).Slot(SlotAnchor.Spine, 0);
            // feint's adrenaline child also feeds fan_mid_right, so feint opens a second route
            // toward battle_waltz.
            r7.Add("feint", out var valkFeint)
                .From(valkShadowDash).Slot(SlotAnchor.Spine, 2).Rank(3)
                .Effect(new FlagEffect("valkyrie_feint"))
                .Effect(new PercentStatEffect("valkyrie_feint_damage_pct", 0.20f));
            // Lists two parents: shadow_dash and the sector-end adrenaline minor under
            // weapon_swap.
            r7.Minor(MinorEffects.Adrenaline, out var valkAdrenWs3)
                .From(valkShadowDash, valkAdrenWs2).Slot(SlotAnchor.Spine, 4);
            // This outer mid node amplifies adrenaline_pct on the far-left evasion branch.
            r7.Mid("outer_mid_left", out var valkMidOuterL)
                .From(valkAdrenEvade).Slot(SlotAnchor.Spine, -4)
                .Effect(new SectorAmplifierEffect("adrenaline_pct"));

            // ── Ring 8 ──
            r8.Minor(MinorEffects.Adrenaline, out var valkBrAdren)
                .From(valkBattleRhythm).Slot(SlotAnchor.Spine, -2);
            r8.Minor(MinorEffects.Adrenaline, out var valkFeintAdren)
                .From(valkFeint).Slot(SlotAnchor.Spine, 2);
            // This node and battle_rhythm's adrenaline minor are both parents of the ring-9
            // stamina minor, which joins the left side before battle_waltz.
            r8.Minor(MinorEffects.Adrenaline, out var valkOuterAdren)
                .From(valkMidOuterL).Slot(SlotAnchor.Spine, -4);
            r8.Minor(MinorEffects.Adrenaline, out var valkHubMirr)
                .From(valkStamCenter).Slot(SlotAnchor.Spine, 0);
            // Knockback is a flat 50 per rank with a base of 0, so rank 3 adds 150 to the hit's
            // push force in ValkyrieWeaponFlowPatch. Stagger and armor penetration are read there
            // too, and armor penetration is clamped at zero.
            r8.Add("weapon_flow", out var valkWeaponFlow)
                .From(valkAdrenWs3).Slot(SlotAnchor.Spine, 4).Rank(3)
                .Effect(new FlagEffect("valkyrie_weapon_flow"))
                .Effect(new FlatStatEffect("valkyrie_weapon_flow_knockback", amountPerRank: 50f))
                .Effect(new PercentStatEffect("valkyrie_weapon_flow_stagger_pct", 0.25f, 0.25f))
                .Effect(new PercentStatEffect("valkyrie_weapon_flow_armor_pen_pct", 0.40f, -0.2f));

            // ── Ring 9 ──
            r9.Minor(MinorEffects.Stamina, out var valkLeftMinor)
                .From(valkBrAdren, valkOuterAdren).Slot(SlotAnchor.Spine, -2);
            // fan_mid_right and the left stamina minor are the two parents of battle_waltz.
            r9.Mid("fan_mid_right", out var valkFanMid)
                .From(valkHubMirr, valkFeintAdren).Slot(SlotAnchor.Spine, 2)
                .Effect(new SectorAmplifierEffect("adrenaline_pct"));

            // ── Ring 10 ──
            r10.Add("battle_waltz", out var valkBattleWaltz)
                .From(valkLeftMinor, valkFanMid).Slot(SlotAnchor.Spine, 0)
                .Rank(4)
                .Effect(new FlagEffect("valkyrie_battle_waltz"))
                .Effect(new PercentStatEffect("valkyrie_battle_waltz_speed_pct", 0.10f));

            // ── Ring 11 ──
            r11.Minor(MinorEffects.Stamina, out var valkStam11)
                .From(valkBattleWaltz).Slot(SlotAnchor.Spine, 0);

            // ── Ring 12 (terminal Valkyrie keystone node) ──
            r12.Add("duel_series", out var valkDuelSeries)
                .From(valkStam11).Slot(SlotAnchor.Spine, 0).Rank(3)
                .Effect(new FlagEffect("valkyrie_duel_series"))
                .Effect(new PercentStatEffect("valkyrie_duel_series_max_damage_pct", 0.25f));

            // Must stay last so every node added on all twelve rings is included when the bucket
            // registers.
            valkyrie.RegisterAll();
        }
    }
}
