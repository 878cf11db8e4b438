/*
 * Builds the "berserker" sector's "main_wheel" talent layout in code. Register first registers one
 * flag key with ZdoSyncService and then calls BuildBerserker. BuildBerserker opens a TalentBucket,
 * sets default rank and tier, creates rings 1 to 39, and attaches nodes to them with fluent calls.
 * Each call gives a node an id, a position (At coordinates or a Spine slot), its effects and the
 * ids listed in From. Named talents with flag and percent effects are added first, then the Minor
 * and Mid nodes, some of whose From lists point back to those talents or to nodes under other
 * sector names, and RegisterAll closes the build.
 */
using UnityEngine;
using Core;
using Talents.Shared;

namespace Talents.Berserker
{
    /// <summary>
    /// Static and stateless: everything it produces lives in the TalentBucket obtained inside
    /// BuildBerserker, so Register is the only way in.
    /// </summary>
    public static class BerserkerTalents
    {
        /// <summary>
        /// Nothing here guards against a second call; calling Register twice repeats both the flag
        /// registration and the whole wheel build.
        /// </summary>
        public static void Register()
        {
            // Nine FlagEffect keys are used below, but only "berserker_overwhelm" is registered
            // with ZdoSyncService here, and it must match the key in overwhelm's FlagEffect
            // character for character. It runs before BuildBerserker, so the key is registered
            // before any node that carries it is created.
            ZdoSyncService.RegisterFlag("berserker_overwhelm");
            BuildBerserker();
        }

