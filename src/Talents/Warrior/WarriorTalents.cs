/*
 * Builds the warrior sector of the talent wheel and registers the values it shares through
 * ZdoSyncService. Register first hands three flag keys and two float keys to ZdoSyncService, then
 * calls BuildWarrior. BuildWarrior makes one TalentBucket for sector "warrior" on "main_wheel" and
 * opens ring scopes 1 to 40. It adds the named keystones with their effects, then adds Minor and
 * Mid nodes ring by ring, tied together by From lists of node ids. Most nodes come in pairs
 * mirrored across a second coordinate of zero, and RegisterAll is called last, once the whole tree
 * has been declared.
 */
using Core;
using Talents.Shared;

namespace Talents.Warrior
{
    /// <summary>
    /// Holds no state beyond three string constants; everything it declares goes into
    /// ZdoSyncService registrations and the bucket built in BuildWarrior.
    /// </summary>
    public static class WarriorTalents
    {
        /// <summary>
        /// The sync keys are registered before BuildWarrior runs. Nothing here guards against a
        /// second call, so calling Register again repeats both the registrations and the whole
        /// build.
        /// </summary>
        public static void Register()
        {
            // Only the even_ground, triumph and hamstring flags are registered here. The other
            // FlagEffect keys in BuildWarrior, such as warrior_discipline or warrior_focus, are
            // not passed to ZdoSyncService in this file.
            ZdoSyncService.RegisterFlag(warriorEvenGroundFlag);
            ZdoSyncService.RegisterFlag(warriorTriumphFlag);
            ZdoSyncService.RegisterFlag(warriorHamstringFlag);
            // These two float keys are the same strings as hamstring's two PercentStatEffect keys,
            // so a rename on either side has to be made on both. The stat keys of even_ground and
            // triumph get no float registration here.
            ZdoSyncService.RegisterFloat("warrior_hamstring_speed_pct");
            ZdoSyncService.RegisterFloat("warrior_hamstring_armor_pct");
            BuildWarrior();
        }

        /// <summary>
        /// Each constant equals the key passed to the matching FlagEffect in BuildWarrior, where
        /// that key is written out as a literal instead of using the constant. If one copy changes
        /// alone, the registered flag and the node's flag key stop matching. Declaring the
        /// constants after Register is legal, because C# member order does not matter.
        /// </summary>
        private const string warriorEvenGroundFlag = "warrior_even_ground";
        private const string warriorTriumphFlag = "warrior_triumph";
        private const string warriorHamstringFlag = "warrior_hamstring";

