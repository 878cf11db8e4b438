using System;
using System.Collections.Generic;
using Example;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace TalentTree.Tests;

/// <summary>The balance patches every player gets, through hits, blocks and draws in the game.</summary>
[Collection("Game")]
public sealed class BalanceTests : IDisposable
{
    public void Dispose()
    {
        Heightmap.s_biome = Heightmap.Biome.Meadows;
        foreach (string button in new[] { "Attack", "Block", "Forward", "Run" }) ZInput.SetButton(button, false);
        Balance.ArmorDebug.Enabled.Value = false;
    }

    /// <summary>A wild creature in front of the player (at the origin, facing +z), spawned in the given biome.</summary>
    internal static T Creature<T>(float health, Heightmap.Biome biome, float z = 1.5f, bool boss = false) where T : Character
    {
        Heightmap.s_biome = biome;
        var go = new GameObject("Greydwarf");
        go.transform.position = new Vector3(0f, 0f, z);
        go.transform.rotation = Quaternion.LookRotation(Vector3.back);
        go.AddComponent<ZNetView>();
        T creature = go.AddComponent<T>();
        creature.m_health = health;
        creature.m_faction = Character.Faction.ForestMonsters;
        creature.m_boss = boss;
        go.AddComponent<MonsterAI>().m_viewRange = 0f;
        GameHost.Frames(1);
        return creature;
    }