        /// <summary>
        /// Every ring and node is reached through the local w, and nothing is kept in fields, so
        /// all the wiring is visible in this method.
        /// </summary>
        private static void BuildBerserker()
        {
            // Bare ids in the From lists below match nodes added to this w; dotted ids such as
            // "warrior.n_4466" and "valkyrie.n_4329" carry another sector name as a prefix.
            var w = TalentBucket.ForSector("berserker", "main_wheel");
            // Set before any Add call; no named talent below sets its own rank or tier, so all of
            // them depend on these defaults.
            w.DefaultRank(1).DefaultTier(NodeTier.Keystone);

            // === Rings ===
            var r0 = w.Ring(1);
            // Variable names step by 25 while the Ring argument steps by 1, so the suffix is 25 ×
            // (ring − 1): r25 is Ring(2), r400 is Ring(17) (25 × 16) and r950 is Ring(39) (25 ×
            // 38). Go by the argument, not the name, when placing a node.
            var r25 = w.Ring(2);
            var r50 = w.Ring(3);
            var r75 = w.Ring(4);
            var r100 = w.Ring(5);
            var r125 = w.Ring(6);
            var r150 = w.Ring(7);
            var r175 = w.Ring(8);
            var r200 = w.Ring(9);
            var r225 = w.Ring(10);
            var r250 = w.Ring(11);
            var r275 = w.Ring(12);
            var r300 = w.Ring(13);
            var r325 = w.Ring(14);
            var r350 = w.Ring(15);
            var r375 = w.Ring(16);
            var r400 = w.Ring(17);
            var r425 = w.Ring(18);
            var r450 = w.Ring(19);
            var r475 = w.Ring(20);
            var r500 = w.Ring(21);
            var r525 = w.Ring(22);
            var r550 = w.Ring(23);
            var r575 = w.Ring(24);
            var r600 = w.Ring(25);
            var r625 = w.Ring(26);
            var r650 = w.Ring(27);
            var r675 = w.Ring(28);
            var r700 = w.Ring(29);
            var r725 = w.Ring(30);
            var r750 = w.Ring(31);
            var r775 = w.Ring(32);
            var r800 = w.Ring(33);
            var r825 = w.Ring(34);
            var r850 = w.Ring(35);
            var r875 = w.Ring(36);
            var r900 = w.Ring(37);
            var r925 = w.Ring(38);
            // Ring(39) is the outermost ring created; it holds relentless, glass_cannon,
            // forged_in_pain and blood_blessing plus the last six Mid and Minor nodes of the file.
            var r950 = w.Ring(39);

            // === Named talents ===
            r700.Add("rampage")
                .At(29.3f, 16.9f)
                .Effect(new PercentStatEffect("berserker_rampage_damage_pct", 0.25f));

            // Placed with Slot on the Spine anchor at offset 0 instead of At coordinates, the same
            // anchor used along the centre chain of minor nodes; n_4293 and n_4295 both list it in
            // From, joining the inner and outer halves of that chain.
            r400.Add("blood_rush", out var blood_rush)
                .Slot(SlotAnchor.Spine, 0)
                .Effect(new FlagEffect("berserker_blood_rush", 1))
                .Effect(new PercentStatEffect("berserker_blood_rush_speed_pct", 0.35f));

            // axe_mastery and execution share the first coordinate and negate the second
            // (±14.508). Every named talent except blood_rush has such a mirror partner:
            // deferred_pain/rampage (±16.9), overwhelm/savage (±14.112),
            // blood_blessing/glass_cannon (±5.07), forged_in_pain/relentless (±34.104). Its −0.25f
            // stamina value is the only negative PercentStatEffect in the file.
            r550.Add("axe_mastery", out var axe_mastery)
                .At(23.4f, -14.508f)
                .Effect(new FlagEffect("berserker_axe_mastery", 1))
                .Effect(new PercentStatEffect("berserker_axe_mastery_stamina_pct", -0.25f));

            // Connected through n_4452, whose From list pairs it with n_4441; axe_mastery plays
            // the same part for n_4375 on the mirrored side.
            r550.Add("execution", out var execution)
                .At(23.4f, 14.508f)
                .Effect(new FlagEffect("berserker_execution", 1))
                .Effect(new PercentStatEffect("berserker_execution_dmg_pct", 0.5f));

            // Like rampage it has a percent effect but no flag; it feeds n_4341 and rampage feeds
            // n_4418, the mirrored Mid nodes on Ring(28).
            r700.Add("deferred_pain", out var deferred_pain)
                .At(29.3f, -16.9f)
                .Effect(new PercentStatEffect("berserker_deferred_pain_pct", 0.5f));

            // Node id and effect keys are separate strings: the id "relentless" carries keys
            // prefixed "berserker_blood_pact", and forged_in_pain carries "berserker_apex" keys,
            // so searching by the id will not find the keys.
            r950.Add("relentless", out var relentless)
                .At(39.2f, 34.104f)
                .Effect(new FlagEffect("berserker_blood_pact", 1))
                .Effect(new PercentStatEffect("berserker_blood_pact_return_pct", 0.3f));

            // glass_cannon, overwhelm and savage are the three talents carrying a flag plus two
            // percent effects; Effect calls chain on one node, so a node can hold several.
            r950.Add("glass_cannon", out var glass_cannon)
                .At(39.0f, 5.07f)
                .Effect(new FlagEffect("berserker_glass_cannon", 1))
                .Effect(new PercentStatEffect("berserker_glass_cannon_hp_cap_pct", 0.7f))
                .Effect(new PercentStatEffect("berserker_glass_cannon_dmg_pct", 0.3f));

            // Reached through n_4376 on the outermost ring, the mirror of relentless feeding
            // n_4453.
            r950.Add("forged_in_pain", out var forged_in_pain)
                .At(39.2f, -34.104f)
                .Effect(new FlagEffect("berserker_apex", 1))
                .Effect(new PercentStatEffect("berserker_apex_dr_pct", 0.3f));

            // Its flag key is the one registered in Register; renaming either string separates the
            // two. It feeds n_4324 on Ring(32).
            r825.Add("overwhelm", out var overwhelm)
                .At(33.6f, -14.112f)
                .Effect(new FlagEffect("berserker_overwhelm", 1))
                .Effect(new PercentStatEffect("berserker_overwhelm_stagger_pct", 0.5f))
                .Effect(new PercentStatEffect("berserker_overwhelm_heal_pct", 0.09f));

            // Mirror of overwhelm at +14.112; it feeds n_4403 together with n_4463.
            r825.Add("savage", out var savage)
                .At(33.6f, 14.112f)
                .Effect(new FlagEffect("berserker_savage", 1))
                .Effect(new PercentStatEffect("berserker_savage_dmg_pct", 0.25f))
                .Effect(new PercentStatEffect("berserker_savage_proc_chance_pct", 0.5f));

            // Sits opposite glass_cannon at −5.07; each of the two feeds the Mid at 38.471 on its
            // own side, n_4347 and n_4424 on Ring(38).
            r950.Add("blood_blessing", out var blood_blessing)
                .At(39.0f, -5.07f)
                .Effect(new FlagEffect("berserker_blood_blessing", 1))
                .Effect(new PercentStatEffect("berserker_blood_blessing_stamina_pct", 0.5f));

            // === Minor cluster ===
            r0.Minor(MinorEffects.AttackSpeed, "n_4286").At(1.25f, 0f);
            // n_4286 on Ring(1) has no From and starts the centre chain n_4286 → n_4287 → n_4288 →
            // n_4289 → n_4291 → n_4290 → n_4292 → n_4293, the last of which also lists blood_rush.
            // Spine-slotted nodes and At(…, 0f) nodes alternate along it.
            r50.Minor(MinorEffects.AttackSpeed, "n_4287").Slot(SlotAnchor.Spine, 0).From("n_4286");
            r100.Minor(MinorEffects.AttackSpeed, "n_4288").At(5.2f, 0f).From("n_4287");
            // n_4288 is the first split: n_4299 at −1.694 and n_4378 at +1.694 open the two
            // flanks, which from here on are mostly declared as pairs with the second coordinate
            // negated.
            r150.Minor(MinorEffects.PhysDamage, "n_4299").At(6.824f, -1.694f).From("n_4288");
            r150.Minor(MinorEffects.AttackSpeed, "n_4378").At(6.824f, 1.694f).From("n_4288");
            // n_4454 has no From of its own; it enters the graph only as the second source of
            // n_4377 on the line after next.
            r175.Minor(MinorEffects.PhysDamage, "n_4454").At(7.953f, 7.805f);
            r175.Minor(MinorEffects.AttackSpeed, "n_4289").Slot(SlotAnchor.Spine, 0).From("n_4288");
            // Mid is given a MinorEffects value here while its mirror n_4377 gets a MidTypes
            // value, so the two flanks do not have to carry the same effect.
            r175.Mid(MinorEffects.PhysDamage, "n_4298").At(8.5f, -3.4f).From("n_4299");
            // Two sources join this flank's chain with the otherwise unlinked n_4454.
            r175.Mid(MidTypes.MeleeStaminaUsage, "n_4377").At(8.5f, 3.4f).From("n_4378", "n_4454");
            r225.Minor(MinorEffects.AttackSpeed, "n_4291").At(9.5f, 0f).From("n_4289");
            r225.Minor(MinorEffects.PhysDamage, "n_4301").At(10.244f, -5.057f).From("n_4298");
            r225.Minor(MinorEffects.AttackSpeed, "n_4380").At(10.244f, 5.057f).From("n_4377");
            // A Mid on the Spine slot; with n_4292 at (13.5, 0) it is one of the two Mid nodes on
            // the inner centre chain.
            r250.Mid(MidTypes.Stagger, "n_4290").Slot(SlotAnchor.Spine, 0).From("n_4291");
            r250.Minor(MinorEffects.PhysDamage, "n_4332").At(11.114f, -3.09f).From("n_4301");
            r250.Minor(MinorEffects.AttackSpeed, "n_4409").At(11.114f, 3.09f).From("n_4380");
            r275.Minor(MinorEffects.AttackSpeed, "n_4300").At(12f, -6.72f).From("n_4301");
            r275.Minor(MinorEffects.PhysDamage, "n_4379").At(12f, 6.72f).From("n_4380");
            r275.Minor(MinorEffects.PhysDamage, "n_4333").At(12.441f, -2.877f).From("n_4332");
            r275.Minor(MinorEffects.AttackSpeed, "n_4410").At(12.441f, 2.877f).From("n_4409");
            r325.Mid(MidTypes.MeleeStaminaUsage, "n_4292").At(13.5f, 0f).From("n_4290");
            r325.Minor(MinorEffects.PhysDamage, "n_4334").At(13.773f, -2.666f).From("n_4333");
            r325.Minor(MinorEffects.AttackSpeed, "n_4411").At(13.773f, 2.666f).From("n_4410");
            // Mixes a local id with "warrior.n_4466", tying this node to a node listed under
            // another sector name; that string has to match the id used there.
            r325.Mid(MidTypes.Stagger, "n_4315").At(13.98f, -9.746f).From("n_4300", "warrior.n_4466");
            r325.Mid(MinorEffects.PhysDamage, "n_4394").At(13.98f, 9.746f).From("n_4379");
            r325.Minor(MinorEffects.PhysDamage, "n_4303").At(13.997f, -7.038f).From("n_4300");
            r325.Minor(MinorEffects.AttackSpeed, "n_4382").At(13.997f, 7.038f).From("n_4379");
            r350.Mid(MidTypes.MeleeKnockback, "n_4335").At(14.511f, -4.93f).From("n_4334");
            r350.Mid(MidTypes.MeleeStaminaUsage, "n_4412").At(14.511f, 4.93f).From("n_4411");
            r350.Mid(MidTypes.MeleeKnockback, "n_4336").At(15.108f, -2.455f).From("n_4334");
            r350.Mid(MidTypes.MeleeStaminaUsage, "n_4413").At(15.108f, 2.455f).From("n_4411");
            // Two sources: the end of the inner chain (n_4292) and blood_rush, which sits further
            // out on Ring(17) while n_4293 is on Ring(15), so this link points inward.
            r350.Minor(MinorEffects.AttackSpeed, "n_4293").At(15.2f, 0f).From("n_4292", "blood_rush");
            // Its only source is the cross-sector id valkyrie.n_4329; it then feeds n_4396 on
            // Ring(18).
            r350.Minor(MinorEffects.AttackSpeed, "n_4455").At(15.3f, 15.4f).From("valkyrie.n_4329");
            r375.Minor(MinorEffects.AttackSpeed, "n_4314").At(16f, -12.8f).From("n_4315");
            r375.Minor(MinorEffects.PhysDamage, "n_4302").At(16f, -7.36f).From("n_4303");
            r375.Minor(MinorEffects.AttackSpeed, "n_4381").At(16f, 7.36f).From("n_4382");
            r375.Minor(MinorEffects.PhysDamage, "n_4393").At(16f, 12.8f).From("n_4394");
            // The first At coordinate tracks the ring number: Ring(17) nodes use 17.239 and
            // 17.487, and Ring(39) nodes use 38.686 to 39.2.
            r400.Minor(MinorEffects.PhysDamage, "n_4368").At(17.239f, -4.598f).From("n_4302");
            r400.Minor(MinorEffects.AttackSpeed, "n_4445").At(17.239f, 4.598f).From("n_4381");
            r400.Minor(MinorEffects.PhysDamage, "n_4361").At(17.487f, -11.234f).From("n_4314");
            r400.Minor(MinorEffects.AttackSpeed, "n_4438").At(17.487f, 11.234f).From("n_4393");
            r425.Minor(MinorEffects.AttackSpeed, "n_4317").At(17.997f, -15.198f).From("n_4314");
            r425.Minor(MinorEffects.PhysDamage, "n_4396").At(17.997f, 15.198f).From("n_4455", "n_4393");
            r425.Minor(MinorEffects.AttackSpeed, "n_4305").At(17.998f, -7.679f).From("n_4302");
            r425.Minor(MinorEffects.PhysDamage, "n_4384").At(17.998f, 7.679f).From("n_4381");
            r425.Minor(MinorEffects.PhysDamage, "n_4362").At(18.397f, -10.068f).From("n_4361");
            r425.Minor(MinorEffects.AttackSpeed, "n_4439").At(18.397f, 10.068f).From("n_4438");
            r425.Minor(MinorEffects.AttackSpeed, "n_4365").At(18.41f, -13.54f).From("n_4361");
            r425.Minor(MinorEffects.PhysDamage, "n_4442").At(18.41f, 13.54f).From("n_4438");
            r425.Minor(MinorEffects.PhysDamage, "n_4369").At(18.498f, -2.384f).From("n_4368");
            r425.Minor(MinorEffects.AttackSpeed, "n_4446").At(18.498f, 2.384f).From("n_4445");
            // Continues the centre line beyond blood_rush: n_4295 → n_4294 → n_4297 → n_4296
            // (Spine) → n_4327 → n_4328, which splits into n_4329 and n_4406.
            r450.Minor(MinorEffects.AttackSpeed, "n_4295").At(18.75f, 0f).From("blood_rush");
            r450.Minor(MinorEffects.AttackSpeed, "n_4370").At(18.809f, -6.375f).From("n_4368");
            r450.Minor(MinorEffects.PhysDamage, "n_4447").At(18.809f, 6.375f).From("n_4445");
            r450.Minor(MinorEffects.PhysDamage, "n_4363").At(19.427f, -10.1f).From("n_4362");
            r450.Minor(MinorEffects.AttackSpeed, "n_4440").At(19.427f, 10.1f).From("n_4439");
            r450.Minor(MinorEffects.AttackSpeed, "n_4366").At(19.444f, -14.793f).From("n_4365");
            r450.Minor(MinorEffects.PhysDamage, "n_4443").At(19.444f, 14.793f).From("n_4442");
            r475.Minor(MinorEffects.AttackSpeed, "n_4316").At(20f, -17.6f).From("n_4317");
            // Spine slot at offset −8 here and +8 on the next line, shifting the centre anchor to
            // either side instead of using At; n_4306 and n_4385 on Ring(25) use the same ±8
            // offsets.
            r475.Minor(MinorEffects.AttackSpeed, "n_4304").Slot(SlotAnchor.Spine, -8).From("n_4305");
            r475.Minor(MinorEffects.PhysDamage, "n_4383").Slot(SlotAnchor.Spine, 8).From("n_4384");
            r475.Minor(MinorEffects.PhysDamage, "n_4395").At(20f, 17.6f).From("n_4396");
            // Merges two Minor branches that split from n_4368 (n_4369 and n_4370); n_4448 does
            // the same from n_4445 on the other flank.
            r475.Mid(MidTypes.MeleeKnockback, "n_4371").At(20.03f, -4.152f).From("n_4369", "n_4370");
            r475.Mid(MidTypes.MeleeStaminaUsage, "n_4448").At(20.03f, 4.152f).From("n_4446", "n_4447");
            r475.Minor(MinorEffects.AttackSpeed, "n_4294").At(20.5f, 0f).From("n_4295");
            r500.Mid(MinorEffects.PhysDamage, "n_4364").At(20.695f, -11.499f).From("n_4363");
            r500.Mid(MidTypes.Stagger, "n_4441").At(20.695f, 11.499f).From("n_4440");
            r500.Mid(MinorEffects.PhysDamage, "n_4367").At(20.707f, -14.97f).From("n_4366");
            r500.Mid(MidTypes.Stagger, "n_4444").At(20.707f, 14.97f).From("n_4443");
            r500.Mid(MidTypes.MeleeKnockback, "n_4372").At(21.313f, -1.942f).From("n_4371");
            r500.Mid(MidTypes.MeleeStaminaUsage, "n_4449").At(21.313f, 1.942f).From("n_4448");
            r525.Minor(MinorEffects.PhysDamage, "n_4373").At(21.584f, -5.924f).From("n_4371");
            r525.Minor(MinorEffects.AttackSpeed, "n_4450").At(21.584f, 5.924f).From("n_4448");
            r525.Minor(MinorEffects.AttackSpeed, "n_4307").At(21.663f, -7.999f).From("n_4304");
            r525.Minor(MinorEffects.PhysDamage, "n_4386").At(21.663f, 7.999f).From("n_4383");
            // n_4375 joins n_4364 with axe_mastery and n_4452 joins n_4441 with execution; both
            // are on Ring(22), one ring inward of the Ring(23) talents they list.
            r525.Minor(MinorEffects.PhysDamage, "n_4375").At(22.045f, -13.002f).From("n_4364", "axe_mastery");
            r525.Minor(MinorEffects.AttackSpeed, "n_4452").At(22.045f, 13.002f).From("n_4441", "execution");
            r525.Minor(MinorEffects.AttackSpeed, "n_4319").At(22.25f, -19.58f).From("n_4316");
            r525.Minor(MinorEffects.AttackSpeed, "n_4297").At(22.25f, 0f).From("n_4294");
            r525.Minor(MinorEffects.PhysDamage, "n_4398").At(22.25f, 19.58f).From("n_4395");
            r550.Mid(MidTypes.MeleeKnockback, "n_4374").At(22.833f, -3.709f).From("n_4372", "n_4373");
            r550.Mid(MidTypes.MeleeStaminaUsage, "n_4451").At(22.833f, 3.709f).From("n_4449", "n_4450");
            r550.Minor(MinorEffects.AttackSpeed, "n_4308").At(23.33f, -7.999f).From("n_4307");
            r550.Minor(MinorEffects.PhysDamage, "n_4387").At(23.33f, 7.999f).From("n_4386");
            // n_4296 is the centre hub: n_4313, n_4392 and n_4327 all list it, and n_4313 and
            // n_4392 then feed the ±8 spine nodes n_4306 and n_4385 together with n_4308 and
            // n_4387.
            r575.Minor(MinorEffects.PhysDamage, "n_4296").Slot(SlotAnchor.Spine, 0).From("n_4297");
            r575.Minor(MinorEffects.PhysDamage, "n_4313").At(24.437f, -3.99f).From("n_4296");
            r575.Minor(MinorEffects.AttackSpeed, "n_4392").At(24.437f, 3.99f).From("n_4296");
            r575.Minor(MinorEffects.PhysDamage, "n_4337").At(24.495f, -9.956f).From("n_4308");
            r575.Minor(MinorEffects.AttackSpeed, "n_4414").At(24.495f, 9.956f).From("n_4387");
            r575.Mid(MidTypes.MeleeKnockback, "n_4318").At(24.5f, -21.56f).From("n_4319");
            r575.Mid(MinorEffects.PhysDamage, "n_4397").At(24.5f, 21.56f).From("n_4398");
            r600.Minor(MinorEffects.AttackSpeed, "n_4306").Slot(SlotAnchor.Spine, -8).From("n_4308", "n_4313");
            r600.Minor(MinorEffects.PhysDamage, "n_4385").Slot(SlotAnchor.Spine, 8).From("n_4387", "n_4392");
            r600.Mid(MinorEffects.PhysDamage, "n_4338").At(25.061f, -12.824f).From("n_4337");
            r600.Mid(MidTypes.Stagger, "n_4415").At(25.061f, 12.824f).From("n_4414");
            // Second valkyrie link, from valkyrie.n_4304; it feeds n_4400 on Ring(27) together
            // with n_4397.
            r600.Minor(MinorEffects.AttackSpeed, "n_4456").At(25.3f, 26.6f).From("valkyrie.n_4304");
            // n_4343 and n_4420 have no From; they join the graph only as second sources of n_4339
            // and n_4416 on Ring(26).
            r600.Mid(MinorEffects.PhysDamage, "n_4343").At(25.383f, -18.794f);
            r600.Mid(MidTypes.Stagger, "n_4420").At(25.383f, 18.794f);
            r625.Minor(MinorEffects.PhysDamage, "n_4339").At(25.681f, -15.719f).From("n_4338", "n_4343");
            r625.Minor(MinorEffects.AttackSpeed, "n_4416").At(25.681f, 15.719f).From("n_4415", "n_4420");
            r625.Minor(MinorEffects.PhysDamage, "n_4327").At(26.2f, 0f).From("n_4296");
            r625.Minor(MinorEffects.AttackSpeed, "n_4340").At(26.486f, -13.929f).From("n_4339");
            r625.Minor(MinorEffects.PhysDamage, "n_4417").At(26.486f, 13.929f).From("n_4416");
            r650.Minor(MinorEffects.AttackSpeed, "n_4310").At(26.664f, -7.832f).From("n_4306");
            r650.Minor(MinorEffects.PhysDamage, "n_4389").At(26.664f, 7.832f).From("n_4385");
            r650.Minor(MinorEffects.AttackSpeed, "n_4321").At(26.75f, -23.25f).From("n_4318");
            r650.Minor(MinorEffects.PhysDamage, "n_4400").At(26.75f, 23.25f).From("n_4397", "n_4456");
            r650.Minor(MinorEffects.PhysDamage, "n_4342").At(27.105f, -18.648f).From("n_4339");
            r650.Minor(MinorEffects.AttackSpeed, "n_4419").At(27.105f, 18.648f).From("n_4416");
            r650.Minor(MinorEffects.PhysDamage, "n_4328").At(27.45f, 0f).From("n_4327");
            // Three sources, the longest From lists in the file; n_4418 mirrors it with rampage in
            // place of deferred_pain.
            r675.Mid(MidTypes.MeleeStaminaUsage, "n_4341").At(27.702f, -16.437f).From("n_4340", "n_4342", "deferred_pain");
            r675.Mid(MidTypes.Stagger, "n_4418").At(27.702f, 16.437f).From("n_4417", "n_4419", "rampage");
            r675.Minor(MinorEffects.AttackSpeed, "n_4311").At(28.33f, -7.666f).From("n_4310");
            r675.Minor(MinorEffects.PhysDamage, "n_4390").At(28.33f, 7.666f).From("n_4389");
            r675.Minor(MinorEffects.PhysDamage, "n_4329").At(28.416f, -2.117f).From("n_4328");
            r675.Minor(MinorEffects.AttackSpeed, "n_4406").At(28.416f, 2.117f).From("n_4328");
            r700.Minor(MinorEffects.AttackSpeed, "n_4320").At(29.0f, -24.94f).From("n_4321");
            r700.Minor(MinorEffects.PhysDamage, "n_4399").At(29.0f, 24.94f).From("n_4400");
            r725.Mid(MidTypes.MeleeKnockback, "n_4330").At(29.708f, -1.56f).From("n_4329");
            r725.Mid(MidTypes.MeleeStaminaUsage, "n_4407").At(29.708f, 1.56f).From("n_4406");
            r725.Minor(MinorEffects.AttackSpeed, "n_4309").At(30.0f, -7.5f).From("n_4311");
            r725.Minor(MinorEffects.PhysDamage, "n_4388").At(30.0f, 7.5f).From("n_4390");
            r750.Mid(MidTypes.MeleeKnockback, "n_4331").At(31.027f, -2.897f).From("n_4330");
            r750.Mid(MidTypes.MeleeStaminaUsage, "n_4408").At(31.027f, 2.897f).From("n_4407");
            r750.Minor(MinorEffects.PhysDamage, "n_4462").At(31.101f, -9.931f).From("n_4309");
            r750.Minor(MinorEffects.AttackSpeed, "n_4463").At(31.101f, 9.931f).From("n_4388");
            r750.Minor(MinorEffects.AttackSpeed, "n_4323").At(31.249f, -26.204f).From("n_4320");
            r750.Minor(MinorEffects.PhysDamage, "n_4402").At(31.249f, 26.204f).From("n_4399");
            r750.Minor(MinorEffects.AttackSpeed, "n_4312").At(31.433f, -7.249f).From("n_4309");
            r750.Minor(MinorEffects.PhysDamage, "n_4391").At(31.433f, 7.249f).From("n_4388");
            // n_4324 and n_4403 on Ring(32) are where overwhelm and savage, declared on Ring(34),
            // link into the minor graph.
            r775.Minor(MinorEffects.PhysDamage, "n_4324").At(32.291f, -12.178f).From("n_4462", "overwhelm");
            r775.Minor(MinorEffects.AttackSpeed, "n_4403").At(32.291f, 12.178f).From("n_4463", "savage");
            r800.Minor(MinorEffects.AttackSpeed, "n_4458").At(32.719f, -27.031f).From("n_4323");
            r800.Minor(MinorEffects.PhysDamage, "n_4459").At(32.719f, 27.031f).From("n_4402");
            r800.Minor(MinorEffects.AttackSpeed, "n_4460").At(32.733f, -8.423f).From("n_4312");
            r800.Minor(MinorEffects.PhysDamage, "n_4461").At(32.733f, 8.423f).From("n_4391");
            r800.Minor(MinorEffects.PhysDamage, "n_4350").At(32.823f, -24.339f).From("n_4323");
            r800.Minor(MinorEffects.AttackSpeed, "n_4427").At(32.823f, 24.339f).From("n_4402");
            // Stagger Mids fed from n_4350 and n_4427; they lead outward through n_4354 and n_4431
            // to the Ring(37) Mids n_4353 and n_4430.
            r800.Mid(MidTypes.Stagger, "n_4355").At(33.24f, -21.118f).From("n_4350");
            r800.Mid(MidTypes.Stagger, "n_4432").At(33.24f, 21.118f).From("n_4427");
            r825.Minor(MinorEffects.PhysDamage, "n_4344").At(33.959f, -10.527f).From("n_4460");
            r825.Minor(MinorEffects.AttackSpeed, "n_4421").At(33.959f, 10.527f).From("n_4461");
            r825.Minor(MinorEffects.AttackSpeed, "n_4322").At(34.195f, -28.298f).From("n_4458");
            r825.Minor(MinorEffects.PhysDamage, "n_4401").At(34.195f, 28.298f).From("n_4459");
            r825.Minor(MinorEffects.AttackSpeed, "n_4351").At(34.372f, -26.633f).From("n_4350");
            r825.Minor(MinorEffects.PhysDamage, "n_4428").At(34.372f, 26.633f).From("n_4427");
            r850.Minor(MinorEffects.PhysDamage, "n_4354").At(34.879f, -21.19f).From("n_4355");
            r850.Minor(MinorEffects.AttackSpeed, "n_4431").At(34.879f, 21.19f).From("n_4432");
            r850.Mid(MidTypes.MeleeKnockback, "n_4345").At(35.345f, -11.908f).From("n_4344");
            r850.Mid(MidTypes.MeleeStaminaUsage, "n_4422").At(35.345f, 11.908f).From("n_4421");
            r875.Mid(MidTypes.MeleeKnockback, "n_4352").At(35.66f, -25.137f).From("n_4351");
            r875.Mid(MidTypes.Stagger, "n_4429").At(35.66f, 25.137f).From("n_4428");
            r875.Mid(MidTypes.MeleeKnockback, "n_4326").At(35.664f, -29.341f).From("n_4322");
            r875.Mid(MinorEffects.PhysDamage, "n_4405").At(35.664f, 29.341f).From("n_4401");
            r875.Minor(MinorEffects.AttackSpeed, "n_4348").At(35.675f, -16.147f).From("n_4345");
            r875.Minor(MinorEffects.PhysDamage, "n_4425").At(35.675f, 16.147f).From("n_4422");
            r875.Minor(MinorEffects.PhysDamage, "n_4346").At(36.169f, -9.651f).From("n_4345");
            r875.Minor(MinorEffects.AttackSpeed, "n_4423").At(36.169f, 9.651f).From("n_4422");
            r900.Minor(MinorEffects.AttackSpeed, "n_4325").At(36.576f, -28.307f).From("n_4326");
            r900.Minor(MinorEffects.PhysDamage, "n_4404").At(36.576f, 28.307f).From("n_4405");
            // Merges the n_4355 line (through n_4354) with the n_4351 line (through n_4352);
            // n_4430 does the same on the mirrored side.
            r900.Mid(MidTypes.MeleeKnockback, "n_4353").At(36.912f, -22.387f).From("n_4354", "n_4352");
            r900.Mid(MidTypes.Stagger, "n_4430").At(36.912f, 22.387f).From("n_4431", "n_4429");
            r900.Minor(MinorEffects.PhysDamage, "n_4356").At(37.046f, -25.696f).From("n_4325");
            r900.Minor(MinorEffects.AttackSpeed, "n_4433").At(37.046f, 25.696f).From("n_4404");
            r900.Mid(MidTypes.MeleeKnockback, "n_4349").At(37.236f, -19.21f).From("n_4348");
            r900.Mid(MidTypes.MeleeStaminaUsage, "n_4426").At(37.236f, 19.21f).From("n_4425");
            r900.Minor(MinorEffects.PhysDamage, "n_4464").At(37.366f, -8.806f).From("n_4346");
            r900.Minor(MinorEffects.AttackSpeed, "n_4465").At(37.366f, 8.806f).From("n_4423");
            r925.Minor(MinorEffects.PhysDamage, "n_4357").At(38.327f, -24.902f).From("n_4356");
            r925.Minor(MinorEffects.AttackSpeed, "n_4434").At(38.327f, 24.902f).From("n_4433");
            // n_4359 and n_4436 have no From; each feeds two Ring(39) Mids below, n_4358 and
            // n_4360, and n_4435 and n_4437.
            r925.Minor(MinorEffects.PhysDamage, "n_4359").At(38.423f, -18.417f);
            r925.Minor(MinorEffects.AttackSpeed, "n_4436").At(38.423f, 18.417f);
            // Ring(38) Mids pairing a minor with a capstone talent: n_4347 with blood_blessing,
            // n_4424 with glass_cannon.
            r925.Mid(MidTypes.MeleeKnockback, "n_4347").At(38.471f, -7.856f).From("n_4464", "blood_blessing");
            r925.Mid(MidTypes.MeleeStaminaUsage, "n_4424").At(38.471f, 7.856f).From("n_4465", "glass_cannon");
            r950.Mid(MinorEffects.PhysDamage, "n_4358").At(38.686f, -22.335f).From("n_4357", "n_4359");
            r950.Mid(MidTypes.Stagger, "n_4435").At(38.686f, 22.335f).From("n_4434", "n_4436");
            // Shares its Minor source with the neighbouring Mid: n_4357 feeds both n_4358 and
            // n_4376, and n_4434 feeds both n_4435 and n_4453.
            r950.Minor(MinorEffects.AttackSpeed, "n_4376").At(38.716f, -29.467f).From("n_4357", "forged_in_pain");
            r950.Minor(MinorEffects.PhysDamage, "n_4453").At(38.716f, 29.467f).From("n_4434", "relentless");
            r950.Mid(MinorEffects.PhysDamage, "n_4360").At(38.876f, -15.899f).From("n_4359");
            r950.Mid(MidTypes.Stagger, "n_4437").At(38.876f, 15.899f).From("n_4436");

            // Runs once, after every named, Minor and Mid node has been added to w, so every bare
            // id used in a From list has already been declared on this wheel.
            w.RegisterAll();
        }
    }
}