        /// <summary>
        /// Works in one pass: one bucket, its ring scopes, the keystones, then the minor and mid
        /// nodes from ring 1 outward to ring 38, and finally RegisterAll.
        /// </summary>
        private static void BuildWarrior()
        {
            // Ids in From lists are plain, like n_4279 or discipline, except seven that carry a
            // bulwark. or berserker. prefix.
            TalentBucket warrior = TalentBucket.ForSector("warrior", "main_wheel");
            // Set before any node is declared, ahead of every Add, Minor and Mid call below. None
            // of those calls passes a rank or tier of its own.
            warrior.DefaultRank(1).DefaultTier(NodeTier.Keystone);

            // A node's ring comes from the scope it is declared on. Its first At coordinate stays
            // within about half a unit of that ring number: for example, ring18 nodes sit at 17.8
            // and 18, and ring40's last_bastion sits at 39.8.
            TalentBucket.RingScope ring1 = warrior.Ring(1);
            TalentBucket.RingScope ring2 = warrior.Ring(2);
            TalentBucket.RingScope ring3 = warrior.Ring(3);
            TalentBucket.RingScope ring4 = warrior.Ring(4);
            TalentBucket.RingScope ring5 = warrior.Ring(5);
            TalentBucket.RingScope ring6 = warrior.Ring(6);
            TalentBucket.RingScope ring7 = warrior.Ring(7);
            TalentBucket.RingScope ring8 = warrior.Ring(8);
            TalentBucket.RingScope ring9 = warrior.Ring(9);
            TalentBucket.RingScope ring10 = warrior.Ring(10);
            TalentBucket.RingScope ring11 = warrior.Ring(11);
            TalentBucket.RingScope ring12 = warrior.Ring(12);
            TalentBucket.RingScope ring13 = warrior.Ring(13);
            TalentBucket.RingScope ring14 = warrior.Ring(14);
            TalentBucket.RingScope ring15 = warrior.Ring(15);
            TalentBucket.RingScope ring16 = warrior.Ring(16);
            TalentBucket.RingScope ring17 = warrior.Ring(17);
            TalentBucket.RingScope ring18 = warrior.Ring(18);
            TalentBucket.RingScope ring19 = warrior.Ring(19);
            TalentBucket.RingScope ring20 = warrior.Ring(20);
            TalentBucket.RingScope ring21 = warrior.Ring(21);
            TalentBucket.RingScope ring22 = warrior.Ring(22);
            TalentBucket.RingScope ring23 = warrior.Ring(23);
            TalentBucket.RingScope ring24 = warrior.Ring(24);
            TalentBucket.RingScope ring25 = warrior.Ring(25);
            TalentBucket.RingScope ring26 = warrior.Ring(26);
            TalentBucket.RingScope ring27 = warrior.Ring(27);
            TalentBucket.RingScope ring28 = warrior.Ring(28);
            TalentBucket.RingScope ring29 = warrior.Ring(29);
            TalentBucket.RingScope ring30 = warrior.Ring(30);
            TalentBucket.RingScope ring31 = warrior.Ring(31);
            TalentBucket.RingScope ring32 = warrior.Ring(32);
            TalentBucket.RingScope ring33 = warrior.Ring(33);
            TalentBucket.RingScope ring34 = warrior.Ring(34);
            TalentBucket.RingScope ring35 = warrior.Ring(35);
            TalentBucket.RingScope ring36 = warrior.Ring(36);
            TalentBucket.RingScope ring37 = warrior.Ring(37);
            TalentBucket.RingScope ring38 = warrior.Ring(38);
            TalentBucket.RingScope ring39 = warrior.Ring(39);
            TalentBucket.RingScope ring40 = warrior.Ring(40);

            // Keystones come first, so every keystone id named in a later From list, such as
            // discipline on ring16 and ring19, has already been added by then.
            TalentRef discipline;
            // discipline and revenge form a mirrored pair: same ring, same first coordinate, and
            // second coordinates of -13.884 and 13.884. The other keystone pairs follow the same
            // pattern: triumph and reflect, hamstring and second_wind, even_ground and focus.
            ring18.Add("discipline", out discipline)
                .At(17.8f, -13.884f)
                .Effect(new FlagEffect("warrior_discipline", 1))
                .Effect(new PercentStatEffect("warrior_discipline_stamina_pct", 0.06f, 0f));

            TalentRef riposte;
            // riposte is placed on the spine by anchor instead of explicit coordinates, like
            // n_4280, n_4282 and n_4304. The other spine keystones, master_at_arms and
            // last_bastion, use At with a second coordinate of 0f.
            ring25.Add("riposte", out riposte)
                .Slot(SlotAnchor.Spine, steps: 0)
                .Effect(new FlagEffect("warrior_riposte", 1))
                .Effect(new PercentStatEffect("warrior_riposte_speed_pct", 0.4f, 0f));

            // second_wind is added without capturing a TalentRef. It is the only keystone here
            // with no FlagEffect; it carries just one PercentStatEffect.
            ring34.Add("second_wind")
                .At(34f, 20.4f)
                .Effect(new PercentStatEffect("warrior_second_wind_armor_pct", 1f, 0f));

            TalentRef masterAtArms;
            // master_at_arms carries more effects than any other node here: one flag and three
            // percent stats. n_4303 on ring30 is the only node whose From list names it.
            ring28.Add("master_at_arms", out masterAtArms)
                .At(28.3f, 0f)
                .Effect(new FlagEffect("warrior_master_at_arms", 1))
                .Effect(new PercentStatEffect("warrior_master_at_arms_slash_pct", 0.1f, 0f))
                .Effect(new PercentStatEffect("warrior_master_at_arms_stagger_mod", 0.5f, 0f))
                .Effect(new PercentStatEffect("warrior_master_at_arms_impale_pct", 0.5f, 0f));

            TalentRef triumph;
            // Its flag key equals warriorTriumphFlag, which Register passes to ZdoSyncService. The
            // heal key beside it is not registered there.
            ring26.Add("triumph", out triumph)
                .At(25.8f, -17.028f)
                .Effect(new FlagEffect("warrior_triumph", 1))
                .Effect(new PercentStatEffect("warrior_triumph_heal_pct", 0.12f, 0f));

            TalentRef revenge;
            // Linked the same way as its mirror: n_4394 and n_4405 name revenge, just as n_4307
            // and n_4318 name discipline.
            ring18.Add("revenge", out revenge)
                .At(17.8f, 13.884f)
                .Effect(new FlagEffect("warrior_revenge", 1))
                .Effect(new PercentStatEffect("warrior_revenge_dmg_pct", 1.5f, 0f));

            TalentRef evenGround;
            // even_ground mixes three effect kinds: a flag, a PercentStatEffect and a
            // FlatStatEffect of 3f. n_4377 is the only node whose From list names it.
            ring39.Add("even_ground", out evenGround)
                .At(39.2f, -32.928f)
                .Effect(new FlagEffect("warrior_even_ground", 1))
                .Effect(new PercentStatEffect("warrior_even_ground_armor_pct", 0.12f, 0f))
                .Effect(new FlatStatEffect("warrior_even_ground_resist_steps", 3f, 0f));

            TalentRef lastBastion;
            // last_bastion has the largest first coordinate on the spine, 39.8, and carries a
            // FlatStatEffect of 5f. n_4305 on ring37 names it.
            ring40.Add("last_bastion", out lastBastion)
                .At(39.8f, 0f)
                .Effect(new FlagEffect("warrior_last_bastion", 1))
                .Effect(new PercentStatEffect("warrior_last_bastion_armor_pct", 0.3f, 0f))
                .Effect(new FlatStatEffect("warrior_last_bastion_invuln_sec", 5f, 0f));

            TalentRef hamstring;
            // Each of hamstring's three keys is registered in Register: the flag through
            // warriorHamstringFlag and both percent keys as floats. That makes hamstring the only
            // keystone whose full effect list is registered with ZdoSyncService.
            ring34.Add("hamstring", out hamstring)
                .At(34f, -20.4f)
                .Effect(new FlagEffect("warrior_hamstring", 1))
                .Effect(new PercentStatEffect("warrior_hamstring_speed_pct", 0.3f, 0f))
                .Effect(new PercentStatEffect("warrior_hamstring_armor_pct", 0.3f, 0f));

            TalentRef reflect;
            // Mirror of triumph. n_4415 on ring24 names reflect, just as n_4328 names triumph.
            ring26.Add("reflect", out reflect)
                .At(25.8f, 17.028f)
                .Effect(new FlagEffect("warrior_reflect", 1))
                .Effect(new PercentStatEffect("warrior_reflect_pct", 0.5f, 0f));

            TalentRef focus;
            // Mirror of even_ground, and reached the same way: through n_4464 on ring38, whose
            // From list names focus.
            ring39.Add("focus", out focus)
                .At(39.2f, 32.928f)
                .Effect(new FlagEffect("warrior_focus", 1))
                .Effect(new PercentStatEffect("warrior_focus_pct", 0.15f, 0f));

            // n_4279 lists no From and is the innermost node, at (1.25, 0). The spine chain
            // n_4280, n_4281, n_4282, n_4283, n_4284 grows outward from it, each node naming the
            // one before.
            ring1.Minor(MinorEffects.Armor, "n_4279")
                .At(1.25f, 0f);

            // Placed by spine slot instead of At, between n_4279 at 1.25 and n_4281 at 5.4.
            ring3.Minor(MinorEffects.Armor, "n_4280")
                .Slot(SlotAnchor.Spine, steps: 0).From("n_4279");

            ring5.Minor(MinorEffects.Armor, "n_4281")
                .At(5.4f, 0f).From("n_4280");

            // The spine splits into two side branches here: n_4285 at -3.276 and n_4379 at 3.276
            // both come from n_4281. Their kinds swap across the mirror, with CarryWeight on the
            // negative side and Armor on the positive side.
            ring8.Minor(MinorEffects.CarryWeight, "n_4285")
                .At(7.8f, -3.276f).From("n_4281");
            ring8.Minor(MinorEffects.Armor, "n_4379")
                .At(7.8f, 3.276f).From("n_4281");
            ring8.Minor(MinorEffects.Armor, "n_4282")
                .Slot(SlotAnchor.Spine, steps: 0).From("n_4281");

            // Each continues one ring8 branch, and the kinds swap across the mirror again: Armor
            // at -5.954, CarryWeight at 5.954.
            ring9.Minor(MinorEffects.Armor, "n_4369")
                .At(8.742f, -5.954f).From("n_4285");
            ring9.Minor(MinorEffects.CarryWeight, "n_4456")
                .At(8.742f, 5.954f).From("n_4379");

            ring10.Minor(MinorEffects.CarryWeight, "n_4287")
                .At(9.505f, -3.522f).From("n_4285");
            ring10.Minor(MinorEffects.Armor, "n_4381")
                .At(9.505f, 3.522f).From("n_4379");
            // n_4372 and its mirror n_4459 are linked differently. n_4372 lists no From and joins
            // the tree only because n_4370 and n_4374 name it. n_4459 instead names the prefixed
            // id berserker.n_4298.
            ring10.Minor(MinorEffects.CarryWeight, "n_4372")
                .At(9.987f, -9.07f);
            ring10.Minor(MinorEffects.Armor, "n_4459")
                .At(9.987f, 9.07f).From("berserker.n_4298");
            // Naming two ids ties this node to both, here the n_4369 branch and n_4372; this is
            // how separate branches join into one.
            ring10.Minor(MinorEffects.Armor, "n_4370")
                .At(10.035f, -7.162f).From("n_4369", "n_4372");
            ring10.Minor(MinorEffects.CarryWeight, "n_4457")
                .At(10.035f, 7.162f).From("n_4456", "n_4459");
            ring10.Minor(MinorEffects.Armor, "n_4371")
                .At(10.158f, -5.307f).From("n_4370");
            ring10.Minor(MinorEffects.CarryWeight, "n_4458")
                .At(10.158f, 5.307f).From("n_4457");

            // Mid accepts a MinorEffects value as well as a MidTypes one, and n_4283 passes
            // MinorEffects.Armor.
            ring11.Mid(MinorEffects.Armor, "n_4283")
                .At(10.6f, 0f).From("n_4282");
            ring11.Minor(MinorEffects.CarryWeight, "n_4286")
                .At(11.203f, -3.962f).From("n_4287");
            ring11.Minor(MinorEffects.Armor, "n_4380")
                .At(11.203f, 3.962f).From("n_4381");
            // In this pair, a DurabilityLoss mid on the negative side mirrors an
            // EquipmentSpeedPenalty mid on the positive side.
            ring11.Mid(MidTypes.DurabilityLoss, "n_4374")
                .At(11.337f, -10.330f).From("n_4372");
            ring11.Mid(MidTypes.EquipmentSpeedPenalty, "n_4461")
                .At(11.337f, 10.330f).From("n_4459");
            ring11.Mid(MidTypes.DurabilityLoss, "n_4373")
                .At(11.488f, -6.554f).From("n_4371");
            ring11.Mid(MidTypes.EquipmentSpeedPenalty, "n_4460")
                .At(11.488f, 6.554f).From("n_4458");

            // n_4466 has no negative-side twin: no node sits at (12.61, -14.218).
            ring13.Minor(MinorEffects.Armor, "n_4466")
                .At(12.61f, 14.218f).From("n_4461");
            ring13.Minor(MinorEffects.CarryWeight, "n_4289")
                .At(12.843f, -5.747f).From("n_4286");
            ring13.Minor(MinorEffects.Armor, "n_4383")
                .At(12.843f, 5.747f).From("n_4380");
            // n_4347 and n_4434 list no From. They join the tree only through later nodes that
            // name them: n_4345 and n_4346 for n_4347, and n_4432 and n_4433 for n_4434.
            ring13.Mid(MinorEffects.Armor, "n_4347")
                .At(13.049f, -2.745f);
            ring13.Mid(MidTypes.KnockbackTaken, "n_4434")
                .At(13.049f, 2.745f);
            // n_4284 ends the inner spine chain. The spine resumes at ring21 with n_4292, which
            // names n_4293 and n_4386 rather than n_4284.
            ring13.Mid(MinorEffects.Armor, "n_4284")
                .At(13.2f, 0f).From("n_4283");

            ring14.Minor(MinorEffects.CarryWeight, "n_4345")
                .At(13.857f, -5.401f).From("n_4347");
            ring14.Minor(MinorEffects.Armor, "n_4432")
                .At(13.857f, 5.401f).From("n_4434");
            ring14.Mid(MinorEffects.Armor, "n_4346")
                .At(14.307f, -1.863f).From("n_4347");
            ring14.Mid(MidTypes.KnockbackTaken, "n_4433")
                .At(14.307f, 1.863f).From("n_4434");
            ring14.Minor(MinorEffects.CarryWeight, "n_4288")
                .At(14.5f, -7.54f).From("n_4289");
            ring14.Minor(MinorEffects.Armor, "n_4382")
                .At(14.5f, 7.54f).From("n_4383");

            ring15.Minor(MinorEffects.Armor, "n_4344")
                .At(15.073f, -4.508f).From("n_4345", "n_4346");
            ring15.Minor(MinorEffects.CarryWeight, "n_4431")
                .At(15.073f, 4.508f).From("n_4432", "n_4433");

            // n_4307 is the first node with a prefixed id in its From list: bulwark.n_4477,
            // alongside the local n_4288 and the keystone discipline. bulwark ids appear only on
            // negative-side nodes, and berserker ids only on positive-side ones.
            ring16.Minor(MinorEffects.Armor, "n_4307")
                .At(15.9f, -11.13f).From("n_4288", "bulwark.n_4477", "discipline");
            ring16.Minor(MinorEffects.CarryWeight, "n_4394")
                .At(15.9f, 11.13f).From("n_4382", "revenge");
            ring16.Minor(MinorEffects.Armor, "n_4291")
                .At(16.23f, -6.462f).From("n_4288", "n_4344");
            ring16.Minor(MinorEffects.CarryWeight, "n_4385")
                .At(16.23f, 6.462f).From("n_4382", "n_4431");

            ring17.Minor(MinorEffects.CarryWeight, "n_4309")
                .At(16.746f, -9.658f).From("n_4288");
            ring17.Minor(MinorEffects.Armor, "n_4396")
                .At(16.746f, 9.658f).From("n_4382");

            ring18.Minor(MinorEffects.CarryWeight, "n_4290")
                .At(18f, -5.4f).From("n_4291");
            ring18.Minor(MinorEffects.Armor, "n_4384")
                .At(18f, 5.4f).From("n_4385");

            // Here a KnockbackTaken mid on the negative side mirrors an Armor mid on the positive
            // side, so the mirrored kinds do not always follow one swap rule.
            ring19.Mid(MidTypes.KnockbackTaken, "n_4308")
                .At(19f, -11.78f).From("n_4309");
            ring19.Mid(MinorEffects.Armor, "n_4395")
                .At(19f, 11.78f).From("n_4396");
            ring19.Minor(MinorEffects.Armor, "n_4318")
                .At(19.093f, -16.116f).From("discipline");
            ring19.Minor(MinorEffects.CarryWeight, "n_4405")
                .At(19.093f, 16.116f).From("revenge");
            ring19.Minor(MinorEffects.Armor, "n_4321")
                .At(19.221f, -9.119f).From("n_4290");
            ring19.Minor(MinorEffects.CarryWeight, "n_4408")
                .At(19.221f, 9.119f).From("n_4384");
            ring19.Mid(MidTypes.KnockbackTaken, "n_4293")
                .At(19.356f, -2.694f).From("n_4290");
            ring19.Mid(MinorEffects.Armor, "n_4386")
                .At(19.356f, 2.694f).From("n_4384");

            // bulwark.n_4397 is a different id from this method's own n_4397 on ring24; only the
            // prefix tells them apart. Without the prefix, the string would be the local id.
            ring20.Mid(MinorEffects.Armor, "n_4317")
                .At(20.4f, -18.36f).From("bulwark.n_4397", "n_4318");
            // Mirror of n_4317 but with the berserker prefix. berserker.n_4316 likewise matches a
            // local id, n_4316 on ring34.
            ring20.Mid(MidTypes.EquipmentSpeedPenalty, "n_4404")
                .At(20.4f, 18.36f).From("n_4405", "berserker.n_4316");
            ring20.Minor(MinorEffects.Armor, "n_4311")
                .At(20.481f, -14.263f).From("n_4308");
            ring20.Minor(MinorEffects.Armor, "n_4398")
                .At(20.481f, 14.263f).From("n_4395");
            ring20.Mid(MidTypes.DurabilityLoss, "n_4322")
                .At(20.495f, -10.316f).From("n_4321");
            ring20.Mid(MidTypes.EquipmentSpeedPenalty, "n_4409")
                .At(20.495f, 10.316f).From("n_4408");

            // The two ring19 mids n_4293 and n_4386 meet back on the spine here, at a second
            // coordinate of 0.
            ring21.Minor(MinorEffects.CarryWeight, "n_4292")
                .At(20.8f, 0f).From("n_4293", "n_4386");

            // n_4324 and n_4411 list no From. n_4323 and n_4325 name n_4324, and n_4410 and n_4412
            // name n_4411.
            ring22.Minor(MinorEffects.CarryWeight, "n_4324")
                .At(21.584f, -8.142f);
            ring22.Minor(MinorEffects.Armor, "n_4411")
                .At(21.584f, 8.142f);
            ring22.Minor(MinorEffects.Armor, "n_4323")
                .At(21.773f, -11.514f).From("n_4322", "n_4324");
            ring22.Minor(MinorEffects.CarryWeight, "n_4410")
                .At(21.773f, 11.514f).From("n_4409", "n_4411");
            ring22.Minor(MinorEffects.Armor, "n_4319")
                .At(21.946f, -18.812f).From("n_4317");
            ring22.Minor(MinorEffects.CarryWeight, "n_4406")
                .At(21.946f, 18.812f).From("n_4404");
            ring22.Minor(MinorEffects.CarryWeight, "n_4312")
                .At(21.982f, -16.76f).From("n_4311");
            ring22.Minor(MinorEffects.Armor, "n_4399")
                .At(21.982f, 16.76f).From("n_4398");

            ring23.Mid(MidTypes.DurabilityLoss, "n_4327")
                .At(22.68f, -15.068f).From("n_4323");
            ring23.Mid(MidTypes.EquipmentSpeedPenalty, "n_4414")
                .At(22.68f, 15.068f).From("n_4410");
            // n_4294 joins the spine to riposte: its From names n_4292 and the keystone riposte.
            // Both n_4296 and n_4388 then branch off from it.
            ring23.Minor(MinorEffects.CarryWeight, "n_4294")
                .At(22.7f, 0f).From("n_4292", "riposte");
            ring23.Mid(MidTypes.DurabilityLoss, "n_4325")
                .At(23.045f, -7.682f).From("n_4324");
            ring23.Mid(MidTypes.EquipmentSpeedPenalty, "n_4412")
                .At(23.045f, 7.682f).From("n_4411");
            ring23.Minor(MinorEffects.Armor, "n_4296")
                .At(23.265f, -4.544f).From("n_4294");
            ring23.Minor(MinorEffects.CarryWeight, "n_4388")
                .At(23.265f, 4.544f).From("n_4294");
            ring23.Minor(MinorEffects.Armor, "n_4326")
                .At(23.419f, -11.015f).From("n_4323", "n_4325");
            ring23.Minor(MinorEffects.CarryWeight, "n_4413")
                .At(23.419f, 11.015f).From("n_4410", "n_4412");

            ring24.Minor(MinorEffects.CarryWeight, "n_4310")
                .At(23.5f, -19.27f).From("n_4319", "n_4312");
            ring24.Minor(MinorEffects.Armor, "n_4397")
                .At(23.5f, 19.27f).From("n_4406", "n_4399");
            ring24.Minor(MinorEffects.CarryWeight, "n_4295")
                .At(24f, -9.12f).From("n_4296");
            ring24.Minor(MinorEffects.Armor, "n_4387")
                .At(24f, 9.12f).From("n_4388");
            // n_4328 and n_4415 are the only nodes whose From lists name triumph and reflect.
            ring24.Minor(MinorEffects.Armor, "n_4328")
                .At(24.24f, -16.048f).From("n_4327", "triumph");
            ring24.Minor(MinorEffects.Armor, "n_4415")
                .At(24.24f, 16.048f).From("n_4414", "reflect");

            ring25.Minor(MinorEffects.Armor, "n_4349")
                .At(25.001f, -4.409f).From("n_4296");
            ring25.Minor(MinorEffects.CarryWeight, "n_4436")
                .At(25.001f, 4.409f).From("n_4388");
            ring25.Minor(MinorEffects.CarryWeight, "n_4298")
                .At(25.479f, -12.11f).From("n_4295");
            ring25.Minor(MinorEffects.Armor, "n_4390")
                .At(25.479f, 12.11f).From("n_4387");

            ring26.Minor(MinorEffects.CarryWeight, "n_4314")
                .At(25.75f, -21.395f).From("n_4310", "bulwark.n_4427");
            ring26.Minor(MinorEffects.Armor, "n_4401")
                .At(25.75f, 21.395f).From("n_4397");
            // n_4352 and n_4439 again list no From. n_4350 and n_4354 name n_4352, and n_4437 and
            // n_4441 name n_4439.
            ring26.Mid(MinorEffects.Armor, "n_4352")
                .At(25.899f, -9.668f);
            ring26.Mid(MidTypes.KnockbackTaken, "n_4439")
                .At(25.899f, 9.668f);
            // n_4467, at (25.9, 25.3), has no negative-side twin and names only berserker.n_4318.
            // n_4400 on ring28 later names n_4467.
            ring26.Minor(MinorEffects.CarryWeight, "n_4467")
                .At(25.9f, 25.3f).From("berserker.n_4318");

            ring27.Minor(MinorEffects.Armor, "n_4350")
                .At(26.635f, -7.251f).From("n_4349", "n_4352");
            ring27.Minor(MinorEffects.CarryWeight, "n_4437")
                .At(26.635f, 7.251f).From("n_4436", "n_4439");
            ring27.Minor(MinorEffects.CarryWeight, "n_4297")
                .At(27f, -15.12f).From("n_4298");
            ring27.Minor(MinorEffects.Armor, "n_4389")
                .At(27f, 15.12f).From("n_4390");
            ring27.Minor(MinorEffects.Armor, "n_4354")
                .At(27.028f, -11.555f).From("n_4352");
            ring27.Minor(MinorEffects.Armor, "n_4441")
                .At(27.028f, 11.555f).From("n_4439");
            // Another uneven mirror: this DurabilityLoss mid pairs with the KnockbackTaken mid
            // n_4438.
            ring27.Mid(MidTypes.DurabilityLoss, "n_4351")
                .At(27.422f, -4.848f).From("n_4350");
            ring27.Mid(MidTypes.KnockbackTaken, "n_4438")
                .At(27.422f, 4.848f).From("n_4437");

            ring28.Mid(MidTypes.KnockbackTaken, "n_4355")
                .At(27.734f, -9.128f).From("n_4354");
            ring28.Mid(MidTypes.KnockbackTaken, "n_4442")
                .At(27.734f, 9.128f).From("n_4441");
            // Ring28 holds two outer nodes per side: n_4313 at -23.52 and n_4320 at -19.6,
            // mirrored by n_4400 and n_4407. n_4320 and n_4400 come after the nodes they name, so
            // every id in their From lists has already been added.
            ring28.Minor(MinorEffects.CarryWeight, "n_4313")
                .At(28f, -23.52f).From("n_4314");
            ring28.Minor(MinorEffects.Armor, "n_4320")
                .At(28f, -19.6f).From("n_4297", "n_4313");
            ring28.Minor(MinorEffects.CarryWeight, "n_4407")
                .At(28f, 19.6f).From("n_4389");
            ring28.Minor(MinorEffects.Armor, "n_4400")
                .At(28f, 23.52f).From("n_4401", "n_4467", "n_4407");
            ring28.Minor(MinorEffects.CarryWeight, "n_4300")
                .At(28.202f, -11.964f).From("n_4297");
            ring28.Minor(MinorEffects.Armor, "n_4392")
                .At(28.202f, 11.964f).From("n_4389");
            ring28.Minor(MinorEffects.Armor, "n_4329")
                .At(28.296f, -16.241f).From("n_4300");
            ring28.Minor(MinorEffects.CarryWeight, "n_4416")
                .At(28.296f, 16.241f).From("n_4392");
            ring28.Minor(MinorEffects.Armor, "n_4353")
                .At(28.491f, -6.718f).From("n_4351", "n_4355");
            ring28.Minor(MinorEffects.Armor, "n_4440")
                .At(28.491f, 6.718f).From("n_4438", "n_4442");

            ring29.Minor(MinorEffects.Armor, "n_4331")
                .At(29.172f, -20.208f).From("n_4329");
            ring29.Minor(MinorEffects.CarryWeight, "n_4418")
                .At(29.172f, 20.208f).From("n_4416");

            ring30.Minor(MinorEffects.CarryWeight, "n_4299")
                .At(29.5f, -8.85f).From("n_4300");
            ring30.Minor(MinorEffects.Armor, "n_4391")
                .At(29.5f, 8.85f).From("n_4392");
            // n_4303 links the spine to master_at_arms. n_4301 on ring32 then joins n_4303 with
            // n_4302 and n_4393 from both sides.
            ring30.Minor(MinorEffects.Armor, "n_4303")
                .At(29.9f, 0f).From("master_at_arms");
            ring30.Mid(MidTypes.DurabilityLoss, "n_4330")
                .At(30.028f, -16.465f).From("n_4329");
            ring30.Mid(MidTypes.EquipmentSpeedPenalty, "n_4417")
                .At(30.028f, 16.465f).From("n_4416");
            // n_4315 is the last node to name a bulwark id, bulwark.n_4478.
            ring30.Minor(MinorEffects.CarryWeight, "n_4315")
                .At(30.25f, -25.085f).From("n_4313", "bulwark.n_4478");
            ring30.Minor(MinorEffects.Armor, "n_4402")
                .At(30.25f, 25.085f).From("n_4400");
            ring30.Minor(MinorEffects.CarryWeight, "n_4302")
                .At(30.431f, -4.415f).From("n_4299");
            ring30.Minor(MinorEffects.Armor, "n_4393")
                .At(30.431f, 4.415f).From("n_4391");

            ring31.Mid(MidTypes.DurabilityLoss, "n_4332")
                .At(30.884f, -20.42f).From("n_4331", "n_4330");
            ring31.Mid(MidTypes.EquipmentSpeedPenalty, "n_4419")
                .At(30.884f, 20.42f).From("n_4418", "n_4417");
            ring31.Minor(MinorEffects.Armor, "n_4356")
                .At(31.384f, -8.847f).From("n_4299");
            ring31.Minor(MinorEffects.CarryWeight, "n_4443")
                .At(31.384f, 8.847f).From("n_4391");

            // Three-way join: n_4301 names the spine node n_4303 and the two inner branch ends
            // n_4302 and n_4393. The spine then continues from it through the slot-placed n_4304.
            ring32.Minor(MinorEffects.CarryWeight, "n_4301")
                .At(31.5f, 0f).From("n_4303", "n_4302", "n_4393");
            ring32.Minor(MinorEffects.CarryWeight, "n_4334")
                .At(31.815f, -24.425f).From("n_4332");
            ring32.Minor(MinorEffects.Armor, "n_4421")
                .At(31.815f, 24.425f).From("n_4419");
            ring32.Minor(MinorEffects.Armor, "n_4368")
                .At(31.995f, -3.117f).From("n_4302");
            ring32.Minor(MinorEffects.CarryWeight, "n_4455")
                .At(31.995f, 3.117f).From("n_4393");

            ring33.Minor(MinorEffects.Armor, "n_4357")
                .At(32.572f, -6.716f).From("n_4356");
            ring33.Minor(MinorEffects.CarryWeight, "n_4444")
                .At(32.572f, 6.716f).From("n_4443");
            ring33.Minor(MinorEffects.Armor, "n_4333")
                .At(32.602f, -20.636f).From("n_4332");
            ring33.Minor(MinorEffects.CarryWeight, "n_4420")
                .At(32.602f, 20.636f).From("n_4419");
            ring33.Minor(MinorEffects.CarryWeight, "n_4358")
                .At(32.803f, -10.981f).From("n_4356");
            ring33.Minor(MinorEffects.Armor, "n_4445")
                .At(32.803f, 10.981f).From("n_4443");

            // n_4335 and n_4422 tie the outer side branches to hamstring and second_wind, each
            // together with two local nodes.
            ring34.Mid(MidTypes.DurabilityLoss, "n_4335")
                .At(33.512f, -24.626f).From("n_4334", "n_4333", "hamstring");
            ring34.Mid(MidTypes.EquipmentSpeedPenalty, "n_4422")
                .At(33.512f, 24.626f).From("n_4421", "n_4420", "second_wind");
            ring34.Minor(MinorEffects.Armor, "n_4362")
                .At(33.571f, -1.821f).From("n_4368");
            ring34.Minor(MinorEffects.Armor, "n_4449")
                .At(33.571f, 1.821f).From("n_4455");
            ring34.Mid(MinorEffects.Armor, "n_4359")
                .At(33.796f, -4.593f).From("n_4357");
            ring34.Mid(MidTypes.KnockbackTaken, "n_4446")
                .At(33.796f, 4.593f).From("n_4444");
            ring34.Mid(MidTypes.EquipmentSpeedPenalty, "n_4361")
                .At(33.965f, -8.843f).From("n_4357", "n_4358");
            ring34.Mid(MidTypes.KnockbackTaken, "n_4448")
                .At(33.965f, 8.843f).From("n_4444", "n_4445");
            // The last slot-placed spine node. n_4306 at 35.6 and n_4305 at 37.2 carry the spine
            // outward from it, and n_4305 also names last_bastion.
            ring34.Minor(MinorEffects.CarryWeight, "n_4304")
                .Slot(SlotAnchor.Spine, steps: 0).From("n_4301");
            ring34.Mid(MinorEffects.Armor, "n_4360")
                .At(34.238f, -13.121f).From("n_4358");
            ring34.Mid(MidTypes.KnockbackTaken, "n_4447")
                .At(34.238f, 13.121f).From("n_4445");
            ring34.Minor(MinorEffects.CarryWeight, "n_4316")
                .At(34.25f, -27.725f).From("n_4315");
            ring34.Minor(MinorEffects.Armor, "n_4403")
                .At(34.25f, 27.725f).From("n_4402");

            ring35.Mid(MidTypes.DurabilityLoss, "n_4363")
                .At(34.637f, -2.497f).From("n_4362");
            ring35.Mid(MidTypes.EquipmentSpeedPenalty, "n_4450")
                .At(34.637f, 2.497f).From("n_4449");
            ring35.Minor(MinorEffects.Armor, "n_4336")
                .At(34.928f, -25.647f).From("n_4316");
            ring35.Minor(MinorEffects.CarryWeight, "n_4423")
                .At(34.928f, 25.647f).From("n_4403");
            // Four ring35 mids list no From: n_4378, n_4465, n_4339 and n_4426. They are named by
            // n_4376, n_4463, n_4338 and n_4425 in turn.
            ring35.Mid(MidTypes.DurabilityLoss, "n_4378")
                .At(35.173f, -30.636f);
            ring35.Mid(MidTypes.EquipmentSpeedPenalty, "n_4465")
                .At(35.173f, 30.636f);
            ring35.Mid(MidTypes.DurabilityLoss, "n_4339")
                .At(35.215f, -19.029f);
            ring35.Mid(MidTypes.KnockbackTaken, "n_4426")
                .At(35.215f, 19.029f);

            ring36.Minor(MinorEffects.CarryWeight, "n_4306")
                .At(35.6f, 0f).From("n_4304");
            ring36.Minor(MinorEffects.Armor, "n_4337")
                .At(35.644f, -23.597f).From("n_4336");
            ring36.Minor(MinorEffects.CarryWeight, "n_4424")
                .At(35.644f, 23.597f).From("n_4423");
            ring36.Minor(MinorEffects.Armor, "n_4364")
                .At(35.705f, -3.173f).From("n_4363");
            ring36.Minor(MinorEffects.CarryWeight, "n_4451")
                .At(35.705f, 3.173f).From("n_4450");
            ring36.Mid(MidTypes.DurabilityLoss, "n_4366")
                .At(36.382f, -5.657f).From("n_4364");
            ring36.Mid(MidTypes.EquipmentSpeedPenalty, "n_4453")
                .At(36.382f, 5.657f).From("n_4451");
            ring36.Minor(MinorEffects.Armor, "n_4338")
                .At(36.397f, -21.572f).From("n_4339", "n_4337");
            ring36.Minor(MinorEffects.CarryWeight, "n_4425")
                .At(36.397f, 21.572f).From("n_4426", "n_4424");

            ring37.Minor(MinorEffects.Armor, "n_4376")
                .At(36.644f, -32.589f).From("n_4378");
            ring37.Minor(MinorEffects.CarryWeight, "n_4463")
                .At(36.644f, 32.589f).From("n_4465");
            ring37.Minor(MinorEffects.CarryWeight, "n_4365")
                .At(36.798f, -1.797f).From("n_4364");
            ring37.Minor(MinorEffects.Armor, "n_4452")
                .At(36.798f, 1.797f).From("n_4451");
            ring37.Minor(MinorEffects.Armor, "n_4341")
                .At(37.183f, -19.566f).From("n_4338");
            ring37.Minor(MinorEffects.CarryWeight, "n_4428")
                .At(37.183f, 19.566f).From("n_4425");
            ring37.Minor(MinorEffects.CarryWeight, "n_4305")
                .At(37.2f, 0f).From("n_4306", "last_bastion");

            ring38.Minor(MinorEffects.Armor, "n_4375")
                .At(37.599f, -29.321f).From("n_4376");
            ring38.Minor(MinorEffects.CarryWeight, "n_4462")
                .At(37.599f, 29.321f).From("n_4463");
            ring38.Mid(MidTypes.DurabilityLoss, "n_4367")
                .At(37.651f, -4.402f).From("n_4366", "n_4365");
            ring38.Mid(MidTypes.EquipmentSpeedPenalty, "n_4454")
                .At(37.651f, 4.402f).From("n_4453", "n_4452");
            // n_4340 and n_4427 join the ring36 chains with the outermost chains. This local
            // n_4427 is a separate id from bulwark.n_4427, which n_4314 names.
            ring38.Mid(MidTypes.KnockbackTaken, "n_4340")
                .At(37.876f, -25.77f).From("n_4338", "n_4375");
            ring38.Mid(MidTypes.KnockbackTaken, "n_4427")
                .At(37.876f, 25.77f).From("n_4425", "n_4462");
            ring38.Mid(MidTypes.EquipmentSpeedPenalty, "n_4342")
                .At(38.001f, -17.577f).From("n_4341");
            ring38.Mid(MidTypes.KnockbackTaken, "n_4429")
                .At(38.001f, 17.577f).From("n_4428");
            // n_4377 and n_4464 end the outermost side branches at ±34.544, the largest second
            // coordinate in the tree. Each is tied to a keystone (even_ground or focus) and to a
            // ring37 node.
            ring38.Mid(MidTypes.DurabilityLoss, "n_4377")
                .At(38.117f, -34.544f).From("n_4376", "even_ground");
            ring38.Mid(MidTypes.EquipmentSpeedPenalty, "n_4464")
                .At(38.117f, 34.544f).From("n_4463", "focus");

            // Called once, after the last node is declared, so every node and From id in this
            // method has been added by the time it runs. Every plain From id above names a node
            // added on an earlier line; keeping that order when adding nodes means no id is used
            // before its node exists.
            warrior.RegisterAll();
        }
    }
}
