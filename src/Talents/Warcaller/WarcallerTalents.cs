/*
 * Builds the Warcaller main-wheel talent graph as one fixed table of calls on a local bucket. The
 * bucket is opened for the sector first. Eleven named nodes carrying stat and flag effects are
 * declared next. Then a trunk of Minor and Mid nodes is laid out ring by ring, each linked by From
 * to earlier ids or to the named nodes, and RegisterAll commits the lot. All shared state lives in
 * the local `t`, so every node call has to sit between ForSector and RegisterAll.
 */
using Core;
using Talents.Shared;

namespace Talents.Warcaller;

/// <summary>
/// Holds no fields, so each call to Register builds a fresh bucket from scratch. What a second call
/// does to already-registered nodes is up to TalentBucket.
/// </summary>
public static class WarcallerTalents
{
    /// <summary>
    /// Public entry point; it only forwards to the private builder.
    /// </summary>
    public static void Register() => BuildWarcaller();

    /// <summary>
    /// Declaration order matters for readers and for the graph: named nodes come first so that
    /// trunk nodes further down can name them in From. Every unprefixed id passed to From in this
    /// method is declared above the line that uses it.
    /// </summary>
    private static void BuildWarcaller()
    {
        // Opens the bucket for the "warcaller" sector and its "main_wheel" layout; every Ring call
        // below goes through this instance.
        var t = TalentBucket.ForSector("warcaller", "main_wheel");
        // Sets defaults once, before any node is added, so they are in place for every later Add,
        // Minor and Mid call on the bucket.
        t.DefaultRank(1).DefaultTier(NodeTier.Keystone);

        // Named clusters.
        t.Ring(17).Add("warband").At(16.600f, 0f)
            .Effect(new PercentStatEffect("warcaller_warband_per_player_pct", 0.05f, 0f));

        // Seafarer and Demoralize form a mirrored pair on ring 18: same first coordinate 18.200,
        // with the second coordinate +7.280 and -7.280. The three effects stack on one node, and
        // the FlagEffect uses 1 as its value.
        t.Ring(18).Add("seafarer", out var seafarer).At(18.200f, 7.280f)
            .Effect(new PercentStatEffect("warcaller_seafarer_ship_speed_pct", 0.5f, 0f))
            .Effect(new PercentStatEffect("warcaller_seafarer_wet_speed_pct", 0.1f, 0f))
            .Effect(new FlagEffect("warcaller_seafarer_wet_immune", 1));

        // Battle March mirrors Frost Emperor at (35.902, ±19.917); trunk node n_4439 links to this
        // one and n_4358 to the other.
        t.Ring(36).Add("battle_march", out var battleMarch).At(35.902f, 19.917f)
            .Effect(new PercentStatEffect("warcaller_battle_march_pct", 0.10f, 0f));

        // Placed with Slot on the spine anchor at offset 0 rather than by explicit coordinates.
        // Trunk nodes n_4309 and n_4330 both name it in From.
        t.Ring(36).Add("chain_lightning", out var chain).Slot(SlotAnchor.Spine, 0)
            .Effect(new FlagEffect("warcaller_chain_lightning", 1))
            .Effect(new PercentStatEffect("warcaller_chain_lightning_armor_pct", 0.30f, 0f));

        // Divine Favor mirrors Necromancer at (39, ±33.54). Each is reached only through one trunk
        // node listing it: n_4462 and n_4381 respectively.
        t.Ring(39).Add("divine_favor", out var divineFavor).At(39f, 33.54f)
            .Effect(new PercentStatEffect("warcaller_divine_favor_pct", 0.25f, 0f))
            .Effect(new FlagEffect("warcaller_divine_favor_cycle", 1));

        // Lifeline sits on the zero line at 21.3. Spine node n_4471 hangs directly off it, and the
        // ±2 spine pair later branches from there.
        t.Ring(21).Add("lifeline", out var lifeline).At(21.300f, 0f)
            .Effect(new FlagEffect("warcaller_lifeline", 1))
            .Effect(new PercentStatEffect("warcaller_lifeline_heal_pct", 0.10f, 0f));

        // Carries one effect, a slow percentage of 0.25f; its mirror on the other side, Battle
        // March, also has a single effect.
        t.Ring(36).Add("frost_emperor", out var frostEmperor).At(35.902f, -19.917f)
            .Effect(new PercentStatEffect("warcaller_frost_emperor_slow_pct", 0.25f, 0f));

        // Carries one effect, a chance of 0.20f written as a fraction like the other percent
        // values.
        t.Ring(39).Add("necromancer", out var necromancer).At(39f, -33.54f)
            .Effect(new PercentStatEffect("warcaller_necromancer_chance", 0.20f, 0f));

        // Outermost named node, at 39.8 on ring 40. Only spine node n_4330 links to it, together
        // with Chain Lightning.
        t.Ring(40).Add("storm_lord", out var stormLord).At(39.8f, 0f)
            .Effect(new FlagEffect("warcaller_storm_lord", 1))
            .Effect(new PercentStatEffect("warcaller_storm_lord_damage_pct", 0.20f, 0f));

        // Demoralize is the negative-side twin of Seafarer; trunk nodes n_4331 and n_4312 both
        // name it.
        t.Ring(18).Add("demoralize", out var demoralize).At(18.200f, -7.280f)
            .Effect(new FlagEffect("warcaller_demoralize", 1))
            .Effect(new PercentStatEffect("warcaller_demoralize_damage_pct", 0.10f, 0f));

        // Banner Bearer on the zero line at 31.6 is one of the four parents of n_4318.
        t.Ring(32).Add("banner_bearer", out var bannerBearer).At(31.600f, 0f)
            .Effect(new FlagEffect("warcaller_banner_bearer", 1))
            .Effect(new PercentStatEffect("warcaller_banner_bearer_amplify_pct", 0.50f, 0f));

        // Trunk.
        t.Ring(1).Minor(MinorEffects.Hp, "n_4286").At(1.25f, 0f);
        // The chain starts at n_4286 on ring 1, which has no From and is the only trunk node on
        // the zero line without one. n_4287 is the first spine-slotted trunk node.
        t.Ring(3).Minor(MinorEffects.Hp, "n_4287").Slot(SlotAnchor.Spine, 0).From("n_4286");
        // Across the trunk, the first At value stays within about one unit of the ring number
        // (ring 5 at 5.20, ring 40 at 39.588). The second value appears with opposite signs on
        // mirrored pairs.
        t.Ring(5).Minor(MinorEffects.Hp, "n_4288").At(5.20f, 0f).From("n_4287");
        t.Ring(7).Minor(MinorEffects.Hp, "n_4290").At(6.60f, 0f).From("n_4288");
        // Declared without From. It joins the graph only because n_4405 lists it as a parent. The
        // same pattern repeats for n_4464, n_4343/n_4424, n_4356/n_4437, n_4365/n_4446 and
        // n_4363/n_4444.
        t.Ring(7).Minor(MinorEffects.Hp, "n_4463").At(7.353f, 7.426f);
        // Ids with a dotted prefix such as "cultist.n_4448" are separate strings from local ids.
        // This one is distinct from the local n_4448 declared on ring 36, so the prefix must stay
        // exactly as written.
        t.Ring(8).Minor(MinorEffects.Hp, "n_4320").At(7.60f, -3.344f)
            .From("n_4288", "cultist.n_4448");
        t.Ring(8).Minor(MinorEffects.Hp, "n_4405").At(7.60f, 3.344f)
            .From("n_4288", "n_4463");
        // Second spine-slotted trunk node, continuing the zero-line chain from n_4290.
        t.Ring(8).Minor(MinorEffects.Hp, "n_4289").Slot(SlotAnchor.Spine, 0).From("n_4290");

        // From here the left (negative) and right (positive) branches grow in parallel. Each
        // side's node names the same-side node from the previous ring.
        t.Ring(10).Mid(MinorEffects.CarryWeight, "n_4321").At(9.6f, -4.416f).From("n_4320");
        t.Ring(10).Mid(MidTypes.RidingSpeed, "n_4406").At(9.6f, 4.416f).From("n_4405");
        t.Ring(10).Mid(MidTypes.RidingSpeed, "n_4291").At(10.4f, 0f).From("n_4289");

        t.Ring(11).Minor(MinorEffects.CarryWeight, "n_4323").At(11.1f, -5.358f).From("n_4321");
        t.Ring(11).Minor(MinorEffects.Hp, "n_4408").At(11.1f, 5.358f).From("n_4406");

        // The zero-line spine continues n_4291 → n_4292 → n_4293, where it meets Warband.
        t.Ring(12).Mid(MidTypes.ElementalDamageTaken, "n_4292").At(12.4f, 0f).From("n_4291");
        t.Ring(13).Minor(MinorEffects.CarryWeight, "n_4322").At(12.6f, -6.3f).From("n_4323");
        t.Ring(13).Minor(MinorEffects.Hp, "n_4407").At(12.6f, 6.3f).From("n_4408");

        // Unparented start of a short side chain; n_4409 on ring 15 joins it with n_4407.
        t.Ring(14).Minor(MinorEffects.CarryWeight, "n_4464").At(14.455f, 13.971f);
        // Two parents: the spine node n_4292 and the named Warband node. Both of the ring-15
        // splits n_4295 and n_4383 grow from here.
        t.Ring(14).Minor(MinorEffects.Hp, "n_4293").At(14.5f, 0f).From("n_4292", "warband");
        // Joins the local branch n_4322 with the prefixed "cultist.n_4449", which is not the local
        // n_4449 declared on ring 34.
        t.Ring(15).Mid(MinorEffects.CarryWeight, "n_4324").At(14.528f, -8.513f).From("n_4322", "cultist.n_4449");
        t.Ring(15).Mid(MidTypes.StaminaRegen, "n_4409").At(14.528f, 8.513f).From("n_4407", "n_4464");
        t.Ring(15).Minor(MinorEffects.CarryWeight, "n_4295").At(15.008f, -3.535f).From("n_4293");
        t.Ring(15).Minor(MinorEffects.Hp, "n_4383").At(15.008f, 3.535f).From("n_4293");

        t.Ring(16).Minor(MinorEffects.CarryWeight, "n_4296").At(15.672f, -7.105f).From("n_4295");
        t.Ring(16).Minor(MinorEffects.Hp, "n_4384").At(15.672f, 7.105f).From("n_4383");
        // Merge point. n_4294 takes both the outer chain (n_4324) and the inner chain (n_4296),
        // and n_4382 mirrors it on the positive side.
        t.Ring(16).Minor(MinorEffects.CarryWeight, "n_4294").At(16.472f, -10.736f).From("n_4324", "n_4296");
        t.Ring(16).Minor(MinorEffects.Hp, "n_4382").At(16.472f, 10.736f).From("n_4409", "n_4384");

        // Links the left branch into Demoralize, and n_4412 links the right branch into Seafarer.
        // These are the only From entries that attach those two named nodes early on.
        t.Ring(17).Minor(MinorEffects.Hp, "n_4331").At(17.309f, -8.994f).From("n_4294", "demoralize");
        t.Ring(17).Minor(MinorEffects.CarryWeight, "n_4412").At(17.309f, 8.994f).From("n_4382", "seafarer");
        t.Ring(18).Minor(MinorEffects.CarryWeight, "n_4298").At(17.933f, -13.417f).From("n_4294");
        t.Ring(18).Minor(MinorEffects.Hp, "n_4386").At(17.933f, 13.417f).From("n_4382");

        // Starts a second zero-line chain from Warband itself. It splits at once into n_4313 and
        // n_4399, which later reach Demoralize and Seafarer again through n_4312 and n_4398.
        t.Ring(18).Minor(MinorEffects.Hp, "n_4311").At(18.5f, 0f).From("warband");
        t.Ring(19).Minor(MinorEffects.Hp, "n_4313").At(19.403f, -4.34f).From("n_4311");
        t.Ring(19).Minor(MinorEffects.CarryWeight, "n_4399").At(19.403f, 4.34f).From("n_4311");

        t.Ring(19).Mid(MinorEffects.CarryWeight, "n_4299").At(19.423f, -16.119f).From("n_4298");
        // "bulwark.n_4300" is a prefixed id, separate from the local n_4300 declared on ring 26.
        t.Ring(19).Mid(MidTypes.RidingSpeed, "n_4387").At(19.423f, 16.119f)
            .From("n_4386", "bulwark.n_4300");
        // Listing Demoralize alongside n_4313 gives this node a second route in from the named
        // cluster.
        t.Ring(20).Minor(MinorEffects.Hp, "n_4312").At(20.484f, -8.718f)
            .From("demoralize", "n_4313");
        t.Ring(20).Minor(MinorEffects.CarryWeight, "n_4398").At(20.484f, 8.718f)
            .From("seafarer", "n_4399");

        t.Ring(21).Minor(MinorEffects.Hp, "n_4325").At(20.592f, -13.701f).From("n_4312");
        t.Ring(21).Minor(MinorEffects.CarryWeight, "n_4410").At(20.592f, 13.701f).From("n_4398");
        t.Ring(21).Minor(MinorEffects.CarryWeight, "n_4337").At(20.747f, -4.339f).From("n_4313");
        t.Ring(21).Minor(MinorEffects.Hp, "n_4418").At(20.747f, 4.339f).From("n_4399");
        // Three parents, one of them prefixed ("cultist.n_4393", not the local n_4393 on ring 29).
        // Its mirror n_4385 has only two.
        t.Ring(21).Minor(MinorEffects.CarryWeight, "n_4297").At(20.934f, -18.84f)
            .From("n_4299", "cultist.n_4393", "n_4325");
        t.Ring(21).Minor(MinorEffects.Hp, "n_4385").At(20.934f, 18.84f)
            .From("n_4387", "n_4410");

        t.Ring(22).Minor(MinorEffects.CarryWeight, "n_4339").At(21.87f, -5.134f).From("n_4337");
        t.Ring(22).Minor(MinorEffects.Hp, "n_4420").At(21.87f, 5.134f).From("n_4418");

        t.Ring(23).Minor(MinorEffects.Hp, "n_4315").At(22.55f, -10.537f).From("n_4312");
        t.Ring(23).Minor(MinorEffects.CarryWeight, "n_4401").At(22.55f, 10.537f).From("n_4398");
        t.Ring(23).Mid(MinorEffects.CarryWeight, "n_4301").At(22.558f, -19.784f).From("n_4297");
        t.Ring(23).Mid(MidTypes.ElementalDamageTaken, "n_4389").At(22.558f, 19.784f).From("n_4385");
        // Unparented pair; each node feeds two later Mid nodes (n_4338 and n_4341 on this side).
        t.Ring(23).Minor(MinorEffects.Hp, "n_4343").At(22.805f, -8.284f);
        t.Ring(23).Minor(MinorEffects.CarryWeight, "n_4424").At(22.805f, 8.284f);
        // Diamond shape: n_4338 merges the ring-22 chain with the unparented n_4343 and then leads
        // on to n_4342. That branch rejoins at n_4340 together with n_4344.
        t.Ring(23).Mid(MidTypes.ElementalDamageTaken, "n_4338").At(22.997f, -5.93f)
            .From("n_4339", "n_4343");
        t.Ring(23).Mid(MidTypes.StaminaRegen, "n_4419").At(22.997f, 5.93f)
            .From("n_4420", "n_4424");

        // Third spine node, hanging only off Lifeline.
        t.Ring(23).Minor(MinorEffects.CarryWeight, "n_4471").Slot(SlotAnchor.Spine, 0).From("lifeline");
        t.Ring(23).Minor(MinorEffects.CarryWeight, "n_4342").At(23.239f, -3.588f).From("n_4338");
        t.Ring(23).Minor(MinorEffects.Hp, "n_4423").At(23.239f, 3.588f).From("n_4419");
        t.Ring(24).Mid(MidTypes.ElementalDamageTaken, "n_4341").At(23.893f, -9.048f).From("n_4343");
        t.Ring(24).Mid(MidTypes.StaminaRegen, "n_4422").At(23.893f, 9.048f).From("n_4424");
        t.Ring(24).Minor(MinorEffects.CarryWeight, "n_4344").At(24.076f, -6.691f).From("n_4341");
        t.Ring(24).Minor(MinorEffects.Hp, "n_4425").At(24.076f, 6.691f).From("n_4422");
        t.Ring(24).Minor(MinorEffects.CarryWeight, "n_4302").At(24.184f, -20.73f).From("n_4301");
        t.Ring(24).Minor(MinorEffects.Hp, "n_4390").At(24.184f, 20.73f).From("n_4389");
        t.Ring(24).Mid(MidTypes.ElementalDamageTaken, "n_4340").At(24.307f, -4.347f)
            .From("n_4342", "n_4344");
        t.Ring(24).Mid(MidTypes.StaminaRegen, "n_4421").At(24.307f, 4.347f)
            .From("n_4423", "n_4425");

        t.Ring(25).Minor(MinorEffects.Hp, "n_4314").At(24.622f, -12.359f).From("n_4315");
        t.Ring(25).Minor(MinorEffects.CarryWeight, "n_4400").At(24.622f, 12.359f).From("n_4401");

        // Offsets -2 and 2 on the same spine anchor place two siblings either side of n_4471. Both
        // then feed n_4328 back on the zero line at 26.7.
        t.Ring(25).Minor(MinorEffects.CarryWeight, "n_4470").Slot(SlotAnchor.Spine, -2).From("n_4471");
        t.Ring(25).Minor(MinorEffects.CarryWeight, "n_4469").Slot(SlotAnchor.Spine, 2).From("n_4471");

        // Parent of n_4345 and n_4304, so this local n_4300 starts two separate outward chains on
        // the negative side.
        t.Ring(26).Minor(MinorEffects.CarryWeight, "n_4300").At(25.812f, -21.677f)
            .From("n_4302");
        t.Ring(26).Minor(MinorEffects.Hp, "n_4388").At(25.812f, 21.677f).From("n_4390");
        t.Ring(26).Minor(MinorEffects.CarryWeight, "n_4317").At(26.366f, -10.516f).From("n_4314");
        t.Ring(26).Minor(MinorEffects.Hp, "n_4403").At(26.366f, 10.516f).From("n_4400");

        // Rejoins the split spine pair. This zero-line chain continues through n_4327 to n_4318.
        t.Ring(27).Minor(MinorEffects.Hp, "n_4328").At(26.7f, 0f).From("n_4470", "n_4469");
        t.Ring(27).Minor(MinorEffects.CarryWeight, "n_4345").At(26.883f, -24.446f).From("n_4300");
        t.Ring(27).Minor(MinorEffects.Hp, "n_4426").At(26.883f, 24.446f).From("n_4388");
        t.Ring(27).Mid(MidTypes.StaminaRegen, "n_4304").At(27.145f, -20.619f).From("n_4300");
        t.Ring(27).Mid(MinorEffects.CarryWeight, "n_4392").At(27.145f, 20.619f).From("n_4388");

        t.Ring(28).Minor(MinorEffects.Hp, "n_4327").At(28.15f, 0f).From("n_4328");
        t.Ring(28).Minor(MinorEffects.CarryWeight, "n_4316").At(28.159f, -8.693f).From("n_4317");
        t.Ring(28).Minor(MinorEffects.Hp, "n_4402").At(28.159f, 8.693f).From("n_4403");

        // The only reference to "cultist.n_4413"; no unprefixed n_4413 is declared in this method.
        t.Ring(28).Mid(MinorEffects.CarryWeight, "n_4346").At(28.183f, -25.659f)
            .From("cultist.n_4413", "n_4345");
        t.Ring(28).Mid(MidTypes.RidingSpeed, "n_4427").At(28.183f, 25.659f).From("n_4426");

        t.Ring(29).Minor(MinorEffects.Hp, "n_4305").At(28.511f, -19.586f).From("n_4304");
        t.Ring(29).Minor(MinorEffects.CarryWeight, "n_4393").At(28.511f, 19.586f).From("n_4392");
        t.Ring(29).Mid(MidTypes.RidingSpeed, "n_4319").At(28.76f, -4.336f).From("n_4316");
        t.Ring(29).Mid(MinorEffects.CarryWeight, "n_4404").At(28.76f, 4.336f).From("n_4402");

        t.Ring(29).Minor(MinorEffects.CarryWeight, "n_4347").At(29.483f, -26.872f)
            .From("n_4346");
        t.Ring(29).Minor(MinorEffects.Hp, "n_4428").At(29.483f, 26.872f).From("n_4427");

        // Widest merge in the trunk, with four parents: the zero-line chain, the inner Mid nodes
        // n_4319 and n_4404, and Banner Bearer.
        t.Ring(30).Minor(MinorEffects.Hp, "n_4318").At(29.5f, 0f)
            .From("n_4327", "n_4319", "n_4404", "banner_bearer");
        t.Ring(30).Mid(MinorEffects.CarryWeight, "n_4351").At(29.527f, -23.903f).From("n_4346");
        t.Ring(30).Mid(MidTypes.RidingSpeed, "n_4432").At(29.527f, 23.903f).From("n_4427");
        t.Ring(30).Minor(MinorEffects.CarryWeight, "n_4465").At(29.631f, -9.336f).From("n_4316");
        t.Ring(30).Minor(MinorEffects.Hp, "n_4466").At(29.631f, 9.336f).From("n_4402");
        t.Ring(30).Minor(MinorEffects.Hp, "n_4303").At(29.904f, -18.571f).From("n_4305");
        t.Ring(30).Minor(MinorEffects.CarryWeight, "n_4391").At(29.904f, 18.571f).From("n_4393");

        t.Ring(31).Minor(MinorEffects.Hp, "n_4307").At(30.733f, -15.891f).From("n_4303");
        t.Ring(31).Minor(MinorEffects.CarryWeight, "n_4395").At(30.733f, 15.891f).From("n_4391");
        t.Ring(31).Minor(MinorEffects.CarryWeight, "n_4348").At(30.783f, -28.085f).From("n_4347");
        t.Ring(31).Minor(MinorEffects.Hp, "n_4429").At(30.783f, 28.085f).From("n_4428");
        // The outer ring-30 Mid nodes feed ring-31 Mids here. Those rejoin n_4348/n_4429 at
        // n_4350/n_4431 on ring 32.
        t.Ring(31).Mid(MinorEffects.CarryWeight, "n_4349").At(30.825f, -25.115f).From("n_4351");
        t.Ring(31).Mid(MidTypes.RidingSpeed, "n_4430").At(30.825f, 25.115f).From("n_4432");
        t.Ring(31).Minor(MinorEffects.CarryWeight, "n_4334").At(30.94f, -22.707f).From("n_4303");
        t.Ring(31).Minor(MinorEffects.Hp, "n_4415").At(30.94f, 22.707f).From("n_4391");
        t.Ring(31).Minor(MinorEffects.CarryWeight, "n_4326").At(31.103f, -9.979f).From("n_4465");
        t.Ring(31).Minor(MinorEffects.Hp, "n_4411").At(31.103f, 9.979f).From("n_4466");

        t.Ring(32).Minor(MinorEffects.Hp, "n_4308").At(31.625f, -13.244f).From("n_4307");
        t.Ring(32).Minor(MinorEffects.CarryWeight, "n_4396").At(31.625f, 13.244f).From("n_4395");
        t.Ring(32).Minor(MinorEffects.CarryWeight, "n_4352").At(32.074f, -16.936f).From("n_4307");
        t.Ring(32).Minor(MinorEffects.Hp, "n_4433").At(32.074f, 16.936f).From("n_4395");
        t.Ring(32).Minor(MinorEffects.Hp, "n_4350").At(32.083f, -29.299f).From("n_4348", "n_4349");
        // Three parents, including "bulwark.n_4331", which differs from the local n_4331 declared
        // on ring 17.
        t.Ring(32).Minor(MinorEffects.CarryWeight, "n_4431").At(32.083f, 29.299f)
            .From("n_4429", "n_4430", "bulwark.n_4331");

        // Merges the inner chain n_4326 with n_4308, the chain coming down from n_4307.
        t.Ring(33).Minor(MinorEffects.CarryWeight, "n_4306").At(32.575f, -10.622f)
            .From("n_4326", "n_4308");
        t.Ring(33).Minor(MinorEffects.Hp, "n_4394").At(32.575f, 10.622f).From("n_4411", "n_4396");
        t.Ring(33).Mid(MinorEffects.CarryWeight, "n_4336").At(32.697f, -25.201f).From("n_4334");
        t.Ring(33).Mid(MidTypes.ElementalDamageTaken, "n_4417").At(32.697f, 25.201f).From("n_4415");
        t.Ring(33).Minor(MinorEffects.CarryWeight, "n_4310").At(32.805f, -7.067f).From("n_4306");
        t.Ring(33).Minor(MinorEffects.Hp, "n_4397").At(32.805f, 7.067f).From("n_4394");
        // Another unparented pair on ring 33. Each node is used by two later Mids: n_4359 and
        // n_4357 on this side, n_4440 and n_4438 on the other.
        t.Ring(33).Minor(MinorEffects.Hp, "n_4356").At(33.145f, -20.902f);
        t.Ring(33).Minor(MinorEffects.CarryWeight, "n_4437").At(33.145f, 20.902f);
        t.Ring(33).Mid(MidTypes.ElementalDamageTaken, "n_4359").At(33.267f, -17.865f)
            .From("n_4352", "n_4356");
        t.Ring(33).Mid(MidTypes.StaminaRegen, "n_4440").At(33.267f, 17.865f)
            .From("n_4433", "n_4437");
        t.Ring(33).Minor(MinorEffects.Hp, "n_4354").At(33.447f, -14.859f).From("n_4359");
        t.Ring(33).Minor(MinorEffects.CarryWeight, "n_4435").At(33.447f, 14.859f).From("n_4440");

        // Zero-line node joining both inner branches with Chain Lightning, which ties the named
        // spine node into the trunk.
        t.Ring(34).Minor(MinorEffects.CarryWeight, "n_4309").At(33.5f, 0f)
            .From("n_4310", "n_4397", "chain_lightning");
        t.Ring(34).Mid(MidTypes.ElementalDamageTaken, "n_4357").At(33.934f, -24.415f).From("n_4356");
        t.Ring(34).Mid(MidTypes.StaminaRegen, "n_4438").At(33.934f, 24.415f).From("n_4437");
        t.Ring(34).Minor(MinorEffects.Hp, "n_4368").At(34.22f, -9.515f).From("n_4310");
        // This local n_4449 is a different id from "cultist.n_4449" used earlier. Renaming either
        // one would break only the links that spell it that way.
        t.Ring(34).Minor(MinorEffects.CarryWeight, "n_4449").At(34.22f, 9.515f).From("n_4397");

        t.Ring(34).Minor(MinorEffects.CarryWeight, "n_4335").At(34.5f, -27.6f).From("n_4336");
        t.Ring(34).Minor(MinorEffects.Hp, "n_4416").At(34.5f, 27.6f).From("n_4417");
        t.Ring(35).Mid(MidTypes.ElementalDamageTaken, "n_4355").At(34.501f, -12.745f).From("n_4354");
        t.Ring(35).Mid(MidTypes.StaminaRegen, "n_4436").At(34.501f, 12.745f).From("n_4435");
        // Frost Emperor attaches here next to n_4359; its mirror n_4439 attaches Battle March.
        t.Ring(35).Minor(MinorEffects.CarryWeight, "n_4358").At(34.609f, -18.91f)
            .From("n_4359", "frost_emperor");
        t.Ring(35).Minor(MinorEffects.Hp, "n_4439").At(34.609f, 18.91f)
            .From("n_4440", "battle_march");
        t.Ring(35).Minor(MinorEffects.CarryWeight, "n_4369").At(35.152f, -7.569f).From("n_4368");
        t.Ring(35).Minor(MinorEffects.Hp, "n_4450").At(35.152f, 7.569f).From("n_4449");

        t.Ring(36).Minor(MinorEffects.CarryWeight, "n_4376").At(35.536f, -26.472f).From("n_4335");
        t.Ring(36).Minor(MinorEffects.Hp, "n_4457").At(35.536f, 26.472f).From("n_4416");
        t.Ring(36).Minor(MinorEffects.Hp, "n_4360").At(35.66f, -11.971f).From("n_4368");
        t.Ring(36).Minor(MinorEffects.CarryWeight, "n_4441").At(35.66f, 11.971f).From("n_4449");
        t.Ring(36).Minor(MinorEffects.CarryWeight, "n_4367").At(35.683f, -16.375f).From("n_4360");
        // The local n_4448 is distinct from "cultist.n_4448" named by n_4320. Only n_4447 on ring
        // 37 lists this local node.
        t.Ring(36).Minor(MinorEffects.Hp, "n_4448").At(35.683f, 16.375f).From("n_4441");
        t.Ring(36).Mid(MidTypes.StaminaRegen, "n_4380").At(35.924f, -23.722f).From("n_4376");
        t.Ring(36).Mid(MidTypes.RidingSpeed, "n_4461").At(35.924f, 23.722f).From("n_4457");
        t.Ring(36).Mid(MidTypes.ElementalDamageTaken, "n_4373").At(36.161f, -4.758f).From("n_4369");
        t.Ring(36).Mid(MidTypes.StaminaRegen, "n_4454").At(36.161f, 4.758f).From("n_4450");

        t.Ring(37).Minor(MinorEffects.Hp, "n_4377").At(36.729f, -29.066f).From("n_4376");
        t.Ring(37).Minor(MinorEffects.CarryWeight, "n_4458").At(36.729f, 29.066f).From("n_4457");
        t.Ring(37).Minor(MinorEffects.Hp, "n_4370").At(36.829f, -7.867f).From("n_4369");
        t.Ring(37).Minor(MinorEffects.CarryWeight, "n_4451").At(36.829f, 7.867f).From("n_4450");
        // Unparented pair; n_4366 and n_4364 use n_4365, while n_4447 and n_4445 use n_4446.
        t.Ring(37).Minor(MinorEffects.CarryWeight, "n_4365").At(36.839f, -16.351f);
        t.Ring(37).Minor(MinorEffects.Hp, "n_4446").At(36.839f, 16.351f);
        t.Ring(37).Mid(MidTypes.RidingSpeed, "n_4366").At(37.302f, -19.911f).From("n_4367", "n_4365");
        t.Ring(37).Mid(MidTypes.RidingSpeed, "n_4447").At(37.302f, 19.911f).From("n_4448", "n_4446");
        t.Ring(37).Minor(MinorEffects.CarryWeight, "n_4379").At(37.334f, -24.6f).From("n_4380");
        t.Ring(37).Minor(MinorEffects.Hp, "n_4460").At(37.334f, 24.6f).From("n_4461");
        t.Ring(37).Minor(MinorEffects.Hp, "n_4361").At(37.41f, -10.484f).From("n_4360");
        t.Ring(37).Minor(MinorEffects.CarryWeight, "n_4442").At(37.41f, 10.484f).From("n_4441");
        t.Ring(38).Minor(MinorEffects.CarryWeight, "n_4374").At(37.667f, -4.229f).From("n_4373");
        t.Ring(38).Minor(MinorEffects.Hp, "n_4455").At(37.667f, 4.229f).From("n_4454");
        t.Ring(38).Minor(MinorEffects.Hp, "n_4363").At(37.769f, -13.104f);
        t.Ring(38).Minor(MinorEffects.CarryWeight, "n_4444").At(37.769f, 13.104f);
        // Closes the outermost negative loop: n_4377 and n_4379 both come from the n_4376 chain.
        // n_4381 then leads on to Necromancer.
        t.Ring(38).Mid(MidTypes.ElementalDamageTaken, "n_4378").At(37.816f, -27.89f).From("n_4377", "n_4379");
        t.Ring(38).Mid(MidTypes.RidingSpeed, "n_4459").At(37.816f, 27.89f).From("n_4458", "n_4460");

        // Last spine node, linking the two named spine-side nodes Chain Lightning and Storm Lord
        // to each other through the trunk.
        t.Ring(38).Minor(MinorEffects.CarryWeight, "n_4330").Slot(SlotAnchor.Spine, 0)
            .From("chain_lightning", "storm_lord");
        // The only trunk link to Necromancer; n_4462 on the other side is the only link to Divine
        // Favor.
        t.Ring(38).Minor(MinorEffects.Hp, "n_4381").At(38.393f, -30.704f)
            .From("n_4378", "necromancer");
        t.Ring(38).Minor(MinorEffects.CarryWeight, "n_4462").At(38.393f, 30.704f)
            .From("n_4459", "divine_favor");
        t.Ring(38).Minor(MinorEffects.Hp, "n_4371").At(38.417f, -8.248f).From("n_4370");
        t.Ring(38).Minor(MinorEffects.CarryWeight, "n_4452").At(38.417f, 8.248f).From("n_4451");
        t.Ring(38).Mid(MidTypes.StaminaRegen, "n_4364").At(38.428f, -16.613f).From("n_4365", "n_4363");
        t.Ring(38).Mid(MidTypes.RidingSpeed, "n_4445").At(38.428f, 16.613f).From("n_4446", "n_4444");

        // Both ring-39 Mids share parent n_4363 or n_4444 with the ring-38 Mid on the same side.
        t.Ring(39).Mid(MidTypes.RidingSpeed, "n_4362").At(39.289f, -12.768f).From("n_4361", "n_4363");
        t.Ring(39).Mid(MidTypes.RidingSpeed, "n_4443").At(39.289f, 12.768f).From("n_4442", "n_4444");
        t.Ring(40).Mid(MidTypes.ElementalDamageTaken, "n_4375").At(39.588f, -4.669f).From("n_4374");
        t.Ring(40).Mid(MidTypes.StaminaRegen, "n_4456").At(39.588f, 4.669f).From("n_4455");
        // Final merges on ring 40, each taking the inner chain and the ring-40 Mid just above.
        // n_4372 and n_4453 have no children in this method.
        t.Ring(40).Mid(MidTypes.ElementalDamageTaken, "n_4372").At(39.863f, -9.9f).From("n_4371", "n_4375");
        t.Ring(40).Mid(MidTypes.StaminaRegen, "n_4453").At(39.863f, 9.9f).From("n_4452", "n_4456");

        // Commits everything added to the bucket. A node added after this call would not be
        // covered by this RegisterAll.
        t.RegisterAll();
    }
}