    internal static ItemDrop.ItemData Equip(Humanoid who, ItemDrop.ItemData.ItemType type, Action<ItemDrop.ItemData.SharedData> setup)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_itemType = type;
        setup(item.m_shared);
        who.GetInventory().AddItem(item);
        who.EquipItem(item);
        return item;
    }

    internal static void Remove(params Component[] things)
    {
        foreach (Component thing in things) Object.Destroy(thing.gameObject);
        GameHost.Frames(1);
    }

    /// <summary>The creature swings its club once at the player; the hit lands 0.3 s after the swing starts.</summary>
    private static Humanoid Attacker(float blunt)
    {
        var creature = Creature<Humanoid>(100f, Heightmap.Biome.Meadows);
        Equip(creature, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => { s.m_damages.m_blunt = blunt; s.m_skillType = Skills.SkillType.Clubs; });
        return creature;
    }

    private static string Logged(Action action)
    {
        var log = new System.IO.StringWriter();
        System.IO.TextWriter stdout = System.Console.Out;
        System.Console.SetOut(log);
        try { action(); }
        finally { System.Console.SetOut(stdout); }
        return log.ToString();
    }

    [Fact]
    public void HitsOnACreatureAndOnAPlayerTakeWhatTheRulesGive()
    {
        Player player = World.NewPlayer();
        player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 50f);
        ItemDrop.ItemData sword = Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 100f);
        var creature = Creature<Character>(100f, Heightmap.Biome.Plains);

        // Plains: health ×1.3, armor takes 24 %; skill 50 fixes the damage at 0.4 + 0.6 × 0.5 = 0.7.
        Assert.Equal(130f, creature.GetMaxHealth(), 3);
        player.StartAttack(null, false);
        GameHost.Frames(20);
        Assert.Equal(130f - 100f * 0.7f * 0.76f, creature.GetHealth(), 3);
        Assert.Contains("$inventory_slash: <color=orange>100</color> <color=yellow>(70)</color>",
            ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f));
        Remove(creature);

        // The player's 20.4 armor counts as 13.26 against a 20 blunt blow: 20² / (4 × 13.26) taken.
        Equip(player, ItemDrop.ItemData.ItemType.Chest, s => s.m_armor = 20.4f);
        InventoryGui.instance.Show(null);
        GameHost.Frames(1);
        Assert.Equal("20", InventoryGui.instance.m_armor.text);
        InventoryGui.instance.Hide();
        float expected = 400f / (4f * 20.4f * 0.65f);
        Humanoid attacker = Attacker(20f);
        string quiet = Logged(() => { attacker.StartAttack(player, false); GameHost.Frames(20); });
        Assert.Equal(25f - expected, player.GetHealth(), 3);
        Assert.DoesNotContain("[ArmorDebug]", quiet);

        player.SetHealth(25f);
        GameHost.Frames(40);
        player.transform.position = Vector3.zero;
        Balance.ArmorDebug.Enabled.Value = true;
        string log = Logged(() => { attacker.StartAttack(player, false); GameHost.Frames(20); });
        Assert.Contains("[ArmorDebug] hit: 20.0 damage, max HP 25, armor from gear 20.4, with talents 20.4 || " +
            "vanilla (gear only): 4.9 taken (75.5% blocked), effective HP 102, survives 5.1 hits | " +
            $"TalentTree (gear only): {expected:0.0} taken", log);
        Assert.Equal(25f - expected, player.GetHealth(), 3);
        Remove(attacker);
    }

    [Fact]
    public void CreatureArmorFallsUnderADebuffAndEventCreaturesTakeTheirNewBiomesHealth()
    {
        Player player = World.NewPlayer();
        Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 100f);
        var creature = Creature<Character>(1000f, Heightmap.Biome.Plains);

        // Hamstrung with 50 % armor reduction: 24 % becomes 12 %; skill 0 hits for 0.4.
        creature.GetSEMan().AddStatusEffect(Talents.Warrior.Effects.SE_Hamstrung.Hash, false, 30, 0.5f);
        player.StartAttack(null, false);
        GameHost.Frames(50);
        float health = 1300f - 40f * 0.88f;
        Assert.Equal(health, creature.GetHealth(), 3);

        // Once the debuff has ended, the armor is whole again (the skill the first blow raised is set back).
        GameHost.Frames(600);
        player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 0f);
        player.StartAttack(null, false);
        GameHost.Frames(20);
        Assert.Equal(health - 40f * 0.76f, creature.GetHealth(), 3);
        Remove(creature);

        // Tagged at its spawn in the Deep North (as SkillsReworked tags creatures), then turned into
        // an event creature standing in the Meadows: its health follows the Meadows.
        Heightmap.s_biome = Heightmap.Biome.DeepNorth;
        var go = new GameObject("Draugr");
        go.AddComponent<ZNetView>();
        go.AddComponent<SkillsReworked.Systems.Rewards.MobBiomeTracker>().SpawnBiome = Heightmap.Biome.DeepNorth;
        var raider = go.AddComponent<Character>();
        raider.m_level = 2;
        var ai = go.AddComponent<MonsterAI>();
        GameHost.Frames(1);
        Heightmap.s_biome = Heightmap.Biome.Meadows;
        Assert.Equal(290f, raider.GetMaxHealth(), 3);
        ai.SetEventCreature(true);
        Assert.Equal(220f, raider.GetMaxHealth(), 3);
        Assert.Equal(220f, raider.GetHealth(), 3);
        Remove(raider);
    }

    [Fact]
    public void AStaggeredTargetTakesMoreByTheAttackersBlockingSkill()
    {
        Player player = World.NewPlayer();
        player.GetSkills().SetSkillLevel(Skills.SkillType.Blocking, 50f);
        Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 100f);
        var creature = Creature<Character>(1000f, Heightmap.Biome.Meadows);
        creature.m_staggerDamageFactor = 0f;

        // The local player's own skill: 1.5 + 0.5 × 0.5 = 1.75 times the 40 a skill-0 blow deals.
        creature.Stagger(Vector3.back);
        player.StartAttack(null, false);
        GameHost.Frames(20);
        float health = 1100f - 40f * 1.75f;
        Assert.Equal(health, creature.GetHealth(), 3);

        // The heartbeat publishes the factor where other machines read it.
        GameHost.Frames(110);
        Assert.Equal(0.5f, player.m_nview.GetZDO().GetFloat("tt_blocking_skill_factor".GetStableHashCode(), -1f), 3);

        // Another player's blow reads the factor its owner published (full skill: 2×); two
        // players near the creature scale every blow by 1 / 1.3.
        var other = new GameObject("Player");
        other.AddComponent<ZNetView>();
        var remote = other.AddComponent<Player>();
        remote.m_nview.GetZDO().Set("tt_blocking_skill_factor".GetStableHashCode(), 1f);
        Equip(remote, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 100f);
        GameHost.Frames(1);
        creature.Stagger(Vector3.back);
        remote.StartAttack(null, false);
        GameHost.Frames(20);
        health -= 40f * 2f / 1.3f;
        Assert.Equal(health, creature.GetHealth(), 3);
        Remove(remote);

        // An effect that would turn a blow's stagger negative adds none instead of taking the build-up away.
        creature.m_staggerTimer = 0f;
        var calm = ScriptableObject.CreateInstance<SE_Stats>();
        calm.name = "Calm";
        calm.m_staggerModifier = -2f;
        creature.GetSEMan().AddStatusEffect(calm);
        creature.m_staggerDamage = 100f;
        creature.m_staggerDamageFactor = 0.5f;
        var blow = new HitData { m_damage = { m_slash = 40f } };
        blow.SetAttacker(player);
        creature.Damage(blow);
        Assert.Equal(100f, creature.m_staggerDamage, 3);
        Remove(creature);
    }

    /// <summary>
    /// The creature's blow lands on the player's raised block: raised just before it (a parry) or
    /// long before. Gives the health and stamina the block cost.
    /// </summary>
    private static (float damage, float stamina) Block(Player player, Humanoid attacker, bool parry)
    {
        GameHost.Frames(40);
        player.transform.position = Vector3.zero;
        player.SetHealth(player.GetMaxHealth());
        attacker.m_staggerTimer = 0f;
        if (!parry)
        {
            ZInput.SetButton("Block", true);
            GameHost.Frames(20);
        }
        player.m_stamina = player.GetMaxStamina();
        attacker.StartAttack(player, false);
        GameHost.Frames(10);
        ZInput.SetButton("Block", true);
        GameHost.Frames(10);
        ZInput.SetButton("Block", false);
        GameHost.Frames(1);
        return (player.GetMaxHealth() - player.GetHealth(), player.GetMaxStamina() - player.m_stamina);
    }

    [Fact]
    public void WeaponParriesIgnoreTheBlockingSkillAndBlocksDrainTheOtherStamina()
    {
        Player player = World.NewPlayer();
        player.GetSkills().SetSkillLevel(Skills.SkillType.Blocking, 100f);
        ItemDrop.ItemData sword = Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s =>
        {
            s.m_blockPower = 20f;
            s.m_timedBlockBonus = 2f;
            s.m_damageModifiers.Add(new HitData.DamageModPair { m_type = HitData.DamageType.Blunt, m_modifier = HitData.DamageModifier.Resistant });
        });
        Humanoid attacker = Attacker(30f);

        // A sword blocks with its bare 20 (the skill would make it 30): 30² / (4 × 20) gets through.
        // A parry meets the blow with the sword's own resistance (15 left) and its bare 20 again,
        // the ×2 bonus divided out. A parry drains the plain block's 10 stamina, a plain block the
        // parry's 5.
        Assert.Equal((15f * 15f / 80f, 10f), Block(player, attacker, true), new Near());
        Assert.Equal((11.25f, 5f), Block(player, attacker, false), new Near());
        string tooltip = ItemDrop.ItemData.GetTooltip(sword, 1, false, 0f);
        Assert.Contains("$item_blockarmor: <color=orange>20</color>\n", tooltip);
        Assert.DoesNotContain("$item_parrybonus", tooltip);

        // A shield keeps the skill: 30² / (4 × 30).
        ItemDrop.ItemData shield = Equip(player, ItemDrop.ItemData.ItemType.Shield,
            s => { s.m_blockPower = 20f; s.m_timedBlockBonus = 2f; });
        Assert.Equal((7.5f, 5f), Block(player, attacker, false), new Near());
        tooltip = ItemDrop.ItemData.GetTooltip(shield, 1, false, 0f);
        Assert.Contains("$item_blockarmor: <color=orange>30</color> <color=yellow>(30)</color>", tooltip);
        Assert.Contains("$item_parrybonus: <color=orange>2x</color>", tooltip);
        Remove(attacker);
    }

    private sealed class Near : IEqualityComparer<(float, float)>
    {
        public bool Equals((float, float) a, (float, float) b) => Math.Abs(a.Item1 - b.Item1) < 0.01f && Math.Abs(a.Item2 - b.Item2) < 0.01f;
        public int GetHashCode((float, float) value) => 0;
    }

    [Fact]
    public void ABowDrawsByTheRaisedFactorAndSlowsAndAttackingStopsARun()
    {
        Player player = World.NewPlayer();
        player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 100f);
        Equip(player, ItemDrop.ItemData.ItemType.Bow, s =>
        {
            s.m_skillType = Skills.SkillType.Bows;
            s.m_attack.m_bowDraw = true;
            s.m_attack.m_drawDurationMin = 1f;
            s.m_attack.m_speedFactor = 0.5f;
        });

        // At full skill the draw takes 0.3 of its time (0.2 in the game): after 0.2 s it is two thirds drawn,
        // and walking is slowed by half of what is left to draw on top of the bow's own 0.5.
        ZInput.SetButton("Attack", true);
        GameHost.Frames(10);
        float draw = player.GetAttackDrawPercentage();
        Assert.InRange(player.m_attackDrawTime, 0.15f, 0.21f);
        Assert.Equal(player.m_attackDrawTime / 0.3f, draw, 3);
        Assert.Equal(0.5f * (1f - 0.5f * (1f - draw)), player.GetAttackSpeedFactorMovement(), 3);
        ZInput.SetButton("Attack", false);
        GameHost.Frames(50);

        // Running forward, then swinging a sword: no run (and no run stamina) while the swing lasts.
        Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 10f);
        ZInput.SetButton("Forward", true);
        ZInput.SetButton("Run", true);
        float stamina = player.m_stamina;
        GameHost.Frames(3);
        Assert.True(player.m_stamina < stamina);
        player.StartAttack(null, false);
        stamina = player.m_stamina;
        GameHost.Frames(10);
        Assert.Equal(stamina, player.m_stamina, 3);
    }
}
