/*
 * Builds the Hunter main talent wheel as a graph of nodes laid out on eleven rings. Each node
 * links to its prerequisites with From and has an anchored slot offset. Its effects write the stat
 * keys and flags that the Hunter Harmony patches read, such as the Hawk Eye, Deadeye, double- and
 * triple-shot keys. Each node is captured through an out variable, so a node must be declared
 * before any node that lists it in From. RegisterAll runs last, once the whole wheel is described.
 */
using Core;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter
{
    public static class HunterTalents
    {
        public static void Register() => BuildHunter();

        private static void BuildHunter()
        {
            var main = TalentBucket.ForSector("hunter", "main_wheel");
            // Sets rank 1 and Keystone tier as the bucket defaults. Nodes that call Rank(3) set
            // their own rank.
            main.DefaultRank(1).DefaultTier(NodeTier.Keystone);

            var r1 = main.Ring(1);
            var r2 = main.Ring(2);
            var r3 = main.Ring(3);
            var r4 = main.Ring(4);
            var r5 = main.Ring(5);
            var r6 = main.Ring(6);
            var r7 = main.Ring(7);
            var r8 = main.Ring(8);
            var r9 = main.Ring(9);
            var r10 = main.Ring(10);
            var r11 = main.Ring(11);

            // The first Stamina minor is the single root of the wheel. Every other node is reached
            // from it through From chains.
            r1.Minor(MinorEffects.Stamina, out var stam1)
                .Slot(SlotAnchor.Spine, 0);

            r2.Add("trailrunner", out var trailrunner)
                .From(stam1)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new PercentStatEffect("passive_run_stamina_drain", -0.05f));

            r3.Minor(MinorEffects.Stamina, out var stamin)
                .From(trailrunner)
                .Slot(SlotAnchor.Spine, -1);
            r3.Minor(MinorEffects.PhysDamage, out var physdmg)
                .From(trailrunner)
                .Slot(SlotAnchor.Spine, 1);

            // This node also links to a node in another sector, named by string, so that sector's
            // path can enter the Hunter wheel here.
            r4.Minor(MinorEffects.Stamina, out var stamin2)
                .From(stamin)
                .From("valkyrie.weapon_swap")
                .Slot(SlotAnchor.Spine, -2);
            r4.Minor(MinorEffects.PhysDamage, out var physdmg2)
                .From(physdmg)
                .Slot(SlotAnchor.Spine, 2);

            // Hawk Eye is reached from both the ring 4 Stamina and PhysDamage minors. Its flag and
            // its two keys feed HunterHawkEyePatch and the distance damage patches. The negative
            // zoom value is negated there into degrees of zoom.
            r4.Add("hawk_eye", out var hawkEye)
                .From(stamin2, physdmg2)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new FlagEffect("hunter_hawk_eye"))
                .Effect(new PercentStatEffect("hunter_hawk_eye_distance_damage_pct", 0.1f))
                .Effect(new FlatStatEffect("hunter_hawk_eye_zoom_fov", 0f, -30f));

            // This minor is given an explicit id rather than the one the overload without an id
            // would produce.
            r5.Minor(MinorEffects.PhysDamage, "minor_physdmg_r5_bridge", out var physdmg3)
                .From(physdmg2)
                .Slot(SlotAnchor.SectorEnd, -1);

            r6.Minor(MinorEffects.PhysDamage, out var physdmg4)
                .From(physdmg3)
                .Slot(SlotAnchor.SectorEnd, -1);
            r7.Minor(MinorEffects.Stamina, out var stamin3)
                .From(physdmg4)
                .Slot(SlotAnchor.SectorEnd, -1);

            // The hunter_explosive_shot id is checked with HasTalent by the explosive-shot patch.
            // The damage key scales the explosion's Aoe.
            r8.Add("explosive_shot", out var explosiveShot)
                .From(stamin3)
                .Slot(SlotAnchor.SectorEnd, -1)
                .Rank(3)
                .Effect(new FlagEffect("hunter_explosive_shot"))
                .Effect(new PercentStatEffect("hunter_explosive_shot_damage_pct", 0.15f, 0.05f));

            r6.Mid("hunter_mid_r7_bridge", out var amp7_r6)
                .From(physdmg3)
                .Slot(SlotAnchor.SectorEnd, -3)
                .Effect(new SectorAmplifierEffect("phys_dmg_pct"));

            // The left and right mids sit at mirrored Spine offsets, −1 and 1. Quiver Economy and
            // Steady Aim each branch from one of them.
            r5.Mid("hunter_mid_left", out var amp1)
                .From(stamin2)
                .Slot(SlotAnchor.Spine, -1)
                .Effect(new SectorAmplifierEffect("stamina_pct"));

            r5.Mid("hunter_mid_right", out var amp7)
                .From(physdmg2)
                .Slot(SlotAnchor.Spine, 1)
                .Effect(new SectorAmplifierEffect("phys_dmg_pct"));

            r6.Add("quiver_economy", out var quiverEconomy)
                .From(amp7)
                .Slot(SlotAnchor.Spine, 1)
                .Rank(3)
                .Effect(new PercentStatEffect("quiver_economy_chance", 0.15f, -0.05f));

            r6.Add("steady_aim", out var steadyAim)
                .From(amp1)
                .Slot(SlotAnchor.Spine, -1)
                .Rank(3)
                .Effect(new PercentStatEffect("projectile_velocity_pct", 0.1f));

            r6.Minor(MinorEffects.PhysDamage, out var physdmgLeft6)
                .From(amp1)
                .Slot(SlotAnchor.Spine, -3);

            r7.Mid("hunter_mid_hit_and_run", out var amp3)
                .From(physdmgLeft6)
                .Slot(SlotAnchor.Spine, -4)
                .Effect(new SectorAmplifierEffect("stamina_pct"));

            r8.Add("hit_and_run", out var hitAndRun)
                .From(amp3)
                .Slot(SlotAnchor.Spine, -4)
                .Rank(3)
                .Effect(new PercentStatEffect("hunter_after_attack_move_speed_pct", 0.1f, 0.05f));

            r7.Minor(MinorEffects.PhysDamage, out var physdmgLeft7)
                .From(steadyAim)
                .Slot(SlotAnchor.Spine, -1);
            r7.Minor(MinorEffects.Stamina, out var staminRight7)
                .From(quiverEconomy)
                .Slot(SlotAnchor.Spine, 1);
            r7.Minor(MinorEffects.Stamina, out var staminLeft7)
                .From(steadyAim)
                .Slot(SlotAnchor.Spine, -2);
            r7.Minor(MinorEffects.PhysDamage, out var physdmgRight7)
                .From(quiverEconomy)
                .Slot(SlotAnchor.Spine, 2);

            r8.Mid("hunter_converge_mid", out var amp4)
                .From(physdmgLeft7, staminRight7)
                .Slot(SlotAnchor.Spine, 0)
                .Effect(new SectorAmplifierEffect("stamina_pct"));

            // The quickshot flag is what HunterQuickshotPatch checks before it forces a bow
            // release.
            r8.Add("quickshot", out var quickshot)
                .From(physdmgRight7)
                .Slot(SlotAnchor.Spine, 2)
                .Rank(3)
                .Effect(new FlagEffect("quickshot"))
                .Effect(new PercentStatEffect("quickshot_draw_stamina_pct", -0.1f));

            r8.Add("heavy_draw", out var pullForward)
                .From(staminLeft7)
                .Slot(SlotAnchor.Spine, -2)
                .Rank(3)
                .Effect(new FlatStatEffect("hunter_knockback_flat", 30f));

            // This Stamina minor joins the SectorEnd branch and the quickshot branch, so either
            // route can reach it.
            r7.Minor(MinorEffects.Stamina, out var stamin6)
                .From(amp7_r6, quickshot)
                .Slot(SlotAnchor.SectorEnd, -3);

            r9.Minor(MinorEffects.PhysDamage, out var physdmg7)
                .From(hitAndRun)
                .Slot(SlotAnchor.Spine, -4);
            r9.Minor(MinorEffects.Stamina, out var stamin7)
                .From(pullForward)
                .Slot(SlotAnchor.Spine, -2);

            // Deadeye needs both ring 9 minors. Its duration and armor-penetration keys are read
            // by HunterDeadeyePatch.
            r10.Add("deadeye", out var deadeye)
                .From(physdmg7, stamin7)
                .Slot(SlotAnchor.Spine, -2)
                .Rank(3)
                .Effect(new PercentStatEffect("hunter_power_draw_duration_pct", 0.15f, 0.05f))
                .Effect(new PercentStatEffect("hunter_power_draw_damage_pct", 0.15f, 0.05f))
                .Effect(new PercentStatEffect("hunter_deadeye_armor_pen_pct", 0.15f, 0.05f));

            // Both keys must be positive in the double-shot patch before an extra projectile can
            // spawn.
            r9.Add("double_shot", out var doubleShot)
                .From(amp4)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new PercentStatEffect("hunter_double_shot_chance", 0.15f, 0.05f))
                .Effect(new PercentStatEffect("hunter_double_shot_damage_pct", 0.1f, 0.1f));

            r10.Minor(MinorEffects.Stamina, out var stamin8)
                .From(doubleShot)
                .Slot(SlotAnchor.Spine, 0);

            // Triple shot sits two rings beyond double shot on the same Spine slot. In the patch,
            // its roll only happens after a double shot succeeds.
            r11.Add("triple_shot", out var tripleShot)
                .From(stamin8)
                .Slot(SlotAnchor.Spine, 0)
                .Rank(3)
                .Effect(new PercentStatEffect("hunter_triple_shot_chance", 0.15f, 0.05f))
                .Effect(new PercentStatEffect("hunter_triple_shot_damage_pct", 0.1f, 0.1f));

            // RegisterAll runs after every node and link above has been declared.
            main.RegisterAll();
        }
    }
}
