/*
 * Builds the cultist sector's "main_wheel" talent graph by declaring nodes on numbered rings of
 * one TalentBucket and then registering them all at once. Named talents go in first through Add,
 * each carrying flag or percent effects. Numbered minor and mid nodes follow, each with a position
 * and the ids it links from. Links are plain id strings: local ids, the keystone names, and
 * dot-prefixed ids such as "hunter.n_4458" that tie this wheel to other sectors. All of this state
 * lives in the bucket, and RegisterAll runs only after every node has been declared.
 */
using Core;
using Talents.Shared;

namespace Talents.Cultist
{
    /// <summary>
    /// Holds no state of its own, so everything Register declares is kept in the TalentBucket
    /// created inside that call.
    /// </summary>
    public static class CultistTalents
    {
        /// <summary>
        /// Declares the whole wheel in one pass. The named talents come first, so ids like "blink"
        /// or "elemental_mastery" already exist when later From calls name them. The numbered nodes
        /// then follow in ascending ring order.
        /// </summary>
        public static void Register()
        {
            // The bucket is keyed by both the sector "cultist" and the "main_wheel" name, and
            // every Ring handle below comes from this one instance.
            TalentBucket b = TalentBucket.ForSector("cultist", "main_wheel");
            // Both defaults are set before any Add or Minor call, which lets them apply to the
            // nodes declared below. Nodes that need a different tier say so through Minor or Mid
            // rather than through these defaults.
            b.DefaultRank(1).DefaultTier(NodeTier.Keystone);
            // One handle per ring from 1 to 40, and a node's ring comes from the handle it is
            // added through. The first At argument of each node stays within about one unit of its
            // ring number. For example, ring 8 uses 7.5, ring 36 uses 35.53 to 36.469, and ring 40
            // uses 39.9.
            var r1 = b.Ring(1);
            var r2 = b.Ring(2);
            var r3 = b.Ring(3);
            var r4 = b.Ring(4);
            var r5 = b.Ring(5);
            var r6 = b.Ring(6);
            var r7 = b.Ring(7);
            var r8 = b.Ring(8);
            var r9 = b.Ring(9);
            var r10 = b.Ring(10);
            var r11 = b.Ring(11);
            var r12 = b.Ring(12);
            var r13 = b.Ring(13);
            var r14 = b.Ring(14);
            var r15 = b.Ring(15);
            var r16 = b.Ring(16);
            var r17 = b.Ring(17);
            var r18 = b.Ring(18);
            var r19 = b.Ring(19);
            var r20 = b.Ring(20);
            var r21 = b.Ring(21);
            var r22 = b.Ring(22);
            var r23 = b.Ring(23);
            var r24 = b.Ring(24);
            var r25 = b.Ring(25);
            var r26 = b.Ring(26);
            var r27 = b.Ring(27);
            var r28 = b.Ring(28);
            var r29 = b.Ring(29);
            var r30 = b.Ring(30);
            var r31 = b.Ring(31);
            var r32 = b.Ring(32);
            var r33 = b.Ring(33);
            var r34 = b.Ring(34);
            var r35 = b.Ring(35);
            var r36 = b.Ring(36);
            var r37 = b.Ring(37);
            var r38 = b.Ring(38);
            var r39 = b.Ring(39);
            var r40 = b.Ring(40);

            // Anchored to the spine slot at offset 0 rather than given coordinates. Spine nodes
            // elsewhere either use this same Slot call or an At whose second argument is 0f. Its
            // id "blink" is named later by n_4310, n_4307 and n_4389.
            r24.Add("blink", out TalentRef blink).Slot(SlotAnchor.Spine, 0)
                .Effect(new FlagEffect("cultist_blink", 1));

            // Carries one flag plus four mastery percentages, each with its own value. It has no
            // From of its own and is joined to the graph through n_4284 on ring 15 and n_4308 on
            // ring 19, which both name it.
            r17.Add("elemental_mastery", out TalentRef elementalMastery).Slot(SlotAnchor.Spine, 0)
                .Effect(new FlagEffect("cultist_elemental_mastery", 1))
                .Effect(new PercentStatEffect("cultist_mastery_shatter_pct", 0.3f))
                .Effect(new PercentStatEffect("cultist_mastery_corrosion_pct", 0.3f))
                .Effect(new PercentStatEffect("cultist_mastery_discharge_pct", 0.6f))
                .Effect(new PercentStatEffect("cultist_mastery_incinerate_pct", 0.1f));

            // Sits on the negative side of the wheel at (32.4, -6.48). Its mirror spellguard is at
            // (32.4, 6.48), and each is named once by a ring-31 node on its own side.
            r32.Add("elemental_reactions", out TalentRef reactionsBurst).At(32.4f, -6.48f)
                .Effect(new PercentStatEffect("cultist_reactions_burst_pct", 1.00f));

            // Mirrors blood_pact at the same first coordinate with the opposite sign (±19.902). It
            // is named by n_4314 on ring 20.
            r21.Add("soul_harvest", out TalentRef soulHarvest).At(21.4f, -19.902f)
                .Effect(new PercentStatEffect("cultist_soul_harvest_eitr_pct", 0.04f));

            // The stat value here is scaled per point of armor, going by its key, and is the
            // smallest value in the file at 0.005f.
            r32.Add("spellguard", out TalentRef spellguard).At(32.4f, 6.48f)
                .Effect(new PercentStatEffect("cultist_spellguard_eitr_regen_per_armor", 0.005f));

            // Adds two effects, a cost percentage and a heal percentage. Its node sits on the
            // positive side, where every mid node uses BloodMagicHealthCost.
            r21.Add("blood_pact", out TalentRef bloodPact).At(21.4f, 19.902f)
                .Effect(new PercentStatEffect("cultist_blood_pact_cost_pct", 1.00f))
                .Effect(new PercentStatEffect("cultist_blood_pact_heal_pct", 0.20f));
            // Mirrors nimble_hands at (34.4, ±28.896). It is named by n_4438, the
            // BloodMagicHealthCost mid on ring 35.
            r34.Add("horde", out TalentRef horde).At(34.4f, 28.896f)
                .Effect(new FlagEffect("cultist_horde", 1))
                .Effect(new PercentStatEffect("cultist_horde_move_speed_pct", 0.25f))
                .Effect(new PercentStatEffect("cultist_horde_attack_speed_pct", 0.4f));

            // The flag and the cooldown percentage are separate effects on one node. n_4359 on
            // ring 35 names it as a second link next to n_4358.
            r34.Add("nimble_hands", out TalentRef nimbleHands).At(34.4f, -28.896f)
                .Effect(new FlagEffect("cultist_nimble_hands", 1))
                .Effect(new PercentStatEffect("cultist_nimble_hands_cooldown_pct", 0.5f));

            // The only named talent here whose percent stat key lacks the "cultist_" prefix
            // ("elemental_dmg_pct"). It is named by n_4362, the last SpellEitrCost mid, together
            // with two local nodes.
            r39.Add("eitr_arsenal", out TalentRef eitrArsenal).At(39.4f, -33.096f)
                .Effect(new FlagEffect("cultist_eitr_arsenal", 1))
                .Effect(new PercentStatEffect("elemental_dmg_pct", 0.2f));

            // Mirrors eitr_arsenal at (39.4, ±33.096) and is named by n_4441, the last
            // BloodMagicHealthCost mid.
            r39.Add("cleansing_aura", out TalentRef cleansingAura).At(39.4f, 33.096f)
                .Effect(new PercentStatEffect("cultist_cleansing_aura_duration_cut_pct", 0.5f));

            // Placed with At(39.9f, 0f) instead of a spine Slot, yet the zero second coordinate
            // keeps it on the same line as the spine nodes. n_4311 on ring 38 links it back to
            // n_4301.
            r40.Add("chain_blink", out TalentRef chainBlink).At(39.9f, 0f)
                .Effect(new FlagEffect("cultist_chain_blink", 1))
                .Effect(new PercentStatEffect("cultist_chain_blink_nova_pct", 1.00f));

            // The root of the spine chain: it has no From, and each later spine node names the one
            // before it. The chain runs n_4277 → n_4278 → n_4279 → n_4280 → … → n_4284.
            r1.Minor(MinorEffects.ElementalDamage, "n_4277").At(1.25f, 0f);
            // Uses the spine slot instead of coordinates. Its From names the ring-1 node declared
            // on the line above.
            r3.Minor(MinorEffects.ElementalDamage, "n_4278").Slot(SlotAnchor.Spine, 0).From("n_4277");
            r5.Minor(MinorEffects.ElementalDamage, "n_4279").At(5.2f, 0f).From("n_4278");
            // Has no From. It joins the graph only because n_4369 on the next lines names it, and
            // several other nodes without From (n_4342, n_4355, n_4367, n_4348 and their mirrors)
            // are joined the same way.
            r7.Minor(MinorEffects.Eitr, "n_4448").At(7.264f, 7.32f);
            // The second id carries a "hunter." prefix, which links this node to an id outside the
            // local numbering. The matching positive-side node n_4369 links to the local n_4448
            // instead.
            r7.Minor(MinorEffects.Eitr, "n_4285").At(7.4f, -3.256f).From("n_4279", "hunter.n_4458");
            r7.Minor(MinorEffects.ElementalDamage, "n_4369").At(7.4f, 3.256f).From("n_4279", "n_4448");
            r8.Minor(MinorEffects.ElementalDamage, "n_4280").At(7.5f, 0f).From("n_4279");
            r10.Mid(MidTypes.EitrRegen, "n_4286").At(9.6f, -4.032f).From("n_4285");
            r10.Mid(MidTypes.EitrRegen, "n_4370").At(9.6f, 4.032f).From("n_4369");
            r10.Mid(MidTypes.EitrRegen, "n_4281").Slot(SlotAnchor.Spine, 0).From("n_4280");
            // Another cross-sector link. Here "hunter.n_4427" is distinct from the local id n_4427
            // declared on ring 36, so the prefix is what tells them apart.
            r12.Mid(MidTypes.EitrRegen, "n_4287").At(12f, -5.76f).From("n_4286", "hunter.n_4427");
            r12.Minor(MinorEffects.ElementalDamage, "n_4282").Slot(SlotAnchor.Spine, 0).From("n_4281");
            r12.Mid(MidTypes.EitrRegen, "n_4371").At(12f, 5.76f).From("n_4370");
            r14.Minor(MinorEffects.ElementalDamage, "n_4318").At(13.643f, -4.282f).From("n_4287");
            r14.Minor(MinorEffects.Eitr, "n_4397").At(13.643f, 4.282f).From("n_4371");
            r14.Minor(MinorEffects.Eitr, "n_4289").At(13.743f, -7.681f).From("n_4287");
            r14.Minor(MinorEffects.ElementalDamage, "n_4373").At(13.743f, 7.681f).From("n_4371");
            r14.Minor(MinorEffects.ElementalDamage, "n_4283").At(13.8f, 0f).From("n_4282");
            r14.Minor(MinorEffects.Eitr, "n_4449").At(13.876f, 13.855f).From("n_4373");
            r15.Minor(MinorEffects.Eitr, "n_4320").At(14.639f, -7.142f).From("n_4318");
            r15.Minor(MinorEffects.ElementalDamage, "n_4399").At(14.639f, 7.142f).From("n_4397");
            r15.Minor(MinorEffects.ElementalDamage, "n_4319").At(14.894f, -2.805f).From("n_4318");
            r15.Minor(MinorEffects.Eitr, "n_4398").At(14.894f, 2.805f).From("n_4397");
            // Joins the spine chain to elemental_mastery on ring 17. That makes it the point where
            // the numbered spine meets the first named talent.
            r15.Minor(MinorEffects.ElementalDamage, "n_4284").At(15.4f, 0f).From("n_4283", "elemental_mastery");
            r16.Mid(MidTypes.EitrRegen, "n_4288").At(15.5f, -9.61f).From("n_4289");
            r16.Mid(MidTypes.EitrRegen, "n_4372").At(15.5f, 9.61f).From("n_4373");
            // Mid is given a MinorEffects value here rather than a MidTypes value, and this node
            // takes two links, one from each ring-15 branch on its side.
            r16.Mid(MinorEffects.ElementalDamage, "n_4321").At(15.924f, -5.705f).From("n_4320", "n_4319");
            r16.Mid(MinorEffects.ElementalDamage, "n_4400").At(15.924f, 5.705f).From("n_4399", "n_4398");
            r17.Minor(MinorEffects.ElementalDamage, "n_4313").At(16.917f, -13.06f).From("n_4288");
            r17.Minor(MinorEffects.Eitr, "n_4392").At(16.917f, 13.06f).From("n_4372");
            r17.Minor(MinorEffects.ElementalDamage, "n_4323").At(17.036f, -8.633f).From("n_4321");
            r17.Minor(MinorEffects.Eitr, "n_4402").At(17.036f, 8.633f).From("n_4400");
            r17.Mid(MidTypes.EitrRegen, "n_4324").At(17.116f, -6.448f).From("n_4323");
            r17.Mid(MidTypes.EitrRegen, "n_4403").At(17.116f, 6.448f).From("n_4402");
            r17.Minor(MinorEffects.Eitr, "n_4322").At(17.255f, -4.284f).From("n_4321", "n_4324");
            r17.Minor(MinorEffects.ElementalDamage, "n_4401").At(17.255f, 4.284f).From("n_4400", "n_4403");
            r18.Mid(MidTypes.EitrRegen, "n_4291").At(17.744f, -12.201f).From("n_4288");
            r18.Mid(MidTypes.EitrRegen, "n_4375").At(17.744f, 12.201f).From("n_4372");
            r18.Mid(MidTypes.EitrRegen, "n_4312").At(18.4f, -16.56f).From("n_4313");
            r18.Mid(MidTypes.EitrRegen, "n_4391").At(18.4f, 16.56f).From("n_4392");
            // Starts a second spine run from elemental_mastery: n_4308 → n_4304 → n_4310. At
            // n_4304 it also forks into the mirrored pair n_4306 and n_4388.
            r19.Minor(MinorEffects.ElementalDamage, "n_4308").At(18.7f, 0f).From("elemental_mastery");
            r19.Minor(MinorEffects.ElementalDamage, "n_4325").At(18.83f, -11.108f).From("n_4291");
            r19.Minor(MinorEffects.Eitr, "n_4404").At(18.83f, 11.108f).From("n_4375");
            // From here outward, mid nodes on the negative side use SpellEitrCost and their
            // mirrors on the positive side use BloodMagicHealthCost. Here that is n_4290 at
            // -13.791 against n_4374 at 13.791.
            r19.Mid(MidTypes.SpellEitrCost, "n_4290").At(19.123f, -13.791f).From("n_4291");
            r19.Mid(MidTypes.BloodMagicHealthCost, "n_4374").At(19.123f, 13.791f).From("n_4375");
            // Links both a numbered node and the soul_harvest talent. Its mirror n_4393 does the
            // same with blood_pact.
            r20.Minor(MinorEffects.ElementalDamage, "n_4314").At(19.9f, -18.231f).From("n_4312", "soul_harvest");
            r20.Minor(MinorEffects.Eitr, "n_4393").At(19.9f, 18.231f).From("n_4391", "blood_pact");
            r20.Minor(MinorEffects.ElementalDamage, "n_4326").At(19.92f, -8.699f).From("n_4325");
            r20.Minor(MinorEffects.Eitr, "n_4405").At(19.92f, 8.699f).From("n_4404");
            r20.Minor(MinorEffects.ElementalDamage, "n_4304").At(20.4f, 0f).From("n_4308");
            r20.Minor(MinorEffects.Eitr, "n_4330").At(20.47f, -13.284f).From("n_4325");
            r20.Minor(MinorEffects.ElementalDamage, "n_4409").At(20.47f, 13.284f).From("n_4404");
            r21.Minor(MinorEffects.Eitr, "n_4293").At(20.52f, -15.1f).From("n_4290");
            r21.Minor(MinorEffects.ElementalDamage, "n_4377").At(20.52f, 15.1f).From("n_4374");
            r21.Mid(MidTypes.SpellEitrCost, "n_4331").At(20.846f, -10.916f).From("n_4325");
            r21.Mid(MidTypes.BloodMagicHealthCost, "n_4410").At(20.846f, 10.916f).From("n_4404");
            r21.Minor(MinorEffects.Eitr, "n_4306").At(20.966f, -2.838f).From("n_4304");
            r21.Minor(MinorEffects.ElementalDamage, "n_4388").At(20.966f, 2.838f).From("n_4304");
            r21.Minor(MinorEffects.ElementalDamage, "n_4327").At(21.285f, -8.581f).From("n_4326");
            r21.Minor(MinorEffects.ElementalDamage, "n_4406").At(21.285f, 8.581f).From("n_4405");
            r22.Minor(MinorEffects.ElementalDamage, "n_4305").At(21.605f, -5.685f).From("n_4306");
            r22.Minor(MinorEffects.ElementalDamage, "n_4387").At(21.605f, 5.685f).From("n_4388");
            r22.Minor(MinorEffects.ElementalDamage, "n_4329").At(21.801f, -13.148f).From("n_4330");
            r22.Minor(MinorEffects.ElementalDamage, "n_4408").At(21.801f, 13.148f).From("n_4409");
            r22.Minor(MinorEffects.Eitr, "n_4456").At(21.926f, -16.225f).From("n_4293");
            r22.Minor(MinorEffects.ElementalDamage, "n_4455").At(21.926f, 16.225f).From("n_4377");
            // The spine run from n_4304 reaches blink here, and blink also feeds n_4307 and n_4389
            // on ring 24.
            r22.Minor(MinorEffects.ElementalDamage, "n_4310").At(22.2f, 0f).From("n_4304", "blink");
            r23.Mid(MinorEffects.ElementalDamage, "n_4328").At(22.877f, -10.732f).From("n_4327", "n_4329");
            r23.Mid(MinorEffects.ElementalDamage, "n_4407").At(22.877f, 10.732f).From("n_4406", "n_4408");
            r23.Minor(MinorEffects.Eitr, "n_4294").At(23.333f, -17.267f).From("n_4456");
            r23.Minor(MinorEffects.ElementalDamage, "n_4378").At(23.333f, 17.267f).From("n_4455");
            // Mirrored pairs often swap their minor effect: this Eitr node at -8.051 faces the
            // ElementalDamage node n_4389 at 8.051. Some pairs, such as n_4342 and n_4421, keep
            // the same effect on both sides.
            r24.Minor(MinorEffects.Eitr, "n_4307").At(24.268f, -8.051f).From("n_4305", "blink");
            r24.Minor(MinorEffects.ElementalDamage, "n_4389").At(24.268f, 8.051f).From("n_4387", "blink");
            r24.Mid(MidTypes.SpellEitrCost, "n_4332").At(24.397f, -20.077f).From("n_4294");
            r24.Mid(MidTypes.BloodMagicHealthCost, "n_4411").At(24.397f, 20.077f).From("n_4378");
            r25.Minor(MinorEffects.ElementalDamage, "n_4309").At(24.531f, -13.22f).From("n_4307");
            r25.Minor(MinorEffects.Eitr, "n_4390").At(24.531f, 13.22f).From("n_4389");
            r25.Minor(MinorEffects.Eitr, "n_4292").At(25f, -18.5f).From("n_4294", "n_4309");
            r25.Minor(MinorEffects.ElementalDamage, "n_4376").At(25f, 18.5f).From("n_4378", "n_4390");
            r26.Minor(MinorEffects.ElementalDamage, "n_4333").At(25.514f, -22.866f).From("n_4332");
            r26.Minor(MinorEffects.Eitr, "n_4412").At(25.514f, 22.866f).From("n_4411");
            r26.Minor(MinorEffects.ElementalDamage, "n_4337").At(26.047f, -12.503f).From("n_4309");
            r26.Minor(MinorEffects.Eitr, "n_4416").At(26.047f, 12.503f).From("n_4390");
            r27.Minor(MinorEffects.Eitr, "n_4296").At(26.632f, -18.527f).From("n_4292");
            r27.Minor(MinorEffects.ElementalDamage, "n_4380").At(26.632f, 18.527f).From("n_4376");
            // Links the cross-sector id "hunter.n_4414", while its mirror n_4413 links only the
            // local n_4412. The local n_4414 appears on the next ring as a separate node.
            r27.Mid(MidTypes.SpellEitrCost, "n_4334").At(26.847f, -23.498f).From("n_4333", "hunter.n_4414");
            r27.Mid(MidTypes.BloodMagicHealthCost, "n_4413").At(26.847f, 23.498f).From("n_4412");
            r27.Minor(MinorEffects.ElementalDamage, "n_4451").At(26.966f, -9.529f).From("n_4337");
            r27.Minor(MinorEffects.Eitr, "n_4452").At(26.966f, 9.529f).From("n_4416");
            // Neither this node nor its mirror n_4421 has a From. They are reached only through
            // n_4343 and n_4341, which name them.
            r28.Minor(MinorEffects.ElementalDamage, "n_4342").At(27.768f, -14.116f);
            r28.Minor(MinorEffects.ElementalDamage, "n_4421").At(27.768f, 14.116f);
            r28.Minor(MinorEffects.ElementalDamage, "n_4335").At(28.143f, -22.348f).From("n_4334");
            r28.Minor(MinorEffects.Eitr, "n_4414").At(28.143f, 22.348f).From("n_4413");
            r28.Mid(MidTypes.SpellEitrCost, "n_4297").At(28.273f, -18.56f).From("n_4296");
            r28.Mid(MidTypes.BloodMagicHealthCost, "n_4381").At(28.273f, 18.56f).From("n_4380");
            r28.Mid(MidTypes.SpellEitrCost, "n_4343").At(28.284f, -11.696f).From("n_4342");
            r28.Mid(MidTypes.BloodMagicHealthCost, "n_4422").At(28.284f, 11.696f).From("n_4421");
            r28.Minor(MinorEffects.ElementalDamage, "n_4338").At(28.292f, -8.959f).From("n_4451");
            r28.Minor(MinorEffects.Eitr, "n_4417").At(28.292f, 8.959f).From("n_4452");
            r29.Mid(MinorEffects.ElementalDamage, "n_4341").At(28.954f, -15.856f).From("n_4342");
            r29.Mid(MinorEffects.ElementalDamage, "n_4420").At(28.954f, 15.856f).From("n_4421");
            r29.Mid(MidTypes.SpellEitrCost, "n_4336").At(29.412f, -22.802f).From("n_4335");
            r29.Mid(MidTypes.BloodMagicHealthCost, "n_4415").At(29.412f, 22.802f).From("n_4414");
            r30.Minor(MinorEffects.Eitr, "n_4295").At(29.922f, -18.598f).From("n_4297");
            r30.Minor(MinorEffects.ElementalDamage, "n_4379").At(29.922f, 18.598f).From("n_4381");
            r30.Minor(MinorEffects.Eitr, "n_4340").At(29.935f, -14.388f).From("n_4341");
            r30.Minor(MinorEffects.ElementalDamage, "n_4419").At(29.935f, 14.388f).From("n_4420");
            r30.Minor(MinorEffects.ElementalDamage, "n_4339").At(29.968f, -10.753f).From("n_4338", "n_4340");
            r30.Minor(MinorEffects.Eitr, "n_4418").At(29.968f, 10.753f).From("n_4417", "n_4419");
            r31.Minor(MinorEffects.Eitr, "n_4299").At(31.125f, -16.622f).From("n_4295");
            r31.Minor(MinorEffects.ElementalDamage, "n_4383").At(31.125f, 16.622f).From("n_4379");
            r31.Minor(MinorEffects.ElementalDamage, "n_4368").At(31.164f, -8.611f).From("n_4339", "elemental_reactions");
            r31.Minor(MinorEffects.Eitr, "n_4447").At(31.164f, 8.611f).From("n_4418", "spellguard");
            r32.Minor(MinorEffects.ElementalDamage, "n_4352").At(31.693f, -19.679f).From("n_4299");
            r32.Minor(MinorEffects.Eitr, "n_4431").At(31.693f, 19.679f).From("n_4383");
            r32.Minor(MinorEffects.Eitr, "n_4300").At(32.293f, -14.667f).From("n_4299");
            r32.Minor(MinorEffects.ElementalDamage, "n_4384").At(32.293f, 14.667f).From("n_4383");
            r33.Minor(MinorEffects.ElementalDamage, "n_4353").At(32.84f, -20.572f).From("n_4352");
            r33.Minor(MinorEffects.Eitr, "n_4432").At(32.84f, 20.572f).From("n_4431");
            r33.Minor(MinorEffects.Eitr, "n_4358").At(33.392f, -23.562f).From("n_4353");
            r33.Minor(MinorEffects.ElementalDamage, "n_4437").At(33.392f, 23.562f).From("n_4432");
            // These mids start without a From and are joined later through n_4354 and n_4433 on
            // ring 34.
            r33.Mid(MidTypes.SpellEitrCost, "n_4355").At(33.474f, -15.625f);
            r33.Mid(MidTypes.BloodMagicHealthCost, "n_4434").At(33.474f, 15.625f);
            r34.Minor(MinorEffects.Eitr, "n_4298").At(33.5f, -12.73f).From("n_4300");
            r34.Minor(MinorEffects.ElementalDamage, "n_4382").At(33.5f, 12.73f).From("n_4384");
            r34.Minor(MinorEffects.Eitr, "n_4354").At(33.545f, -18.554f).From("n_4353", "n_4355");
            r34.Minor(MinorEffects.ElementalDamage, "n_4433").At(33.545f, 18.554f).From("n_4432", "n_4434");
            r34.Minor(MinorEffects.Eitr, "n_4302").At(34.087f, -8.463f).From("n_4298");
            r34.Minor(MinorEffects.ElementalDamage, "n_4385").At(34.087f, 8.463f).From("n_4382");
            r34.Minor(MinorEffects.ElementalDamage, "n_4356").At(34.137f, -21.581f).From("n_4353");
            r34.Minor(MinorEffects.Eitr, "n_4435").At(34.137f, 21.581f).From("n_4432");
            r35.Minor(MinorEffects.ElementalDamage, "n_4316").At(34.533f, -15.515f).From("n_4298");
            r35.Minor(MinorEffects.Eitr, "n_4395").At(34.533f, 15.515f).From("n_4382");
            // Links both the local chain and the nimble_hands talent, just as n_4438 links n_4437
            // and horde.
            r35.Mid(MidTypes.SpellEitrCost, "n_4359").At(34.566f, -25.654f).From("n_4358", "nimble_hands");
            r35.Mid(MidTypes.BloodMagicHealthCost, "n_4438").At(34.566f, 25.654f).From("n_4437", "horde");
            r35.Minor(MinorEffects.Eitr, "n_4303").At(34.79f, -4.225f).From("n_4302");
            r35.Minor(MinorEffects.ElementalDamage, "n_4386").At(34.79f, 4.225f).From("n_4385");
            // Sits far out at 37.163, past the other positive-side nodes on this ring. Its only
            // link is "warcaller.n_4335", and the local n_4445 names it in turn.
            r35.Minor(MinorEffects.ElementalDamage, "n_4450").At(35.08f, 37.163f).From("warcaller.n_4335");
            r35.Mid(MinorEffects.ElementalDamage, "n_4357").At(35.219f, -20.635f).From("n_4356");
            r35.Mid(MinorEffects.ElementalDamage, "n_4436").At(35.219f, 20.635f).From("n_4435");
            r35.Minor(MinorEffects.ElementalDamage, "n_4344").At(35.22f, -10.41f).From("n_4302");
            r35.Minor(MinorEffects.Eitr, "n_4423").At(35.22f, 10.41f).From("n_4385");
            r36.Minor(MinorEffects.ElementalDamage, "n_4351").At(35.53f, -14.36f).From("n_4344");
            r36.Minor(MinorEffects.Eitr, "n_4430").At(35.53f, 14.36f).From("n_4423");
            r36.Minor(MinorEffects.ElementalDamage, "n_4454").At(35.597f, -18.313f).From("n_4316");
            r36.Minor(MinorEffects.Eitr, "n_4453").At(35.597f, 18.313f).From("n_4395");
            r36.Minor(MinorEffects.Eitr, "n_4301").At(35.6f, 0f).From("n_4303", "n_4386");
            // Another pair with no From. Each side's pair is named by the mid on the next line and
            // again by the ring-37 nodes n_4360 and n_4439.
            r36.Minor(MinorEffects.ElementalDamage, "n_4367").At(35.79f, -29.238f);
            r36.Minor(MinorEffects.Eitr, "n_4446").At(35.79f, 29.238f);
            // The negative side links "hunter.n_4450", while the mirror below links the local
            // n_4450 declared on ring 35. The same number resolves to different nodes depending on
            // the prefix.
            r36.Mid(MidTypes.SpellEitrCost, "n_4366").At(35.795f, -33.07f).From("hunter.n_4450", "n_4367");
            r36.Mid(MidTypes.BloodMagicHealthCost, "n_4445").At(35.795f, 33.07f).From("n_4450", "n_4446");
            r36.Minor(MinorEffects.Eitr, "n_4345").At(36.315f, -7.64f).From("n_4344");
            r36.Minor(MinorEffects.ElementalDamage, "n_4424").At(36.315f, 7.64f).From("n_4423");
            r36.Minor(MinorEffects.ElementalDamage, "n_4365").At(36.343f, -31.258f).From("n_4366");
            r36.Minor(MinorEffects.Eitr, "n_4444").At(36.343f, 31.258f).From("n_4445");
            // No From here either; n_4349 and n_4347 on ring 37 name this node, and n_4428 and
            // n_4426 do the same for n_4427.
            r36.Minor(MinorEffects.Eitr, "n_4348").At(36.469f, -11.492f);
            r36.Minor(MinorEffects.ElementalDamage, "n_4427").At(36.469f, 11.492f);
            r37.Mid(MidTypes.SpellEitrCost, "n_4315").At(36.52f, -21.33f).From("n_4454");
            r37.Mid(MidTypes.BloodMagicHealthCost, "n_4394").At(36.52f, 21.33f).From("n_4453");
            r37.Minor(MinorEffects.ElementalDamage, "n_4349").At(36.569f, -14.209f).From("n_4348");
            r37.Minor(MinorEffects.Eitr, "n_4428").At(36.569f, 14.209f).From("n_4427");
            r37.Minor(MinorEffects.ElementalDamage, "n_4360").At(36.692f, -27.488f).From("n_4367");
            r37.Minor(MinorEffects.Eitr, "n_4439").At(36.692f, 27.488f).From("n_4446");
            r37.Mid(MidTypes.SpellEitrCost, "n_4350").At(36.981f, -17.175f).From("n_4351", "n_4349");
            r37.Mid(MidTypes.BloodMagicHealthCost, "n_4429").At(36.981f, 17.175f).From("n_4430", "n_4428");
            r37.Minor(MinorEffects.ElementalDamage, "n_4364").At(37.071f, -34.212f).From("n_4365");
            r37.Minor(MinorEffects.Eitr, "n_4443").At(37.071f, 34.212f).From("n_4444");
            r37.Minor(MinorEffects.ElementalDamage, "n_4317").At(37.08f, -24.584f).From("n_4315", "n_4360");
            r37.Minor(MinorEffects.Eitr, "n_4396").At(37.08f, 24.584f).From("n_4394", "n_4439");
            r37.Minor(MinorEffects.Eitr, "n_4347").At(37.116f, -9.406f).From("n_4348");
            r37.Minor(MinorEffects.ElementalDamage, "n_4426").At(37.116f, 9.406f).From("n_4427");
            r37.Minor(MinorEffects.ElementalDamage, "n_4363").At(37.449f, -31.858f).From("n_4364");
            r37.Minor(MinorEffects.Eitr, "n_4442").At(37.449f, 31.858f).From("n_4443");
            // Ties the end of the spine to chain_blink. The spine path runs n_4303 and n_4386 →
            // n_4301 → n_4311, and the last step also names the ring-40 talent.
            r38.Mid(MidTypes.EitrRegen, "n_4311").At(37.8f, 0f).From("n_4301", "chain_blink");
            r38.Minor(MinorEffects.Eitr, "n_4361").At(37.805f, -30.333f).From("n_4360");
            r38.Minor(MinorEffects.ElementalDamage, "n_4440").At(37.805f, 30.333f).From("n_4439");
            r38.Mid(MinorEffects.ElementalDamage, "n_4346").At(38.055f, -7.557f).From("n_4345", "n_4347");
            r38.Mid(MinorEffects.ElementalDamage, "n_4425").At(38.055f, 7.557f).From("n_4424", "n_4426");
            // The only nodes with three links: two local neighbours plus the outermost named
            // talent on their side (eitr_arsenal here, cleansing_aura in the mirror).
            r38.Mid(MidTypes.SpellEitrCost, "n_4362").At(38.281f, -34.415f).From("n_4363", "n_4361", "eitr_arsenal");
            r38.Mid(MidTypes.BloodMagicHealthCost, "n_4441").At(38.281f, 34.415f).From("n_4442", "n_4440", "cleansing_aura");

            // Called once, after every Add, Minor and Mid call, so all ids named in From calls
            // have been declared in the bucket by the time it registers them.
            b.RegisterAll();
        }
    }
}
