/*
 * Builds the Valkyrie part of the main talent wheel by declaring every node in one shared
 * TalentBucket and then registering them together. The bucket is created for this sector, given
 * its defaults, and split into ring scopes 1 to 40. Named keystones are added first with Add and
 * carry their stat, flat and flag effects. Then numbered Minor and Mid nodes are placed on rings
 * and joined by From to nodes added earlier, to keystones by name, or to nodes of other sectors
 * through a sector-prefixed id. One RegisterAll call at the end hands the whole set over.
 */
using Talents.Shared;
using static UnityEngine.GraphicsBuffer;

namespace Talents.Valkyrie
{
    /// <summary>
    /// Holds no fields, so all state lives in the bucket that each build creates.
    /// </summary>
    public static class ValkyrieTalents
    {
        /// <summary>
        /// The only public entry point; each call runs the whole build again and creates a new
        /// bucket for the same sector.
        /// </summary>
        public static void Register() { BuildValkyrie(); }

        /// <summary>
        /// Node coordinates are written out by hand: At's first value stays within about one unit
        /// of the ring index (ring 1 at 1.25, ring 40 at 39.6 to 40.0), and the second value
        /// mirrors around 0 for left and right branches. The ring scope and the coordinates are set
        /// independently, so moving a node to another ring means changing both.
        /// </summary>
        private static void BuildValkyrie()
        {
            // Every node added below goes into this one bucket, which is keyed by the sector and
            // wheel names passed here.
            Core.TalentBucket bucket = Core.TalentBucket.ForSector("valkyrie", "main_wheel");
            // Set before any node is added. The Add calls below set no rank or tier of their own;
            // Minor and Mid calls set theirs (tier Minor or Mid, rank 1).
            bucket.DefaultRank(1).DefaultTier(Core.NodeTier.Keystone);

            // Rings are requested in order from 1 to 40, and only those that later receive nodes
            // are kept in a local.
            Core.TalentBucket.RingScope ring1 = bucket.Ring(1);
            bucket.Ring(2);
            Core.TalentBucket.RingScope ring3 = bucket.Ring(3);
            bucket.Ring(4);
            Core.TalentBucket.RingScope ring5 = bucket.Ring(5);
            bucket.Ring(6);
            Core.TalentBucket.RingScope ring7 = bucket.Ring(7);
            Core.TalentBucket.RingScope ring8 = bucket.Ring(8);
            Core.TalentBucket.RingScope ring9 = bucket.Ring(9);
            Core.TalentBucket.RingScope ring10 = bucket.Ring(10);
            Core.TalentBucket.RingScope ring11 = bucket.Ring(11);
            Core.TalentBucket.RingScope ring12 = bucket.Ring(12);
            Core.TalentBucket.RingScope ring13 = bucket.Ring(13);
            Core.TalentBucket.RingScope ring14 = bucket.Ring(14);
            Core.TalentBucket.RingScope ring15 = bucket.Ring(15);
            Core.TalentBucket.RingScope ring16 = bucket.Ring(16);
            Core.TalentBucket.RingScope ring17 = bucket.Ring(17);
            Core.TalentBucket.RingScope ring18 = bucket.Ring(18);
            Core.TalentBucket.RingScope ring19 = bucket.Ring(19);
            Core.TalentBucket.RingScope ring20 = bucket.Ring(20);
            bucket.Ring(21);
            Core.TalentBucket.RingScope ring22 = bucket.Ring(22);
            Core.TalentBucket.RingScope ring23 = bucket.Ring(23);
            Core.TalentBucket.RingScope ring24 = bucket.Ring(24);
            Core.TalentBucket.RingScope ring25 = bucket.Ring(25);
            Core.TalentBucket.RingScope ring26 = bucket.Ring(26);
            Core.TalentBucket.RingScope ring27 = bucket.Ring(27);
            Core.TalentBucket.RingScope ring28 = bucket.Ring(28);
            Core.TalentBucket.RingScope ring29 = bucket.Ring(29);
            Core.TalentBucket.RingScope ring30 = bucket.Ring(30);
            Core.TalentBucket.RingScope ring31 = bucket.Ring(31);
            Core.TalentBucket.RingScope ring32 = bucket.Ring(32);
            Core.TalentBucket.RingScope ring33 = bucket.Ring(33);
            Core.TalentBucket.RingScope ring34 = bucket.Ring(34);
            Core.TalentBucket.RingScope ring35 = bucket.Ring(35);
            Core.TalentBucket.RingScope ring36 = bucket.Ring(36);
            Core.TalentBucket.RingScope ring37 = bucket.Ring(37);
            Core.TalentBucket.RingScope ring38 = bucket.Ring(38);
            Core.TalentBucket.RingScope ring39 = bucket.Ring(39);
            Core.TalentBucket.RingScope ring40 = bucket.Ring(40);

            // Keystones are added before any Minor or Mid node. Because the Add calls set no rank
            // or tier of their own, they take the bucket defaults.
            ring40.Add("peak_condition").At(40.000f, -29.700f)
                .Effect(new PercentStatEffect("valkyrie_peak_condition_damage_pct", 0.25f));

            // Pairs a flat value with a percent value in one node. Its position mirrors
            // weapon_swap across the centre line (-34.621 against 34.621) at the same first
            // coordinate of 38.9.
            ring39.Add("lethal_patience", out Core.TalentRef lethalPatience).At(38.9f, -34.621f)
                .Effect(new FlatStatEffect("valkyrie_lethal_patience_cap_sec", 6))
                .Effect(new PercentStatEffect("valkyrie_lethal_patience_damage_pct", 0.5f));

            // Chained Effect calls attach several effects to the same node; this one gives a flag
            // plus two percent stats.
            ring39.Add("weapon_swap", out Core.TalentRef weaponSwap).At(38.900f, 34.621f)
                .Effect(new FlagEffect("valkyrie_weapon_swap"))
                .Effect(new PercentStatEffect("valkyrie_weapon_swap_stamina_per_sec", 0.3f))
                .Effect(new PercentStatEffect("valkyrie_weapon_swap_speed_pct", 0.3f));

            // Evasion and cripple form a mirrored pair on ring 25 at plus and minus 15.624. Later
            // ring 23 nodes link to them by their string ids.
            ring25.Add("evasion", out Core.TalentRef evasion).At(24.8f, 15.624f)
                .Effect(new FlagEffect("valkyrie_evasion"));

            // Sits on the centre line (second coordinate 0). Both n_4282 and n_4316 hang from it,
            // so the spine of the wheel continues outward from here.
            ring16.Add("shadow_dash", out Core.TalentRef shadowDash).At(15.6f, 0)
                .Effect(new FlagEffect("valkyrie_shadow_dash"))
                .Effect(new PercentStatEffect("valkyrie_shadow_dash_speed_pct", 0.4f));

            // The slow is given as a fraction (0.2), in the same form as the other
            // PercentStatEffect values in this file.
            ring25.Add("cripple", out Core.TalentRef cripple).At(24.8f, -15.624f)
                .Effect(new FlagEffect("valkyrie_cripple"))
                .Effect(new PercentStatEffect("valkyrie_cripple_slow_pct", 0.2f));

            // Battle_rhythm and feint are mirrored at plus and minus 3.928 on ring 39. Both are
            // named twice later as From sources, on rings 37 and 39.
            ring39.Add("battle_rhythm", out Core.TalentRef battleRhythm).At(38.914f, -3.928f)
                .Effect(new PercentStatEffect("valkyrie_battle_rhythm_stamina_return_pct", 0.08f));

            ring39.Add("feint", out Core.TalentRef feint).At(38.914f, 3.928f)
                .Effect(new FlagEffect("valkyrie_feint"))
                .Effect(new PercentStatEffect("valkyrie_feint_damage_pct", 0.5f));

            // Weapon_flow carries four effects, the most of any keystone here, and includes the
            // only flat value that is not a time cap.
            ring40.Add("weapon_flow", out Core.TalentRef weaponFlow).At(39.6f, 24.552f)
                .Effect(new FlagEffect("valkyrie_weapon_flow"))
                .Effect(new FlatStatEffect("valkyrie_weapon_flow_knockback", 150))
                .Effect(new PercentStatEffect("valkyrie_weapon_flow_stagger_pct", 1f))
                .Effect(new PercentStatEffect("valkyrie_weapon_flow_armor_pen_pct", 1f));

            // A centre-line keystone on ring 28; n_4320 on ring 26 links back to it together with
            // spine node n_4318.
            ring28.Add("battle_waltz", out Core.TalentRef battleWaltz).At(27.5f, 0)
                .Effect(new FlagEffect("valkyrie_battle_waltz"))
                .Effect(new PercentStatEffect("valkyrie_battle_waltz_speed_pct", 0.25f));

            // The outermost centre-line keystone, joined to the spine by n_4322 on ring 38.
            ring40.Add("duel_series", out Core.TalentRef duelSeries).At(39.8f, 0)
                .Effect(new FlagEffect("valkyrie_duel_series"))
                .Effect(new PercentStatEffect("valkyrie_duel_series_max_damage_pct", 0.5f));

            // Root of the wheel at the centre line with no From, so the rest of the spine grows
            // from this id: n_4276, then n_4277, then n_4278.
            ring1.Minor(MinorEffects.Stamina, "n_4276").At(1.25f, 0);

            // Placed by Slot on the Spine anchor instead of by At coordinates, so its position
            // comes from the anchor with an offset of 0.
            ring3.Minor(MinorEffects.Stamina, "n_4277").Slot(Core.SlotAnchor.Spine, 0).From("n_4276");

            ring5.Minor(MinorEffects.Stamina, "n_4278").At(5.2f, 0).From("n_4277");

            // The spine splits here into three children of n_4278: one on each side at plus and
            // minus 1.595, and one that continues straight at 7.3, 0.
            ring7.Minor(MinorEffects.AttackSpeed, "n_4284").At(6.575f, -1.595f).From("n_4278");
            ring7.Minor(MinorEffects.Stamina, "n_4379").At(6.575f, 1.595f).From("n_4278");
            ring7.Minor(MinorEffects.Stamina, "n_4279").At(7.3f, 0).From("n_4278");

            // Has no From of its own and is reached only as a source, through n_4378 on the next
            // lines.
            ring8.Minor(MinorEffects.AttackSpeed, "n_4464").At(7.625f, 7.49f);
            // The berserker. prefix names a node of another sector. A plain n_4454 is also added
            // on ring 37 of this file, so only the prefix tells the two ids apart.
            ring8.Minor(MinorEffects.AttackSpeed, "n_4283").At(8.0f, -3.2f).From("n_4284", "berserker.n_4454");
            ring8.Minor(MinorEffects.Stamina, "n_4378").At(8.0f, 3.2f).From("n_4379", "n_4464");

            // Mid nodes set their own tier and rank, so the Keystone default above does not apply
            // to them.
            ring9.Mid(MidTypes.DodgeStaminaUsage, "n_4280").At(9.3f, 0).From("n_4279");
            ring9.Minor(MinorEffects.AttackSpeed, "n_4286").At(9.499f, -4.13f).From("n_4283");
            ring9.Minor(MinorEffects.Stamina, "n_4381").At(9.499f, 4.13f).From("n_4378");

            ring10.Minor(MinorEffects.AttackSpeed, "n_4325").At(10.066f, -7.188f).From("n_4286");
            ring10.Minor(MinorEffects.Stamina, "n_4411").At(10.066f, 7.188f).From("n_4381");

            ring11.Mid(MidTypes.SneakSpeed, "n_4285").At(11.0f, -5.06f).From("n_4286");
            // Mid is given a MinorEffects value here and MidTypes values elsewhere in this file;
            // either kind of value is passed in the same first slot.
            ring11.Mid(MinorEffects.AttackSpeed, "n_4380").At(11.0f, 5.06f).From("n_4381");
            ring11.Mid(MidTypes.SneakDetectionRange, "n_4326").At(11.365f, -8.199f).From("n_4325");
            ring11.Mid(MidTypes.SneakSpeed, "n_4412").At(11.365f, 8.199f).From("n_4411");

            // The spine continues from the ring 9 Mid node n_4280 at 11.5, 0.
            ring12.Mid(MidTypes.SneakDetectionRange, "n_4281").At(11.5f, 0).From("n_4280");

            ring13.Minor(MinorEffects.AttackSpeed, "n_4327").At(12.665f, -9.21f).From("n_4326");
            ring13.Minor(MinorEffects.Stamina, "n_4413").At(12.665f, 9.21f).From("n_4412");
            ring13.Minor(MinorEffects.Stamina, "n_4288").At(12.75f, -5.865f).From("n_4285");
            ring13.Minor(MinorEffects.AttackSpeed, "n_4383").At(12.75f, 5.865f).From("n_4380");

            // Joins the spine chain (n_4281) to the shadow_dash keystone, so the centre line has
            // two sources at this point.
            ring14.Minor(MinorEffects.Stamina, "n_4282").At(13.5f, 0).From("n_4281", "shadow_dash");
            ring14.Mid(MidTypes.SneakDetectionRange, "n_4329").At(13.78f, -12.306f).From("n_4327");
            // Links to the hunter sector as well as to its own n_4413. The unprefixed n_4355 added
            // on ring 33 is a different id.
            ring14.Mid(MidTypes.SneakSpeed, "n_4415").At(13.78f, 12.306f).From("n_4413", "hunter.n_4355");
            ring14.Minor(MinorEffects.AttackSpeed, "n_4328").At(13.822f, -7.877f).From("n_4327");
            ring14.Minor(MinorEffects.Stamina, "n_4414").At(13.822f, 7.877f).From("n_4413");
            ring14.Minor(MinorEffects.Stamina, "n_4287").At(14.5f, -6.67f).From("n_4288");
            ring14.Minor(MinorEffects.AttackSpeed, "n_4382").At(14.5f, 6.67f).From("n_4383");

            // Two parents, so this node can be reached from either of the two ring 14 branches
            // below it.
            ring15.Mid(MidTypes.SneakDetectionRange, "n_4330").At(15.065f, -11.076f).From("n_4329", "n_4328");
            ring15.Mid(MidTypes.SneakSpeed, "n_4416").At(15.065f, 11.076f).From("n_4415", "n_4414");

            ring16.Minor(MinorEffects.AttackSpeed, "n_4300").At(16.227f, -9.621f).From("n_4287");
            ring16.Minor(MinorEffects.Stamina, "n_4395").At(16.227f, 9.621f).From("n_4382");
            ring16.Minor(MinorEffects.Stamina, "n_4290").At(16.25f, -7.295f).From("n_4287");
            ring16.Minor(MinorEffects.AttackSpeed, "n_4385").At(16.25f, 7.295f).From("n_4382");

            ring17.Minor(MinorEffects.AttackSpeed, "n_4331").At(16.726f, -4.653f).From("n_4290");
            ring17.Minor(MinorEffects.Stamina, "n_4417").At(16.726f, 4.653f).From("n_4385");

            ring18.Mid(MinorEffects.AttackSpeed, "n_4332").At(17.818f, -4.651f).From("n_4331");
            ring18.Mid(MinorEffects.AttackSpeed, "n_4418").At(17.818f, 4.651f).From("n_4417");
            // Combines a link into the berserker sector with the local n_4300; the plain n_4455 on
            // ring 37 is a separate id.
            ring18.Mid(MidTypes.SneakSpeed, "n_4299").At(18.0f, -12.6f).From("berserker.n_4455", "n_4300");
            ring18.Mid(MidTypes.DodgeStaminaUsage, "n_4289").At(18.0f, -7.92f).From("n_4290");
            ring18.Mid(MinorEffects.AttackSpeed, "n_4384").At(18.0f, 7.92f).From("n_4385");
            ring18.Mid(MidTypes.SneakDetectionRange, "n_4394").At(18.0f, 12.6f).From("n_4395");
            // Restarts the spine outward from shadow_dash: n_4316 at 18.2, then n_4317 at 20.2,
            // then n_4311 at 22.2.
            ring18.Minor(MinorEffects.Stamina, "n_4316").At(18.2f, 0).From("shadow_dash");
            ring18.Minor(MinorEffects.AttackSpeed, "n_4465").At(18.221f, 17.122f).From("n_4394");

            ring19.Minor(MinorEffects.Stamina, "n_4335").At(19.007f, -3.75f).From("n_4332");
            ring19.Minor(MinorEffects.AttackSpeed, "n_4421").At(19.007f, 3.75f).From("n_4418");
            ring19.Minor(MinorEffects.AttackSpeed, "n_4333").At(19.095f, -5.551f).From("n_4332");
            ring19.Minor(MinorEffects.Stamina, "n_4419").At(19.095f, 5.551f).From("n_4418");

            ring20.Minor(MinorEffects.AttackSpeed, "n_4302").At(19.747f, -14.683f).From("n_4299");
            ring20.Minor(MinorEffects.Stamina, "n_4397").At(19.747f, 14.683f).From("n_4394");
            ring20.Minor(MinorEffects.Stamina, "n_4292").At(19.75f, -8.475f).From("n_4289");
            ring20.Minor(MinorEffects.AttackSpeed, "n_4387").At(19.75f, 8.475f).From("n_4384");
            ring20.Minor(MinorEffects.Stamina, "n_4317").At(20.2f, 0).From("n_4316");
            ring20.Mid(MinorEffects.AttackSpeed, "n_4336").At(20.209f, -2.852f).From("n_4335");
            ring20.Mid(MinorEffects.AttackSpeed, "n_4422").At(20.209f, 2.852f).From("n_4421");
            ring20.Mid(MinorEffects.AttackSpeed, "n_4334").At(20.374f, -6.453f).From("n_4333");
            ring20.Mid(MinorEffects.AttackSpeed, "n_4420").At(20.374f, 6.453f).From("n_4419");

            ring22.Minor(MinorEffects.AttackSpeed, "n_4301").At(21.5f, -16.77f).From("n_4302");
            ring22.Minor(MinorEffects.Stamina, "n_4291").At(21.5f, -9.03f).From("n_4292");
            ring22.Minor(MinorEffects.AttackSpeed, "n_4386").At(21.5f, 9.03f).From("n_4387");
            ring22.Minor(MinorEffects.Stamina, "n_4396").At(21.5f, 16.77f).From("n_4397");
            ring22.Minor(MinorEffects.AttackSpeed, "n_4310").At(22.0f, -4.4f).From("n_4291");
            ring22.Minor(MinorEffects.Stamina, "n_4405").At(22.0f, 4.4f).From("n_4386");
            // A merge point where the spine (n_4317) meets one branch from each side, n_4310 at
            // -4.4 and n_4405 at 4.4.
            ring22.Minor(MinorEffects.Stamina, "n_4311").At(22.2f, 0).From("n_4317", "n_4310", "n_4405");
            // Reached only through the hunter sector, which shares the number 4319 with the local
            // n_4319 added on ring 23.
            ring22.Minor(MinorEffects.AttackSpeed, "n_4466").At(22.458f, 22.155f).From("hunter.n_4319");

            ring23.Minor(MinorEffects.AttackSpeed, "n_4323").At(23.2f, -12.064f).From("n_4291", "cripple");
            ring23.Minor(MinorEffects.Stamina, "n_4409").At(23.2f, 12.064f).From("n_4386", "evasion");
            ring23.Mid(MidTypes.DodgeStaminaUsage, "n_4304").At(23.25f, -18.385f).From("n_4301");
            ring23.Minor(MinorEffects.Stamina, "n_4294").At(23.25f, -9.765f).From("n_4291");
            ring23.Minor(MinorEffects.AttackSpeed, "n_4389").At(23.25f, 9.765f).From("n_4386");
            ring23.Mid(MidTypes.SneakSpeed, "n_4399").At(23.25f, 18.385f).From("n_4396", "n_4466");
            ring23.Minor(MinorEffects.AttackSpeed, "n_4337").At(23.307f, -5.433f).From("n_4310");
            ring23.Minor(MinorEffects.Stamina, "n_4423").At(23.307f, 5.433f).From("n_4405");
            ring23.Minor(MinorEffects.Stamina, "n_4319").At(23.45f, 0).From("n_4311");

            ring24.Minor(MinorEffects.Stamina, "n_4342").At(23.954f, -2.779f).From("n_4337");
            ring24.Minor(MinorEffects.AttackSpeed, "n_4428").At(23.954f, 2.779f).From("n_4423");
            ring24.Mid(MidTypes.SneakDetectionRange, "n_4338").At(24.118f, -8.209f).From("n_4337");
            ring24.Mid(MidTypes.SneakSpeed, "n_4424").At(24.118f, 8.209f).From("n_4423");

            ring25.Minor(MinorEffects.Stamina, "n_4318").At(24.7f, 0).From("n_4319");
            ring25.Mid(MidTypes.SneakSpeed, "n_4429").At(24.704f, 5.541f).From("n_4428", "n_4424");
            ring25.Mid(MidTypes.SneakDetectionRange, "n_4343").At(24.8f, -5.1f).From("n_4342", "n_4338");
            // Spine-anchored like n_4277, but with offsets of -20 and 20 so that this node and
            // n_4398 mirror each other.
            ring25.Minor(MinorEffects.AttackSpeed, "n_4303").Slot(Core.SlotAnchor.Spine, -20).From("n_4304");
            ring25.Minor(MinorEffects.Stamina, "n_4293").At(25.0f, -10.5f).From("n_4294");
            ring25.Minor(MinorEffects.AttackSpeed, "n_4388").At(25.0f, 10.5f).From("n_4389");
            ring25.Minor(MinorEffects.Stamina, "n_4398").Slot(Core.SlotAnchor.Spine, 20).From("n_4399");
            ring25.Minor(MinorEffects.Stamina, "n_4341").At(25.354f, -2.888f).From("n_4342");
            ring25.Minor(MinorEffects.AttackSpeed, "n_4427").At(25.354f, 2.888f).From("n_4428");

            ring26.Minor(MinorEffects.AttackSpeed, "n_4339").At(25.509f, -8.316f).From("n_4338");
            ring26.Minor(MinorEffects.Stamina, "n_4425").At(25.509f, 8.316f).From("n_4424");
            // Both ring 26 Mid nodes here have no From and serve only as sources for n_4345 and
            // n_4431 on ring 27.
            ring26.Mid(MinorEffects.AttackSpeed, "n_4346").At(25.833f, -19.245f);
            ring26.Mid(MinorEffects.AttackSpeed, "n_4432").At(25.833f, 19.245f);
            ring26.Minor(MinorEffects.AttackSpeed, "n_4344").At(25.902f, -13.157f).From("n_4293");
            ring26.Minor(MinorEffects.Stamina, "n_4430").At(25.902f, 13.157f).From("n_4388");
            // Links the spine to the battle_waltz keystone on ring 28, one ring further out.
            ring26.Minor(MinorEffects.Stamina, "n_4320").At(26.10f, 0).From("n_4318", "battle_waltz");
            ring26.Mid(MidTypes.SneakDetectionRange, "n_4340").At(26.101f, -5.650f).From("n_4343", "n_4341", "n_4339");
            ring26.Mid(MidTypes.SneakSpeed, "n_4426").At(26.101f, 5.650f).From("n_4429", "n_4427", "n_4425");

            ring27.Minor(MinorEffects.AttackSpeed, "n_4305").At(26.750f, -21.542f).From("n_4303");
            ring27.Minor(MinorEffects.Stamina, "n_4296").At(26.75f, -11.235f).From("n_4293");
            ring27.Minor(MinorEffects.AttackSpeed, "n_4391").At(26.75f, 11.235f).From("n_4388");
            ring27.Minor(MinorEffects.Stamina, "n_4400").At(26.75f, 21.542f).From("n_4398");
            ring27.Minor(MinorEffects.AttackSpeed, "n_4345").At(26.785f, -17.785f).From("n_4346", "n_4344");
            ring27.Minor(MinorEffects.Stamina, "n_4431").At(26.785f, 17.785f).From("n_4432", "n_4430");
            ring27.Minor(MinorEffects.AttackSpeed, "n_4350").At(27.224f, -8.592f).From("n_4296");
            ring27.Minor(MinorEffects.Stamina, "n_4436").At(27.224f, 8.592f).From("n_4391");
            ring27.Minor(MinorEffects.AttackSpeed, "n_4351").At(27.269f, -4.967f).From("n_4350");
            ring27.Minor(MinorEffects.Stamina, "n_4437").At(27.269f, 4.967f).From("n_4436");

            ring28.Minor(MinorEffects.Stamina, "n_4295").At(28.5f, -11.97f).From("n_4296");
            ring28.Minor(MinorEffects.AttackSpeed, "n_4390").At(28.5f, 11.97f).From("n_4391");

            ring29.Minor(MinorEffects.AttackSpeed, "n_4347").At(28.584f, -21.219f).From("n_4345");
            ring29.Minor(MinorEffects.Stamina, "n_4433").At(28.584f, 21.219f).From("n_4431");
            ring29.Minor(MinorEffects.Stamina, "n_4352").At(28.833f, -8.463f).From("n_4350");
            ring29.Minor(MinorEffects.AttackSpeed, "n_4438").At(28.833f, 8.463f).From("n_4436");
            ring29.Mid(MidTypes.SneakDetectionRange, "n_4353").At(28.891f, -4.841f).From("n_4351", "n_4352");
            ring29.Mid(MidTypes.SneakSpeed, "n_4439").At(28.891f, 4.841f).From("n_4437", "n_4438");

            ring30.Minor(MinorEffects.AttackSpeed, "n_4313").At(29.714f, -9.074f).From("n_4295");
            ring30.Minor(MinorEffects.Stamina, "n_4407").At(29.714f, 9.074f).From("n_4390");
            ring30.Mid(MidTypes.SneakDetectionRange, "n_4354").At(29.768f, -2.974f).From("n_4353");
            ring30.Mid(MidTypes.SneakSpeed, "n_4440").At(29.768f, 2.974f).From("n_4439");
            ring30.Minor(MinorEffects.AttackSpeed, "n_4307").At(30.25f, -24.503f).From("n_4305");
            ring30.Minor(MinorEffects.Stamina, "n_4402").At(30.25f, 24.503f).From("n_4400");

            ring31.Minor(MinorEffects.AttackSpeed, "n_4348").At(30.62f, -22.286f).From("n_4347");
            ring31.Minor(MinorEffects.AttackSpeed, "n_4434").At(30.620f, 22.286f).From("n_4433");
            // Added without From; n_4357 and n_4443 on ring 32 are the only nodes that name them.
            ring31.Mid(MidTypes.DodgeStaminaUsage, "n_4358").At(30.705f, -16.205f);
            ring31.Mid(MidTypes.DodgeStaminaUsage, "n_4444").At(30.705f, 16.205f);
            ring31.Minor(MinorEffects.AttackSpeed, "n_4312").At(31.0f, -6.2f).From("n_4313");
            ring31.Minor(MinorEffects.Stamina, "n_4406").At(31.0f, 6.2f).From("n_4407");
            ring31.Minor(MinorEffects.AttackSpeed, "n_4315").At(31.468f, -3.097f).From("n_4312");
            ring31.Minor(MinorEffects.Stamina, "n_4408").At(31.468f, 3.097f).From("n_4406");

            ring32.Minor(MinorEffects.AttackSpeed, "n_4306").At(32.0f, -25.92f).From("n_4307");
            ring32.Minor(MinorEffects.Stamina, "n_4297").At(32.0f, -13.44f).From("n_4295");
            // Spine slot at offset 0 that merges the left chain (n_4315) and the right chain
            // (n_4408) back into the centre line, which then runs on through n_4321 to n_4322.
            ring32.Minor(MinorEffects.Stamina, "n_4314").Slot(Core.SlotAnchor.Spine, 0).From("n_4315", "n_4408");
            ring32.Minor(MinorEffects.AttackSpeed, "n_4392").At(32.000f, 13.440f).From("n_4390");
            ring32.Minor(MinorEffects.Stamina, "n_4401").At(32.0f, 25.92f).From("n_4402");
            ring32.Minor(MinorEffects.Stamina, "n_4357").At(32.193f, -17.624f).From("n_4358");
            ring32.Minor(MinorEffects.AttackSpeed, "n_4443").At(32.193f, 17.624f).From("n_4444");
            ring32.Mid(MidTypes.DodgeStaminaUsage, "n_4349").At(32.251f, -20.654f).From("n_4348");
            ring32.Mid(MidTypes.DodgeStaminaUsage, "n_4435").At(32.251f, 20.654f).From("n_4434");

            ring33.Minor(MinorEffects.AttackSpeed, "n_4362").At(32.759f, -4.127f).From("n_4315");
            ring33.Minor(MinorEffects.Stamina, "n_4448").At(32.759f, 4.127f).From("n_4408");
            ring33.Minor(MinorEffects.AttackSpeed, "n_4355").At(32.968f, -23.006f).From("n_4306");
            ring33.Minor(MinorEffects.Stamina, "n_4441").At(32.968f, 23.006f).From("n_4401");
            ring33.Minor(MinorEffects.AttackSpeed, "n_4356").At(33.294f, -20.531f).From("n_4357", "n_4355");
            ring33.Minor(MinorEffects.Stamina, "n_4442").At(33.294f, 20.531f).From("n_4443", "n_4441");

            ring34.Mid(MidTypes.DodgeStaminaUsage, "n_4361").At(33.741f, -17.595f).From("n_4356");
            ring34.Mid(MidTypes.DodgeStaminaUsage, "n_4447").At(33.741f, 17.595f).From("n_4442");
            ring34.Minor(MinorEffects.Stamina, "n_4309").At(33.75f, -27.16f).From("n_4306");
            ring34.Minor(MinorEffects.Stamina, "n_4321").At(33.75f, 0).From("n_4314");
            ring34.Minor(MinorEffects.AttackSpeed, "n_4404").At(33.75f, 27.16f).From("n_4401");
            ring34.Minor(MinorEffects.AttackSpeed, "n_4363").At(33.909f, -5.043f).From("n_4362");
            ring34.Minor(MinorEffects.Stamina, "n_4449").At(33.909f, 5.043f).From("n_4448");

            ring35.Minor(MinorEffects.Stamina, "n_4364").At(34.626f, -7.804f).From("n_4363");
            ring35.Minor(MinorEffects.AttackSpeed, "n_4450").At(34.626f, 7.804f).From("n_4449");
            ring35.Minor(MinorEffects.AttackSpeed, "n_4367").At(35.25f, -3.785f).From("n_4363");
            ring35.Minor(MinorEffects.Stamina, "n_4453").At(35.25f, 3.785f).From("n_4449");
            ring35.Minor(MinorEffects.Stamina, "n_4359").At(35.391f, -21.787f).From("n_4356");
            ring35.Minor(MinorEffects.AttackSpeed, "n_4445").At(35.391f, 21.787f).From("n_4442");

            ring36.Minor(MinorEffects.Stamina, "n_4308").At(35.5f, -28.4f).From("n_4309");
            ring36.Minor(MinorEffects.Stamina, "n_4298").At(35.5f, -14.91f).From("n_4297");
            ring36.Minor(MinorEffects.AttackSpeed, "n_4393").At(35.5f, 14.91f).From("n_4392");
            ring36.Minor(MinorEffects.AttackSpeed, "n_4403").At(35.5f, 28.4f).From("n_4404");
            ring36.Mid(MidTypes.SneakDetectionRange, "n_4365").At(35.706f, -10.486f).From("n_4364");
            ring36.Mid(MidTypes.SneakSpeed, "n_4451").At(35.706f, 10.486f).From("n_4450");
            ring36.Mid(MidTypes.SneakDetectionRange, "n_4366").At(36.131f, -7.612f).From("n_4364");
            ring36.Mid(MidTypes.SneakSpeed, "n_4452").At(36.131f, 7.612f).From("n_4450");
            // Far-right node reached only from the hunter sector; it in turn feeds n_4410 on ring
            // 37.
            ring36.Minor(MinorEffects.Stamina, "n_4467").At(36.475f, 35.765f).From("hunter.n_4376");

            ring37.Mid(MidTypes.SneakDetectionRange, "n_4368").At(36.596f, -4.043f).From("n_4367");
            ring37.Mid(MidTypes.SneakSpeed, "n_4454").At(36.596f, 4.043f).From("n_4453");
            ring37.Minor(MinorEffects.AttackSpeed, "n_4369").At(37.198f, -11.131f).From("n_4298");
            ring37.Minor(MinorEffects.Stamina, "n_4455").At(37.198f, 11.131f).From("n_4393");
            ring37.Minor(MinorEffects.Stamina, "n_4324").At(37.2f, -32.364f).From("n_4308", "lethal_patience");
            ring37.Minor(MinorEffects.AttackSpeed, "n_4410").At(37.2f, 32.364f).From("n_4403", "n_4467", "weapon_swap");
            // Starts the inner ring 37 chains from the battle_rhythm and feint keystones, with no
            // other source.
            ring37.Minor(MinorEffects.Stamina, "n_4373").At(37.272f, -6.271f).From("battle_rhythm");
            ring37.Minor(MinorEffects.AttackSpeed, "n_4459").At(37.272f, 6.271f).From("feint");
            // Links the inner chains to the peak_condition and weapon_flow keystones, one on each
            // side.
            ring37.Minor(MinorEffects.Stamina, "n_4377").At(37.467f, -23.652f).From("n_4359", "peak_condition");
            ring37.Minor(MinorEffects.AttackSpeed, "n_4463").At(37.467f, 23.652f).From("n_4445", "weapon_flow");

            ring38.Mid(MidTypes.DodgeStaminaUsage, "n_4370").At(37.686f, -8.942f).From("n_4369");
            ring38.Mid(MidTypes.DodgeStaminaUsage, "n_4456").At(37.686f, 8.942f).From("n_4455");
            // The last spine node. It has two sources, the chain from n_4321 and the duel_series
            // keystone.
            ring38.Minor(MinorEffects.Stamina, "n_4322").At(37.7f, 0).From("n_4321", "duel_series");
            ring38.Minor(MinorEffects.AttackSpeed, "n_4371").At(38.202f, -6.759f).From("n_4373", "n_4370");
            ring38.Minor(MinorEffects.Stamina, "n_4457").At(38.202f, 6.759f).From("n_4459", "n_4456");

            ring39.Minor(MinorEffects.AttackSpeed, "n_4372").At(38.862f, -8.386f).From("n_4371", "battle_rhythm");
            ring39.Minor(MinorEffects.Stamina, "n_4458").At(38.862f, 8.386f).From("n_4457", "feint");

            // The last Mid pair on ring 40 ends the inner side chains at plus and minus 8.684.
            ring40.Mid(MidTypes.DodgeStaminaUsage, "n_4375").At(39.839f, -8.684f).From("n_4372");
            ring40.Mid(MidTypes.DodgeStaminaUsage, "n_4461").At(39.839f, 8.684f).From("n_4458");

            // Called once, after every node and link above has been declared on the bucket. Each
            // unprefixed id given to From names a node added on an earlier line of this method.
            bucket.RegisterAll();
        }
    }
}
