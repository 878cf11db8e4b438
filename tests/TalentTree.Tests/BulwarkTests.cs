/*
 * Plays short fights with a freshly created player and compares numbers such as armour, damage
 * taken or dealt, stagger, stamina and status effects against percentages written beside the
 * asserts. Talents are granted through World.Learn or through the talent_setrank console command.
 * Fight equips gear, spawns foes, lands strikes and advances time. Most tests remove the foes they
 * spawned before returning, and several timers carry over between tests.
 */
using Example;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

[Collection("Game")]
public class BulwarkTests
{
    /// <summary>
    /// Goes through the console, so the rank is set exactly as a player's command would set it.
    /// </summary>
    private static void Rank(string id, int rank) => GameHost.Type($"talent_setrank bulwark.{id} {rank}");

    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        GameHost.Frames(1);
        Input.SetKey(key, false);
        GameHost.Frames(1);
    }

    private sealed class Outcome
    {
        public float Armor, Taken, Thorns, RangedTaken;
    }

    /// <summary>
    /// Each call starts a new player, so the learned and unlearned runs share no ranks or gear.
    /// Armour is read before any hit, and Thorns covers only the melee strike, because the foe's
    /// health is sampled around that strike alone.
    /// </summary>
    private static Outcome Stand(bool learned)
    {
        Player player = World.NewPlayer();
        if (learned) World.Learn("bulwark.minor_armor_1", "bulwark.iron_skin", "bulwark.thorns", "bulwark.pavise");
        Fight.Feed(player);
        Fight.Equip(player, Fight.Chest(20f));
        Humanoid foe = Fight.Foe();
        var outcome = new Outcome { Armor = player.GetBodyArmor() };
        float health = foe.GetHealth();
        outcome.Taken = Fight.Strike(foe, player, 30f);
        outcome.Thorns = health - foe.GetHealth();
        outcome.RangedTaken = Fight.Strike(foe, player, 30f, ranged: true);
        Fight.Remove(foe);
        return outcome;
    }

    [Fact]
    public void Bulwark_minor_iron_skin_thorns_and_pavise_change_the_fight()
    {
        // Example: 20 armour becomes 20 × 1.0575 = 21.15 with the talents, and stays 20 without
        // them.
        Outcome without = Stand(false), with = Stand(true);
        // Armor minor +0.75 % and Iron Skin +5 %.
        Assert.Equal(20f * (1f + 0.0075f + 0.05f), with.Armor, 2);
        Assert.Equal(20f, without.Armor, 2);
        // Thorns sends 5 % of the damage taken back to the attacker.
        Assert.Equal(0f, without.Thorns);
        Assert.Equal(0.05f * with.Taken, with.Thorns, 2);
        // Pavise: a ranged hit hurts less than the same blow in melee; without it both hurt alike.
        Assert.Equal(without.Taken, without.RangedTaken, 2);
        // Pavise must cut the ranged hit by more than 15 % relative to the same melee blow.
        Assert.True(with.RangedTaken < with.Taken * 0.85f, $"{with.RangedTaken} vs {with.Taken}");
    }

    [Fact]
    public void Shield_slam_answers_the_fifth_block_in_a_row_and_a_lowered_guard_starts_over()
    {
        // The guard is raised for `first` blocks, lowered, then raised again for `second` blocks.
        // The return value is the damage the foe took.
        float Blocks(bool learned, int first, int second)
        {
            Player player = World.NewPlayer();
            if (learned) Rank("shield_slam", 1);
            Fight.Feed(player);
            Fight.Equip(player, Fight.Shield(true, blockPower: 30f));
            Humanoid foe = Fight.Foe();
            float health = foe.GetHealth();
            foreach (int row in new[] { first, second })
            {
                Fight.RaiseBlock(player);
                for (int i = 0; i < row; i++) Fight.Strike(foe, player, 5f);
                Fight.RaiseBlock(player, false);
            }
            float lost = health - foe.GetHealth();
            Fight.Remove(foe);
            return lost;
        }
        Assert.Equal(0f, Blocks(false, 5, 0));
        // Eight blocks split 4 + 4 never reach five in a row, so the slam stays silent. Five in a
        // row costs the foe 30, the shield's block power here.
        Assert.Equal(0f, Blocks(true, 4, 4));
        Assert.Equal(30f, Blocks(true, 5, 0), 0);
    }

    [Fact]
    public void Warden_taunts_on_its_key_with_a_tower_shield_heals_blocks_then_cools_down()
    {
        Player player = World.NewPlayer();
        Rank("warden", 3);
        Fight.Feed(player);
        Fight.Equip(player, Fight.Shield(false));
        // The foe runs AI and first targets the player-spawned ally, which stands a metre behind
        // the player.
        Humanoid foe = Fight.Foe(z: 3f, ai: true);
        Humanoid ally = Fight.Foe(z: 4f);
        ally.m_faction = Character.Faction.PlayerSpawned;
        var ai = foe.GetComponent<MonsterAI>();
        Assert.Equal(ally, ai.FindEnemy());

        // A round shield does not carry the taunt.
        Press(KeyCode.Q);
        // Shield(false) is the round shield. The taunt needs Shield(true).
        Assert.False(Fight.Has(player, "TT_Bulwark_Warden"));

        Fight.Equip(player, Fight.Shield(true));
        // Clearing the shown messages means Shown can only match the shout from this press.
        MessageHud.instance.m_shown.Clear();
        Press(KeyCode.Q);
        StatusEffect warden = Fight.Get(player, "TT_Bulwark_Warden");
        Assert.NotNull(warden);
        Assert.True(Fight.Shown("$tt_bulwark_warden_shout"));
        Assert.Contains(warden.m_startEffectInstances, vfx => vfx.name.StartsWith("vfx_bulwark_warden"));
        Assert.Equal(player, ai.FindEnemy());

        // While it runs, a blocked hit heals 8 % of max health (rank 3); an open hit does not.
        player.SetHealth(100f);
        Fight.Strike(foe, player, 5f);
        Assert.True(player.GetHealth() < 100f);
        player.SetHealth(100f);
        Fight.RaiseBlock(player);
        float taken = Fight.Strike(foe, player, 5f);
        Fight.RaiseBlock(player, false);
        // A negative taken means the player gained health. The heal must outweigh the blow by over
        // 7 % of max health; for example, at 100 max health, +8 heal minus a small hit stays under
        // -7.
        Assert.True(taken < -0.07f * player.GetMaxHealth());

        // Just past the effect's length: the foe returns to the ally, a cooldown of more than 29 s
        // is running, and Q does nothing meanwhile.
        Fight.Seconds(10.2f);
        Assert.False(Fight.Has(player, "TT_Bulwark_Warden"));
        Assert.Equal(ally, ai.FindEnemy());
        Assert.True(Fight.Get(player, "TT_Bulwark_Warden_CD").GetRemaningTime() > 29f);
        Press(KeyCode.Q);
        Assert.False(Fight.Has(player, "TT_Bulwark_Warden"));
        Fight.Remove(foe, ally);
    }

    /// <summary>Block held, then run and forward pressed together, as the charge asks.</summary>
    private static void Charge(Player player)
    {
        Fight.RaiseBlock(player);
        ZInput.SetButton("Forward", true);
        ZInput.SetButton("Run", true);
        GameHost.Frames(1);
        ZInput.SetButton("Run", false);
        ZInput.SetButton("Forward", false);
    }

    [Fact]
    public void Shield_charge_drives_through_what_is_in_front_and_ends_on_release_after_a_second()
    {
        Player player = World.NewPlayer();
        Rank("shield_charge", 1);
        Fight.Feed(player);
        Fight.Equip(player, Fight.Shield(false));
        Humanoid foe = Fight.Foe(z: 3f);
        Charge(player);
        // The round shield does not start the charge.
        Assert.False(Fight.Has(player, "TT_Bulwark_ShieldCharge"));
        Fight.RaiseBlock(player, false);

        Fight.Equip(player, Fight.Shield(true));
        MessageHud.instance.m_shown.Clear();
        float health = foe.GetHealth();
        Charge(player);
        Assert.True(Fight.Has(player, "TT_Bulwark_ShieldCharge"));
        Assert.True(Fight.Shown("$tt_bulwark_shield_charge_shout"));
        // The player has 50 stamina after Feed, and the charge costs 40.
        Assert.Equal(50f - 40f, player.GetStamina(), 0);
        Fight.Seconds(1f);
        // 25 % of max health as blunt, plus chop for what stands in the way.
        Assert.Equal(0.25f * player.GetMaxHealth() + 20f, health - foe.GetHealth(), 1);
        // The player ends up past the foe, which stood at z = 3.
        Assert.True(player.transform.position.z > 5f);
        Fight.RaiseBlock(player, false);
        GameHost.Frames(1);
        Assert.False(Fight.Has(player, "TT_Bulwark_ShieldCharge"));
        Assert.True(Fight.Get(player, "TT_Bulwark_ShieldCharge_CD").GetRemaningTime() > 29f);
        // Stamina is refilled so the refused third charge can only be down to the cooldown.
        player.m_stamina = 50f;
        Charge(player);
        Assert.False(Fight.Has(player, "TT_Bulwark_ShieldCharge"));
        Fight.RaiseBlock(player, false);
        Fight.Remove(foe);
    }

    [Fact]
    public void Immolation_burns_an_alerted_foe_in_reach_every_four_seconds_but_not_while_crouching()
    {
        Player player = World.NewPlayer();
        Rank("immolation", 2);
        Fight.Feed(player);
        Fight.Equip(player, Fight.Chest(50f), Fight.Shield(true));
        Humanoid calm = Fight.Foe(z: 2f), far = Fight.Foe(z: 8f, ai: true);
        far.GetBaseAI().SetAlerted(true);
        float Burned(Character foe)
        {
            float health = foe.GetHealth();
            Fight.Seconds(4.1f);
            return health - foe.GetHealth();
        }
        // Neither the unalerted foe within reach nor the alerted foe 8 m away is burned.
        Assert.Equal(0f, Burned(calm));
        Assert.Equal(0f, Burned(far));
        Humanoid angry = Fight.Foe(z: 3f, ai: true);
        angry.GetComponent<MonsterAI>().m_targetCreature = player;
        angry.GetBaseAI().SetAlerted(true);
        // The pulse timer runs on from earlier tests: wait for this pulse's burn to start.
        float start = angry.GetHealth();
        // Waits at most 300 frames for the angry foe's health to first drop, which marks the start
        // of a pulse.
        for (int i = 0; i < 300 && angry.GetHealth() == start; i++) GameHost.Frames(1);
        ZInput.SetButton("Crouch", true);
        GameHost.Frames(1);
        ZInput.SetButton("Crouch", false);
        Assert.True(player.IsCrouching());
        // Rank 2: 20 % of the armor as fire, burning on for a while; crouched, no new pulse.
        Fight.Seconds(8f);
        // A chest armour of 50 at 20 % gives 10 fire damage in total from the one pulse started
        // before crouching. Burned then shows no further pulse while crouched.
        Assert.Equal(0.2f * 50f, start - angry.GetHealth(), 1);
        Assert.Equal(0f, Burned(angry));
        Fight.Remove(calm, far, angry);
    }

    [Fact]
    public void Immovable_and_battle_hardened_cut_stagger_per_enemy_near_up_to_its_cap()
    {
        Player player = World.NewPlayer();
        Rank("immovable", 3);
        Rank("battle_hardened", 3);
        Fight.Feed(player);
        float Stagger()
        {
            // Waiting 1.1 s lets the count of nearby enemies refresh before each measured hit.
            Fight.Seconds(1.1f);
            player.m_staggerDamage = 0f;
            player.AddStaggerDamage(10f, Vector3.back, null);
            return player.m_staggerDamage;
        }
        Assert.Equal(10f * (1f - 0.15f), Stagger(), 2);
        var foes = new Humanoid[6];
        for (int i = 0; i < foes.Length; i++) foes[i] = Fight.Foe(z: 2f + i);
        // Rank 3: -9 % per enemy within 8 m, at most five counted.
        Assert.Equal(10f * (1f - 0.15f - 5 * 0.09f), Stagger(), 2);
        Fight.Remove(foes);
        // Once the foes are gone, the battle-hardened effect lapses and stagger returns to 8.5.
        Fight.Seconds(1.6f);
        Assert.False(Fight.Has(player, "TT_Bulwark_BattleHardened"));
        Assert.Equal(10f * (1f - 0.15f), Stagger(), 2);
    }

    [Fact]
    public void Ironclad_and_the_amplifier_mids_raise_health_and_armor_from_the_sector_minors()
    {
        Player player = World.NewPlayer();
        Fight.Feed(player, 100f);
        Fight.Equip(player, Fight.Chest(40f));
        float health = player.GetMaxHealth();
        World.Learn("bulwark.minor_hp_1", "bulwark.minor_armor_1", "bulwark.bulwark_spine_mid", "bulwark.bulwark_mid_right");
        Rank("ironclad", 2);
        GameHost.Frames(2);
        // Each amplifier adds its sector's minor subtotal again: hp 2 × 0.75 %, armor 2 × 0.75 %.
        Assert.Equal(40f * 1.015f, player.GetBodyArmor(), 2);
        // Ironclad rank 2 adds 30 % of the raised armour to health. For example, 100 base health
        // gives 101.5 + 12.18 = 113.68.
        Assert.Equal(health * 1.015f + 0.3f * 40f * 1.015f, player.GetMaxHealth(), 1);
    }

    [Fact]
    public void Bulwarks_edge_hits_harder_the_more_health_is_left()
    {
        Player player = World.NewPlayer();
        Fight.Feed(player, 175f);
        Fight.Equip(player, Fight.Weapon(Skills.SkillType.Clubs, blunt: 20f));
        Humanoid foe = Fight.Foe();
        // The baseline swing is measured before the talent is ranked, against the same foe.
        float plain = Fight.SwingAt(player, foe);
        Rank("bulwarks_edge", 2);
        // 1 % per 25 health: 200 health gives +8 %, 50 health +2 %.
        Assert.Equal(plain * 1.08f, Fight.SwingAt(player, foe), 1);
        player.SetHealth(50f);
        Assert.Equal(plain * 1.02f, Fight.SwingAt(player, foe), 1);
        Fight.Remove(foe);
    }
}
