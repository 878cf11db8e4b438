/*
 * Builds the hunter talent wheel in one static pass. Register hands off to BuildHunter, which
 * opens a bucket for the hunter sector's main_wheel, sets its defaults, fetches ring handles 1 to
 * 40 and then declares nodes on those rings. Named nodes carry flag, percent and flat stat
 * effects, while the numbered minor and mid nodes each take one effect value and list, through
 * From, the ids they connect to. Positions come either from an At coordinate pair or from a Slot
 * on the spine. RegisterAll closes the build after every node call.
 */
using Talents.Shared;
using Core;
namespace Talents.Hunter;

/// <summary>
/// Holds no state of its own; all wheel data lives in the bucket created inside BuildHunter.
/// </summary>
public static class HunterTalents
{
    /// <summary>
    /// Public entry point, with the whole build delegated to BuildHunter.
    /// </summary>
    public static void Register() => BuildHunter();

    private static void BuildHunter()
    {
        // Every node below is declared through w or through a ring handle obtained from w, so the
        // sector and wheel names passed here apply to all of them.
        var w = TalentBucket.ForSector("hunter", "main_wheel");
        // Defaults are set before the first node call, so every Add, Minor and Mid below is
        // created after them.
        w.DefaultRank(1).DefaultTier(NodeTier.Keystone);
        // Handles are fetched up front so that node calls can be grouped by role rather than by
        // ring. A node's ring is whichever handle it is called on, and its first At coordinate
        // tracks that ring number: r27 nodes sit at 27.2 and deadeye on r40 sits at 39.8.
        var r1 = w.Ring(1); var r2 = w.Ring(2); var r3 = w.Ring(3); var r4 = w.Ring(4); var r5 = w.Ring(5);
        var r6 = w.Ring(6); var r7 = w.Ring(7); var r8 = w.Ring(8); var r9 = w.Ring(9); var r10 = w.Ring(10);
        var r11 = w.Ring(11); var r12 = w.Ring(12); var r13 = w.Ring(13); var r14 = w.Ring(14); var r15 = w.Ring(15);
        var r16 = w.Ring(16); var r17 = w.Ring(17); var r18 = w.Ring(18); var r19 = w.Ring(19); var r20 = w.Ring(20);
        var r21 = w.Ring(21); var r22 = w.Ring(22); var r23 = w.Ring(23); var r24 = w.Ring(24); var r25 = w.Ring(25);
        var r26 = w.Ring(26); var r27 = w.Ring(27); var r28 = w.Ring(28); var r29 = w.Ring(29); var r30 = w.Ring(30);
        var r31 = w.Ring(31); var r32 = w.Ring(32); var r33 = w.Ring(33); var r34 = w.Ring(34); var r35 = w.Ring(35);
        var r36 = w.Ring(36); var r37 = w.Ring(37); var r38 = w.Ring(38); var r39 = w.Ring(39); var r40 = w.Ring(40);

        // Keystones are declared first, each with Add and with no From call. Minor nodes further
        // down name these ids (staggering_shot, double_shot, hawk_eye and so on) in their own From
        // lists, so renaming an Add id means updating those strings as well.
        r16.Add("staggering_shot").Slot(SlotAnchor.Spine, 0)
           .Effect(new PercentStatEffect("hunter_staggering_shot_stagger_pct", 3f, 0f));

        // The zoom entry below is the only effect here with a nonzero second number: it passes 0
        // and -30. Every other effect passes 0 as its second value.
        r26.Add("hawk_eye", out var hawkEye).Slot(SlotAnchor.Spine, 0)
           .Effect(new FlagEffect("hunter_hawk_eye", 1))
           .Effect(new PercentStatEffect("hunter_hawk_eye_distance_damage_pct", 0.55f, 0f))
           .Effect(new FlatStatEffect("hunter_hawk_eye_zoom_fov", 0f, -30f));

        // explosive_shot and triple_shot share ring 27 at 27.2 with opposite second coordinates,
        // 6.528 and -6.528. quiver_economy and double_shot use the same mirroring on ring 24 at
        // ±7.552.
        r27.Add("explosive_shot", out var explosiveShot).At(27.2f, 6.528f)
           .Effect(new FlagEffect("hunter_explosive_shot", 1))
           .Effect(new PercentStatEffect("hunter_explosive_shot_damage_pct", 0.5f, 0f));
        r24.Add("quiver_economy", out var quiverEconomy).At(23.6f, 7.552f)
           .Effect(new PercentStatEffect("quiver_economy_chance", 0.35f, 0f));
        // hunters_mark and hit_and_run mirror each other at ±27.9 on ring 31. They are joined to
        // the wheel through n_4416 and n_4343, which list them in their From calls on ring 29.
        r31.Add("hunters_mark").At(31f, 27.9f)
           .Effect(new FlagEffect("hunter_hunters_mark", 1))
           .Effect(new FlatStatEffect("hunter_hunters_mark_stamina", 2f, 0));
        r31.Add("hit_and_run", out var hitAndRun).At(31f, -27.9f)
           .Effect(new PercentStatEffect("hunter_after_attack_move_speed_pct", 0.35f, 0f));
        // quickshot and pack_leader mirror each other at ±32.928 on ring 39. They are reached
        // through n_4384 and n_4457 on ring 38.
        r39.Add("quickshot", out var quickshot).At(39.2f, -32.928f)
           .Effect(new FlagEffect("quickshot", 1))
           .Effect(new PercentStatEffect("hunter_quickshot_damage_pct", 0.5f, 0f));
        r39.Add("pack_leader").At(39.2f, 32.928f)
           .Effect(new PercentStatEffect("hunter_pack_leader_damage_pct", 0.3f, 0f));
        // deadeye sits on the zero axis at 39.8, outermost of the keystones, and carries three
        // percent effects of 1 each. n_4332 is the spine node that lists it.
        r40.Add("deadeye", out var deadeye).At(39.8f, 0f)
           .Effect(new PercentStatEffect("hunter_power_draw_duration_pct", 1f, 0f))
           .Effect(new PercentStatEffect("hunter_power_draw_damage_pct", 1f, 0f))
           .Effect(new PercentStatEffect("hunter_deadeye_armor_pen_pct", 1f, 0f));
        // Each of these two keystones pairs a chance effect with a damage percent. n_4334 lists
        // both of them, while n_4333 lists only double_shot.
        r24.Add("double_shot", out var doubleShot).At(23.6f, -7.552f)
           .Effect(new PercentStatEffect("hunter_double_shot_chance", 0.5f, 0f))
           .Effect(new PercentStatEffect("hunter_double_shot_damage_pct", 0.2f, 0f));
        r27.Add("triple_shot", out var tripleShot).At(27.2f, -6.528f)
           .Effect(new PercentStatEffect("hunter_triple_shot_chance", 0.5f, 0f))
           .Effect(new PercentStatEffect("hunter_triple_shot_damage_pct", 0.2f, 0f));

        // First minor, placed at 1.25, 0 with no From. The spine chain n_4297, n_4298, n_4299
        // continues outward from it, with each node naming the previous id.
        r1.Minor(MinorEffects.PhysDamage, "n_4296").At(1.25f, 0f);
        // Slot(SlotAnchor.Spine, 0) stands in for an At call on some spine nodes; the neighbours
        // of this node on the same axis use At with a second coordinate of 0.
        r3.Minor(MinorEffects.PhysDamage, "n_4297").Slot(SlotAnchor.Spine, 0).From("n_4296");
        r5.Minor(MinorEffects.PhysDamage, "n_4298").At(5.2f, 0f).From("n_4297");
        // From here most nodes come in mirrored pairs that share the first coordinate and negate
        // the second. For example, n_4305 at 6.472, -1.632 and n_4386 at 6.472, 1.632 both come
        // from n_4298. Keeping that mirror means changing both entries of a pair.
        r6.Minor(MinorEffects.Stamina, "n_4305").At(6.472f, -1.632f).From("n_4298");
        r6.Minor(MinorEffects.PhysDamage, "n_4386").At(6.472f, 1.632f).From("n_4298");
        // Declared without From. It is tied in only because n_4385, two lines down, lists it.
        r7.Minor(MinorEffects.Stamina, "n_4458").At(7.353f, 7.167f);
        r7.Minor(MinorEffects.PhysDamage, "n_4299").At(7.4f, 0f).From("n_4298");
        // From accepts several ids. Here one id is local (n_4305), and the other carries a
        // valkyrie. prefix that no node in this method declares.
        r8.Minor(MinorEffects.Stamina, "n_4304").At(7.8f, -3.276f).From("n_4305", "valkyrie.n_4464");
        r8.Minor(MinorEffects.PhysDamage, "n_4385").At(7.8f, 3.276f).From("n_4386", "n_4458");
        r9.Minor(MinorEffects.Stamina, "n_4466").At(9.237f, -3.768f).From("n_4304");
        r9.Minor(MinorEffects.PhysDamage, "n_4465").At(9.237f, 3.768f).From("n_4385");
        // Continues the spine from n_4299. The chain then runs through n_4301, n_4302 and n_4303
        // toward staggering_shot on ring 16.
        r10.Mid(MidTypes.RangedKnockback, "n_4300").At(9.8f, 0f).From("n_4299");
        r11.Mid(MinorEffects.Stamina, "n_4306").At(10.659f, -4.423f).From("n_4466");
        r11.Mid(MidTypes.DrawStamina, "n_4387").At(10.659f, 4.423f).From("n_4465");
        // n_4354 and its mirror n_4427 have no From. They are linked later when n_4355 and n_4428
        // list them together with n_4353 and n_4426.
        r11.Mid(MidTypes.RunStaminaUsage, "n_4354").At(11.252f, -10.165f);
        r11.Mid(MidTypes.RangedKnockback, "n_4427").At(11.252f, 10.165f);
        r12.Minor(MinorEffects.Stamina, "n_4308").At(11.986f, -6.278f).From("n_4306");
        r12.Minor(MinorEffects.PhysDamage, "n_4389").At(11.986f, 6.278f).From("n_4387");
        r12.Minor(MinorEffects.PhysDamage, "n_4301").Slot(SlotAnchor.Spine, 0).From("n_4300");
        r13.Minor(MinorEffects.Stamina, "n_4353").At(12.584f, -9.355f).From("n_4308");
        r13.Minor(MinorEffects.PhysDamage, "n_4426").At(12.584f, 9.355f).From("n_4389");
        r13.Minor(MinorEffects.Stamina, "n_4355").At(12.815f, -11.715f).From("n_4354", "n_4353");
        r13.Minor(MinorEffects.PhysDamage, "n_4428").At(12.815f, 11.715f).From("n_4427", "n_4426");
        // This pair also has no From. n_4349 and n_4422 on ring 14 name them as sources.
        r13.Mid(MidTypes.DrawStamina, "n_4350").At(13.152f, -4.039f);
        r13.Mid(MidTypes.RangedKnockback, "n_4423").At(13.152f, 4.039f);
        r13.Minor(MinorEffects.PhysDamage, "n_4302").At(13.3f, 0f).From("n_4301");
        r14.Minor(MinorEffects.PhysDamage, "n_4307").At(13.5f, -8.37f).From("n_4308");
        r14.Minor(MinorEffects.Stamina, "n_4388").At(13.5f, 8.37f).From("n_4389");
        r14.Mid(MidTypes.RunStaminaUsage, "n_4356").At(14.152f, -11.038f).From("n_4355");
        r14.Mid(MidTypes.DrawStamina, "n_4429").At(14.152f, 11.038f).From("n_4428");
        r14.Minor(MinorEffects.PhysDamage, "n_4349").At(14.305f, -7.13f).From("n_4350");
        r14.Minor(MinorEffects.Stamina, "n_4422").At(14.305f, 7.13f).From("n_4423");
        // Lists both the spine chain end n_4302 and staggering_shot, joining the inner spine to
        // that keystone.
        r15.Minor(MinorEffects.PhysDamage, "n_4303").At(14.7f, 0f).From("n_4302", "staggering_shot");
        r15.Minor(MinorEffects.PhysDamage, "n_4310").At(15.24f, -10.808f).From("n_4307");
        r15.Minor(MinorEffects.Stamina, "n_4391").At(15.24f, 10.808f).From("n_4388");
        r16.Minor(MinorEffects.Stamina, "n_4348").At(15.953f, -7.899f).From("n_4349");
        r16.Minor(MinorEffects.PhysDamage, "n_4421").At(15.953f, 7.899f).From("n_4422");
        r16.Minor(MinorEffects.Stamina, "n_4347").At(16.366f, -10.159f).From("n_4348");
        r16.Minor(MinorEffects.PhysDamage, "n_4420").At(16.366f, 10.159f).From("n_4421");
        r17.Minor(MinorEffects.PhysDamage, "n_4309").At(17f, -13.26f).From("n_4310", "n_4347");
        r17.Minor(MinorEffects.Stamina, "n_4390").At(17f, 13.26f).From("n_4391", "n_4420");
        r17.Mid(MidTypes.DrawStamina, "n_4351").At(17.163f, -5.912f).From("n_4348");
        r17.Mid(MidTypes.RangedKnockback, "n_4424").At(17.163f, 5.912f).From("n_4421");
        r17.Mid(MidTypes.DrawStamina, "n_4352").At(17.389f, -2.326f).From("n_4351");
        r17.Mid(MidTypes.RangedKnockback, "n_4425").At(17.389f, 2.326f).From("n_4424");
        // A new spine run starts from staggering_shot. It passes through n_4316, then splits and
        // fans out to both sides on ring 19.
        r17.Minor(MinorEffects.PhysDamage, "n_4317").At(17.4f, 0f).From("staggering_shot");
        // valkyrie.n_4465 is a different string from the local n_4465 declared earlier, so the
        // prefix is what picks the referenced node.
        r19.Mid(MidTypes.RunStaminaUsage, "n_4312").At(18.646f, -15.457f).From("n_4309", "valkyrie.n_4465");
        // The cultist. prefixed id, like the valkyrie ones, is not declared in this method.
        r19.Mid(MinorEffects.Stamina, "n_4393").At(18.646f, 15.457f).From("n_4390", "cultist.n_4312");
        r19.Minor(MinorEffects.PhysDamage, "n_4316").At(18.8f, 0f).From("n_4317");
        r19.Mid(MinorEffects.Stamina, "n_4315").At(18.85f, -3.205f).From("n_4316");
        r19.Mid(MidTypes.RangedKnockback, "n_4396").At(18.85f, 3.205f).From("n_4316");
        r19.Minor(MinorEffects.Stamina, "n_4314").At(19.06f, -7.243f).From("n_4315");
        r19.Minor(MinorEffects.PhysDamage, "n_4395").At(19.06f, 7.243f).From("n_4396");
        r19.Minor(MinorEffects.Stamina, "n_4313").At(19.38f, -10.652f).From("n_4314");
        r19.Minor(MinorEffects.PhysDamage, "n_4394").At(19.38f, 10.652f).From("n_4395");
        r20.Minor(MinorEffects.Stamina, "n_4464").At(19.794f, -14.12f).From("n_4313");
        r20.Minor(MinorEffects.PhysDamage, "n_4463").At(19.794f, 14.12f).From("n_4394");
        // Spine offsets -2 and 2 place two nodes either side of the axis on ring 20. Both branch
        // from n_4316 and rejoin at n_4328 below.
        r20.Minor(MinorEffects.Stamina, "n_4460").Slot(SlotAnchor.Spine, -2).From("n_4316");
        r20.Minor(MinorEffects.Stamina, "n_4459").Slot(SlotAnchor.Spine, 2).From("n_4316");
        r20.Minor(MinorEffects.PhysDamage, "n_4311").At(20.3f, -17.661f).From("n_4312", "n_4464");
        r20.Minor(MinorEffects.Stamina, "n_4392").At(20.3f, 17.661f).From("n_4393", "n_4463");
        // This mirrored pair has no From. n_4333, n_4358, n_4406 and n_4431 list them.
        r21.Minor(MinorEffects.Stamina, "n_4357").At(20.954f, -10.144f);
        r21.Minor(MinorEffects.PhysDamage, "n_4430").At(20.954f, 10.144f);
        r21.Minor(MinorEffects.PhysDamage, "n_4328").At(21.2f, 0f).From("n_4460", "n_4459");
        // Three-way join: a side chain (n_4314), the n_4357 branch and the double_shot keystone.
        // Its mirror n_4406 does the same with n_4395, n_4430 and quiver_economy.
        r21.Minor(MinorEffects.Stamina, "n_4333").At(21.4f, -7.49f).From("n_4314", "n_4357", "double_shot");
        r21.Minor(MinorEffects.PhysDamage, "n_4406").At(21.4f, 7.49f).From("n_4395", "n_4430", "quiver_economy");
        r22.Minor(MinorEffects.PhysDamage, "n_4319").At(21.852f, -17.595f).From("n_4311");
        r22.Minor(MinorEffects.Stamina, "n_4398").At(21.852f, 17.595f).From("n_4392");
        r22.Minor(MinorEffects.Stamina, "n_4358").At(22.255f, -11.222f).From("n_4357");
        r22.Minor(MinorEffects.PhysDamage, "n_4431").At(22.255f, 11.222f).From("n_4430");
        // The split at n_4328 repeats at ±2.1. n_4329 on ring 24 then merges it back together with
        // hawk_eye.
        r23.Minor(MinorEffects.Stamina, "n_4461").At(22.7f, -2.1f).From("n_4328");
        r23.Minor(MinorEffects.Stamina, "n_4462").At(22.7f, 2.1f).From("n_4328");
        r23.Mid(MinorEffects.Stamina, "n_4362").At(22.722f, -14.432f).From("n_4358");
        r23.Mid(MidTypes.ProjectileVelocity, "n_4435").At(22.722f, 14.432f).From("n_4431");
        r23.Minor(MinorEffects.PhysDamage, "n_4320").At(23.419f, -17.543f).From("n_4319");
        r23.Minor(MinorEffects.Stamina, "n_4399").At(23.419f, 17.543f).From("n_4398");
        r24.Minor(MinorEffects.Stamina, "n_4359").At(23.705f, -11.31f).From("n_4358");
        r24.Minor(MinorEffects.PhysDamage, "n_4432").At(23.705f, 11.31f).From("n_4431");
        r24.Minor(MinorEffects.PhysDamage, "n_4329").At(24.1f, 0f).From("n_4461", "n_4462", "hawk_eye");
        r25.Minor(MinorEffects.PhysDamage, "n_4470").At(24.67f, -17.508f).From("n_4320");
        r25.Minor(MinorEffects.Stamina, "n_4469").At(24.67f, 17.508f).From("n_4399");
        r25.Minor(MinorEffects.Stamina, "n_4360").At(25.159f, -10.696f).From("n_4359");
        r25.Minor(MinorEffects.PhysDamage, "n_4433").At(25.159f, 10.696f).From("n_4432");
        r25.Minor(MinorEffects.Stamina, "n_4340").At(25.205f, -20.38f).From("n_4320");
        r25.Minor(MinorEffects.PhysDamage, "n_4413").At(25.205f, 20.38f).From("n_4399");
        // Joins the two left keystones, double_shot and triple_shot, while n_4407 joins
        // quiver_economy and explosive_shot on the right.
        r25.Minor(MinorEffects.PhysDamage, "n_4334").At(25.4f, -7.112f).From("double_shot", "triple_shot");
        r25.Minor(MinorEffects.Stamina, "n_4407").At(25.4f, 7.112f).From("quiver_economy", "explosive_shot");
        r26.Minor(MinorEffects.PhysDamage, "n_4318").At(25.764f, -16.663f).From("n_4470");
        r26.Minor(MinorEffects.Stamina, "n_4397").At(25.764f, 16.663f).From("n_4469");
        r26.Mid(MinorEffects.Stamina, "n_4363").At(26.269f, -12.957f).From("n_4360");
        r26.Mid(MidTypes.ProjectileVelocity, "n_4436").At(26.269f, 12.957f).From("n_4433");
        r26.Mid(MinorEffects.Stamina, "n_4361").At(26.322f, -9.245f).From("n_4360");
        r26.Mid(MidTypes.ProjectileVelocity, "n_4434").At(26.322f, 9.245f).From("n_4433");
        r26.Minor(MinorEffects.Stamina, "n_4341").At(26.401f, -23.186f).From("n_4340");
        r26.Minor(MinorEffects.PhysDamage, "n_4414").At(26.401f, 23.186f).From("n_4413");
        r26.Mid(MidTypes.RunStaminaUsage, "n_4344").At(26.433f, -19.647f).From("n_4340");
        r26.Mid(MidTypes.DrawStamina, "n_4417").At(26.433f, 19.647f).From("n_4413");
        r27.Mid(MidTypes.ProjectileVelocity, "n_4322").At(26.821f, -15.543f).From("n_4318");
        r27.Mid(MinorEffects.Stamina, "n_4401").At(26.821f, 15.543f).From("n_4397");
        r28.Minor(MinorEffects.Stamina, "n_4342").At(27.851f, -24.426f).From("n_4341");
        r28.Minor(MinorEffects.PhysDamage, "n_4415").At(27.851f, 24.426f).From("n_4414");
        r28.Minor(MinorEffects.PhysDamage, "n_4345").At(27.881f, -20.886f).From("n_4344");
        r28.Minor(MinorEffects.Stamina, "n_4418").At(27.881f, 20.886f).From("n_4417");
        r28.Minor(MinorEffects.PhysDamage, "n_4323").At(27.9f, -14.437f).From("n_4322");
        r28.Minor(MinorEffects.Stamina, "n_4402").At(27.9f, 14.437f).From("n_4401");
        r29.Minor(MinorEffects.PhysDamage, "n_4321").At(29f, -13.34f).From("n_4323");
        r29.Minor(MinorEffects.Stamina, "n_4400").At(29f, 13.34f).From("n_4402");
        // These outer mid nodes attach hit_and_run and hunters_mark to the outermost side chains
        // on rings 28 and 29.
        r29.Mid(MidTypes.RunStaminaUsage, "n_4343").At(29.301f, -25.667f).From("n_4342", "hit_and_run");
        r29.Mid(MidTypes.RunStaminaUsage, "n_4416").At(29.301f, 25.667f).From("n_4415", "hunters_mark");
        r29.Mid(MidTypes.RunStaminaUsage, "n_4346").At(29.33f, -22.125f).From("n_4345");
        r29.Mid(MidTypes.RangedKnockback, "n_4419").At(29.33f, 22.125f).From("n_4418");
        r30.Minor(MinorEffects.PhysDamage, "n_4325").At(30.106f, -10.098f).From("n_4321");
        r30.Minor(MinorEffects.Stamina, "n_4404").At(30.106f, 10.098f).From("n_4400");
        r30.Minor(MinorEffects.Stamina, "n_4336").At(30.302f, -15.125f).From("n_4321");
        r30.Minor(MinorEffects.PhysDamage, "n_4409").At(30.302f, 15.125f).From("n_4400");
        r31.Minor(MinorEffects.Stamina, "n_4364").At(31.267f, -12.054f).From("n_4325");
        r31.Minor(MinorEffects.PhysDamage, "n_4437").At(31.267f, 12.054f).From("n_4404");
        r31.Minor(MinorEffects.PhysDamage, "n_4324").At(31.3f, -6.886f).From("n_4325");
        r31.Minor(MinorEffects.Stamina, "n_4403").At(31.3f, 6.886f).From("n_4404");
        r32.Minor(MinorEffects.PhysDamage, "n_4327").At(31.611f, -3.439f).From("n_4324");
        r32.Minor(MinorEffects.Stamina, "n_4405").At(31.611f, 3.439f).From("n_4403");
        r32.Minor(MinorEffects.Stamina, "n_4467").At(31.613f, -16.914f).From("n_4336");
        r32.Minor(MinorEffects.PhysDamage, "n_4468").At(31.613f, 16.914f).From("n_4409");
        // Spine merge of the two inner side chains, n_4327 and n_4405. It feeds n_4330, n_4331 and
        // finally n_4332.
        r32.Minor(MinorEffects.PhysDamage, "n_4326").Slot(SlotAnchor.Spine, 0).From("n_4327", "n_4405");
        r32.Mid(MidTypes.DrawStamina, "n_4365").At(32.461f, -12.238f).From("n_4364");
        r32.Mid(MidTypes.RangedKnockback, "n_4438").At(32.461f, 12.238f).From("n_4437");
        r33.Minor(MinorEffects.Stamina, "n_4339").At(32.573f, -7.44f).From("n_4324");
        r33.Minor(MinorEffects.PhysDamage, "n_4412").At(32.573f, 7.44f).From("n_4403");
        r33.Minor(MinorEffects.Stamina, "n_4335").At(32.929f, -18.721f).From("n_4467");
        r33.Minor(MinorEffects.PhysDamage, "n_4408").At(32.929f, 18.721f).From("n_4468");
        // Four nodes declared without From. They are linked afterwards by n_4366, n_4439, n_4369,
        // n_4442, n_4370 and n_4443, which name them as sources.
        r33.Minor(MinorEffects.PhysDamage, "n_4368").At(33.262f, -9.68f);
        r33.Minor(MinorEffects.Stamina, "n_4441").At(33.262f, 9.68f);
        r33.Minor(MinorEffects.Stamina, "n_4367").At(33.494f, -15.09f);
        r33.Minor(MinorEffects.PhysDamage, "n_4440").At(33.494f, 15.09f);
        r34.Minor(MinorEffects.Stamina, "n_4366").At(33.655f, -12.423f).From("n_4365", "n_4368", "n_4367");
        r34.Minor(MinorEffects.PhysDamage, "n_4439").At(33.655f, 12.423f).From("n_4438", "n_4441", "n_4440");
        // n_4373, n_4446, n_4377 and n_4450 start the outermost rings' branches without From.
        // n_4371, n_4444, n_4374 and n_4447 name them below.
        r34.Minor(MinorEffects.Stamina, "n_4373").At(33.811f, -26.419f);
        r34.Minor(MinorEffects.PhysDamage, "n_4446").At(33.811f, 26.419f);
        r34.Minor(MinorEffects.Stamina, "n_4338").At(33.846f, -7.995f).From("n_4339");
        r34.Minor(MinorEffects.PhysDamage, "n_4411").At(33.846f, 7.995f).From("n_4412");
        r34.Mid(MidTypes.DrawStamina, "n_4370").At(34.067f, -17.882f).From("n_4367");
        r34.Mid(MidTypes.RangedKnockback, "n_4443").At(34.067f, 17.882f).From("n_4440");
        r34.Minor(MinorEffects.Stamina, "n_4337").At(34.244f, -20.575f).From("n_4335");
        r34.Minor(MinorEffects.PhysDamage, "n_4410").At(34.244f, 20.575f).From("n_4408");
        r34.Mid(MinorEffects.Stamina, "n_4377").At(34.386f, -31.878f);
        r34.Mid(MidTypes.ProjectileVelocity, "n_4450").At(34.386f, 31.878f);
        r34.Mid(MidTypes.DrawStamina, "n_4330").At(34.4f, 0f).From("n_4326");
        r34.Minor(MinorEffects.Stamina, "n_4371").At(34.45f, -23.733f).From("n_4373", "n_4337");
        r34.Minor(MinorEffects.PhysDamage, "n_4444").At(34.45f, 23.733f).From("n_4446", "n_4410");
        // Takes both the n_4373 and n_4377 branches; n_4372 then merges this node with n_4371.
        r35.Minor(MinorEffects.Stamina, "n_4374").At(34.853f, -29.314f).From("n_4373", "n_4377");
        r35.Minor(MinorEffects.PhysDamage, "n_4447").At(34.853f, 29.314f).From("n_4446", "n_4450");
        r35.Minor(MinorEffects.Stamina, "n_4471").At(35.018f, -9.176f).From("n_4338");
        r35.Minor(MinorEffects.PhysDamage, "n_4472").At(35.018f, 9.176f).From("n_4411");
        r35.Mid(MidTypes.DrawStamina, "n_4369").At(35.208f, -12.664f).From("n_4368", "n_4367");
        r35.Mid(MidTypes.RangedKnockback, "n_4442").At(35.208f, 12.664f).From("n_4441", "n_4440");
        r35.Minor(MinorEffects.PhysDamage, "n_4372").At(35.486f, -27.064f).From("n_4371", "n_4374");
        r35.Minor(MinorEffects.Stamina, "n_4445").At(35.486f, 27.064f).From("n_4444", "n_4447");
        r36.Mid(MinorEffects.Stamina, "n_4376").At(35.844f, -32.43f).From("n_4374");
        r36.Mid(MidTypes.ProjectileVelocity, "n_4449").At(35.844f, 32.43f).From("n_4447");
        // Another unsourced pair. n_4378, n_4451, n_4380 and n_4453 list them.
        r36.Minor(MinorEffects.Stamina, "n_4379").At(36.069f, -14.576f);
        r36.Minor(MinorEffects.PhysDamage, "n_4452").At(36.069f, 14.576f);
        r36.Minor(MinorEffects.Stamina, "n_4378").At(36.094f, -11.02f).From("n_4471", "n_4379");
        r36.Minor(MinorEffects.PhysDamage, "n_4451").At(36.094f, 11.02f).From("n_4472", "n_4452");
        r37.Minor(MinorEffects.PhysDamage, "n_4331").At(36.8f, 0f).From("n_4330");
        r37.Mid(MinorEffects.Stamina, "n_4375").At(36.803f, -28.702f).From("n_4372");
        r37.Mid(MidTypes.ProjectileVelocity, "n_4448").At(36.803f, 28.702f).From("n_4445");
        r37.Mid(MidTypes.RunStaminaUsage, "n_4380").At(37.469f, -16.903f).From("n_4379");
        r37.Mid(MidTypes.ProjectileVelocity, "n_4453").At(37.469f, 16.903f).From("n_4452");
        r38.Minor(MinorEffects.PhysDamage, "n_4383").At(37.516f, -9.788f).From("n_4378");
        r38.Minor(MinorEffects.Stamina, "n_4456").At(37.516f, 9.788f).From("n_4451");
        // These two nodes attach the quickshot and pack_leader keystones to the n_4375 and n_4448
        // mid nodes.
        r38.Minor(MinorEffects.PhysDamage, "n_4384").At(37.998f, -30.812f).From("n_4375", "quickshot");
        r38.Minor(MinorEffects.Stamina, "n_4457").At(37.998f, 30.812f).From("n_4448", "pack_leader");
        // Last spine node, at 38.3, just inside deadeye at 39.8. It merges n_4331 and deadeye.
        r38.Minor(MinorEffects.PhysDamage, "n_4332").At(38.3f, 0f).From("n_4331", "deadeye");
        r39.Mid(MidTypes.RunStaminaUsage, "n_4381").At(38.841f, -15.654f).From("n_4380");
        r39.Mid(MidTypes.ProjectileVelocity, "n_4454").At(38.841f, 15.654f).From("n_4453");
        // Final mirrored pair. Each merges a ring 38 minor with the preceding ring 39 mid.
        r39.Mid(MidTypes.RunStaminaUsage, "n_4382").At(38.863f, -12.097f).From("n_4383", "n_4381");
        r39.Mid(MidTypes.ProjectileVelocity, "n_4455").At(38.863f, 12.097f).From("n_4456", "n_4454");

        // Called once, after every Add, Minor and Mid call on w and its rings.
        w.RegisterAll();
    }
}
