/*
 * Tests of Valkyrie talents, each measuring a fight or movement number and comparing it with the
 * same measurement taken without the talent. Every run builds a new local player through
 * Kit.Player, learns talents through the console with World.Learn and then advances the game with
 * GameHost.Frames, so timings are counted in frames rather than seconds. Several tests loop over
 * learned false then true, so the first pass yields the baseline that the second pass is judged
 * against. The tests share the local player, the ZInput buttons and Heightmap.s_biome, so any test
 * that changes the biome sets it back to Meadows before it spawns anything else.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

/// <summary>
/// Joins the Game collection so that the GameFixture starts the game once before these tests run.
/// Because the assembly disables test parallelization, they also never overlap other tests that
/// move the same local player or press the same buttons.
/// </summary>
[Collection("Game")]
public class ValkyrieTests
{
    /// <summary>
    /// Gives the straight-line distance covered while Forward is held for the given frames. Two
    /// calls with equal frame counts therefore give a speed ratio, such as the 1.3 of the
    /// weapon-swap burst or the 1.025 of the sneak mid.
    /// </summary>
    private static float Walked(Player player, int frames)
    {
        Vector3 from = player.transform.position;
        Kit.Hold("Forward", frames);
        return Vector3.Distance(from, player.transform.position);
    }

    /// <summary>
    /// The tests call this once before a crouched measurement and once after it, so each pair
    /// brackets a crouched stretch.
    /// </summary>
    private static void Crouch() => Kit.Hold("Crouch", 1);

    // A sword hit the player lands on the target outside a swing.
    private static float Strike(Player player, Character target, float slash)
    {
        // The hit is built by hand and aimed at the target's centre, so no swing animation or
        // reach decides whether it lands.
        var hit = new HitData { m_skill = Skills.SkillType.Swords, m_point = target.GetCenterPoint() };
        hit.m_damage.m_slash = slash;
        hit.SetAttacker(player);
        // Setting the player as attacker is what lets attacker-side talents such as Duel Series
        // scale the slash. The extra frame gives any effect the hit starts time to settle before
        // the loss is read.
        return Kit.Lost(target, () => { target.Damage(hit); GameHost.Frames(1); });
    }

    [Fact]
    public void PeakConditionLethalPatienceAndAStaminaMinorChangeTheFight()
    {
        // The baseline: a player with the same sword and no talents, whose swing takes 30 off a
        // dummy at the same spot.
        Player plain = Kit.Player(Kit.Sword());
        var dummy = Kit.Dummy(new Vector3(0, 0, 1.5f));
        float plainSwing = Kit.Lost(dummy, Kit.Swing);
        float plainStamina = plain.GetMaxStamina();
        Kit.Destroy(dummy);

        Player valkyrie = Kit.Player(Kit.Sword());
        World.Learn("valkyrie.peak_condition", "valkyrie.lethal_patience", "valkyrie.n_4378");
        dummy = Kit.Dummy(new Vector3(0, 0, 1.5f));
        float healthy = Kit.Lost(dummy, Kit.Swing);
        Assert.NotNull(Kit.Effect(valkyrie, "TT_Valkyrie_PeakCondition"));
        Crouch();
        // These 300 frames are the six crouched seconds that the comment on the asserts counts for
        // Lethal Patience.
        GameHost.Frames(300);
        Assert.Equal("+50%", Kit.Effect(valkyrie, "TT_Valkyrie_LethalPatience").GetIconText());
        Assert.True(valkyrie.m_nview.GetZDO().GetBool("valkyrie_lethal_patience_glow3_vfx_active"));
        float patient = Kit.Lost(dummy, Kit.Swing);
        Crouch();
        // Health is set to 85 %, below the 90 % Peak Condition needs. After five frames that
        // effect is gone, and the 30 the next swing takes shows that neither bonus remains.
        valkyrie.SetHealth(valkyrie.GetMaxHealth() * 0.85f);
        GameHost.Frames(5);
        Assert.Null(Kit.Effect(valkyrie, "TT_Valkyrie_PeakCondition"));
        float hurt = Kit.Lost(dummy, Kit.Swing);
        Kit.Destroy(dummy);

        Assert.Equal(30f, plainSwing, 2);
        // Peak Condition +25 % at 90 % health or more; six crouched seconds add Lethal Patience's 50 %.
        Assert.Equal(37.5f, healthy, 2);
        // 52.5 = 30 × (1 + 0.25 + 0.5), so the two bonuses add together. Multiplying them would
        // give 56.25.
        Assert.Equal(52.5f, patient, 2);
        Assert.Equal(30f, hurt, 2);
        // The minor: +0.75 % food stamina.
        Assert.Equal(plainStamina * 1.0075f, valkyrie.GetMaxStamina(), 3);
    }

    [Fact]
    public void WeaponSwapBurstsOnARangedMeleeSwapThenCoolsDown()
    {
        // The pass with learned false gives the stamina and speed that the learned pass must beat.
        foreach (bool learned in new[] { false, true })
        {
            var sword = Kit.Sword();
            // The inventory is read later by index as bow, sword, sword, which gives a
            // ranged-to-melee swap and a melee-to-melee swap.
            Player player = Kit.Player(Kit.Bow(), sword, Kit.Sword());
            if (learned) World.Learn("valkyrie.weapon_swap");
            float before = Walked(player, 25);
            // Stamina is lowered to 10 so the burst shows: 10 + 25 − 10 = 15 gained, which is 30 %
            // of a 50-point bar.
            player.m_stamina = 10f;
            player.EquipItem(sword);
            GameHost.Frames(1);
            float stamina = player.GetStamina();
            float during = Walked(player, 25);
            // Waiting 150 frames outlasts the 3 s burst, so the burst effect is gone by the next
            // check.
            GameHost.Frames(150);
            // 30 % of the stamina bar at once and 30 % more speed for 3 s.
            Assert.Equal(learned ? 25f : 10f, stamina, 0);
            Assert.Equal(before * (learned ? 1.3f : 1f), during, 2);
            Assert.Null(Kit.Effect(player, "TT_Valkyrie_WeaponSwap"));
            Assert.Equal(learned ? 20f : (float?)null, Kit.Effect(player, "TT_Valkyrie_WeaponSwap_CD")?.m_ttl);
        }
        // Neither a swap during the cooldown nor one from melee to melee starts a burst.
        Player valkyrie = Player.m_localPlayer;
        // A bow-to-sword swap made inside the 20 s cooldown starts no burst.
        valkyrie.EquipItem(valkyrie.GetInventory().m_inventory[0]);
        valkyrie.EquipItem(valkyrie.GetInventory().m_inventory[1]);
        Assert.Null(Kit.Effect(valkyrie, "TT_Valkyrie_WeaponSwap"));
        // Waiting 1000 frames outlasts the cooldown, so the following sword-to-sword swap tests
        // only the melee-to-melee rule.
        GameHost.Frames(1000);
        valkyrie.EquipItem(valkyrie.GetInventory().m_inventory[2]);
        GameHost.Frames(1);
        Assert.Null(Kit.Effect(valkyrie, "TT_Valkyrie_WeaponSwap"));
    }

    [Fact]
    public void WeaponFlowGivesTheNextArrowPushAndTheNextBladeStagger()
    {
        foreach (bool learned in new[] { false, true })
        {
            var sword = Kit.Sword();
            var bow = Kit.Bow();
            // Ten arrows give the bow ammunition for the shot.
            Player player = Kit.Player(sword, bow, Kit.Arrows(10));
            if (learned) World.Learn("valkyrie.weapon_flow");
            // Melee to ranged: the arrows push for 5 s.
            player.EquipItem(bow);
            var target = Kit.Dummy(new Vector3(0, 0, 10));
            Kit.Shoot();
            // The push is how far past its spawn at z = 10 the target ended up. The learned run
            // must exceed 0.1.
            float pushed = target.transform.position.z - 10f;
            Kit.Destroy(target);
            GameHost.Frames(200);
            // Then 20 s of cooldown, in which swaps start no flow.
            Assert.Equal(learned ? 20f : (float?)null, Kit.Effect(player, "TT_Valkyrie_WeaponFlow_Cooldown")?.m_ttl);
            // These swaps happen inside the flow cooldown, so neither one may start a new flow.
            player.EquipItem(sword);
            player.EquipItem(bow);
            Assert.Null(Kit.Effect(player, "TT_Valkyrie_WeaponFlow"));
            // Waiting 1000 frames lets the cooldown run out, so the ranged-to-melee swap below
            // arms the blade.
            GameHost.Frames(1000);
            // Ranged to melee: the blade staggers twice as hard.
            player.EquipItem(sword);
            // Plains armor makes the unlearned hit 30 × 0.76 = 22.8. The biome is set back at once
            // so later spawns get Meadows values.
            Heightmap.s_biome = Heightmap.Biome.Plains;
            var dummy = Kit.Dummy(new Vector3(0, 0, 1.5f), 100f, 0.3f);
            float damage = Kit.Lost(dummy, Kit.Swing);
            Heightmap.s_biome = Heightmap.Biome.Meadows;

            Assert.Equal(learned, pushed > 0.1f);
            // The blade also goes through the 24 % of a hit a Plains creature's armor turns, and
            // its slash stays under the dummy's stagger threshold unless doubled.
            Assert.Equal(learned ? 30f : 30f * 0.76f, damage, 2);
            Assert.Equal(learned, dummy.IsStaggering());
            Kit.Destroy(dummy);
        }
    }

    [Fact]
    public void EvasionTogglesOnItsKeyAndEachDodgeLeavesABombThatGoesOffBehind()
    {
        Kit.Player(Kit.Sword(), Kit.Bomb(2));
        // With no Evasion learned, pressing H must add no centre message, so the message count is
        // compared before and after.
        int shown = MessageHud.instance.m_shown.Count;
        Kit.Press(KeyCode.H);
        Assert.Equal(shown, MessageHud.instance.m_shown.Count);

        var bombs = Kit.Bomb(2);
        Player valkyrie = Kit.Player(Kit.Sword(), bombs);
        World.Learn("valkyrie.evasion");
        Kit.Press(KeyCode.H);
        Assert.Equal(Localization.instance.Localize("$tt_valkyrie_evasion_on"), Kit.LastCentre());
        var dummy = Kit.Dummy(new Vector3(1, 0, 0));
        Kit.Dodge();
        // The bomb does nothing in the first 20 frames after the dodge and deals its 40 in the
        // next 20, which is a delayed blast.
        float early = Kit.Lost(dummy, () => GameHost.Frames(20));
        float blast = Kit.Lost(dummy, () => GameHost.Frames(20));
        Assert.Equal(0f, early);
        Assert.Equal(40f, blast, 2);
        Assert.Equal(1, bombs.m_stack);
        // The player stays at full health, so their own bomb does not hurt them.
        Assert.Equal(valkyrie.GetMaxHealth(), valkyrie.GetHealth());

        GameHost.Frames(30);
        Kit.Press(KeyCode.H);
        Assert.Equal(Localization.instance.Localize("$tt_valkyrie_evasion_off"), Kit.LastCentre());
        // With Evasion toggled off, a dodge must leave the bomb stack at 1.
        Kit.Dodge();
        GameHost.Frames(50);
        Assert.Equal(1, bombs.m_stack);
        Kit.Destroy(dummy);
    }

    [Fact]
    public void AHitTakenWhileDodgingArmsFeintAndShadowDash()
    {
        Player valkyrie = Kit.Player(Kit.Sword());
        World.Learn("valkyrie.feint", "valkyrie.shadow_dash");
        // The brute far away only serves as the attacker of the hand-built hit. The near dummy is
        // what the sword strikes.
        var brute = Kit.Dummy(new Vector3(0, 0, 50));
        var dummy = Kit.Dummy(new Vector3(0, 0, 1.5f));
        // A dodge nobody hits arms nothing.
        Kit.Dodge();
        GameHost.Frames(40);
        Assert.Null(Kit.Effect(valkyrie, "TT_Valkyrie_Feint"));

        Kit.Dodge();
        // A dodgeable hit that lands during the dodge is avoided, as the full-health assert shows,
        // and it arms both talents.
        var hit = new HitData { m_dodgeable = true, m_point = valkyrie.GetCenterPoint() };
        hit.m_damage.m_blunt = 10f;
        hit.SetAttacker(brute);
        valkyrie.Damage(hit);
        GameHost.Frames(40);
        Assert.Equal(valkyrie.GetMaxHealth(), valkyrie.GetHealth());
        Assert.Equal(2f, Kit.Effect(valkyrie, "TT_Valkyrie_Feint").m_ttl);
        Assert.True(valkyrie.m_nview.GetZDO().GetBool("valkyrie_feint_vfx_active"));
        Assert.Equal(0.4f, ((SE_Stats)Kit.Effect(valkyrie, "TT_Valkyrie_ShadowDash")).m_speedModifier, 3);

        // The next blade hit takes Feint's 50 % and ends it.
        valkyrie.transform.position = Vector3.zero;
        // 45 = 30 × 1.5 from Feint. The bonus is spent on this one blow.
        Assert.Equal(45f, Kit.Lost(dummy, Kit.Swing), 2);
        Assert.Null(Kit.Effect(valkyrie, "TT_Valkyrie_Feint"));
        Assert.False(valkyrie.m_nview.GetZDO().GetBool("valkyrie_feint_vfx_active"));
        GameHost.Frames(60);
        Assert.Null(Kit.Effect(valkyrie, "TT_Valkyrie_ShadowDash"));
        Kit.Destroy(brute, dummy);
    }

    [Fact]
    public void CrippleSlowsTheStruckCreaturesAttacksForFiveSeconds()
    {
        // Waits up to 200 frames for the brute to start an attack, then reads its animator speed
        // as the attack speed. The player is healed so the repeated blows never kill them.
        float AttackSpeed(Humanoid brute)
        {
            Kit.Until(brute.InAttack, 200);
            GameHost.Frames(1);
            Player.m_localPlayer.Heal(100f);
            return brute.m_animator.speed;
        }
        foreach (bool learned in new[] { false, true })
        {
            Player player = Kit.Player(Kit.Sword());
            if (learned) World.Learn("valkyrie.cripple");
            // Two rounds, each with a fresh brute, show that Cripple applies again and is not a
            // one-time effect.
            for (int round = 0; round < 2; round++)
            {
                var brute = Kit.Brute(new Vector3(0, 0, 1.5f));
                Kit.Swing();
                Assert.Equal(learned ? 5f : (float?)null, Kit.Effect(brute, "TT_Valkyrie_Crippled")?.m_ttl);
                // 20 % slower while crippled, also the second time round.
                Assert.Equal(learned ? 0.8f : 1f, AttackSpeed(brute), 3);
                // 250 frames cover the 5 s the Crippled effect lasts, after which the attack speed
                // must be back at 1.
                GameHost.Frames(250);
                Assert.Null(Kit.Effect(brute, "TT_Valkyrie_Crippled"));
                Assert.Equal(1f, AttackSpeed(brute), 3);
                Kit.Destroy(brute);
                player.Heal(100f);
            }
        }
    }

    [Fact]
    public void BattleRhythmReturnsStaminaOnTheLastStrikeOfTheChain()
    {
        foreach (bool learned in new[] { false, true })
        {
            Player player = Kit.Player(Kit.Sword());
            if (learned) World.Learn("valkyrie.battle_rhythm");
            // With regeneration at zero, each stamina drop comes only from a swing.
            player.m_staminaRegen = 0f;
            var dummy = Kit.Dummy(new Vector3(0, 0, 1.5f));
            // The third value in the learned run is 6.7 − 2.7 = 4.0 returned, which is 8 % of a
            // 50-point bar.
            var spent = Enumerable.Range(0, 3).Select(_ =>
            {
                float before = player.GetStamina();
                Kit.Swing();
                return before - player.GetStamina();
            }).ToArray();
            Kit.Destroy(dummy);
            // Each swing costs 6.7 at full skill; the third strike gives back 8 % of the bar.
            Assert.Equal(new[] { 6.7f, 6.7f, learned ? 2.7f : 6.7f }, spent.Select(s => Mathf.Round(s * 10f) / 10f).ToArray());
        }
    }

    [Fact]
    public void BattleWaltzQuickensOneHandedAttacksOnlyWithAnEmptyOffHand()
    {
        // Each swing starts with 50 stamina so it is always affordable. Attack is pressed for two
        // frames, and the swing's length is the number of frames until the player is no longer
        // attacking.
        int SwingFrames(Player player)
        {
            player.m_stamina = 50f;
            ZInput.SetButton("Attack", true);
            GameHost.Frames(2);
            ZInput.SetButton("Attack", false);
            return Kit.Until(() => !player.InAttack(), 100);
        }
        // The shield starts in the inventory but not in the off hand. Equipping it later is the
        // only change before the third measurement.
        var shield = new ItemDrop.ItemData();
        shield.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Shield;
        int plain = SwingFrames(Kit.Player(Kit.Sword()));
        Player valkyrie = Kit.Player(Kit.Sword(), shield);
        World.Learn("valkyrie.battle_waltz");
        GameHost.Frames(20);
        int waltz = SwingFrames(valkyrie);
        valkyrie.EquipItem(shield);
        GameHost.Frames(20);
        int shielded = SwingFrames(valkyrie);
        // 25 % faster: a 0.6 s swing in about 0.48 s.
        Assert.InRange(plain, 30, 31);
        Assert.InRange(waltz, 24, 25);
        Assert.Equal(plain, shielded);
    }

    [Fact]
    public void DuelSeriesEscalatesOnOneTargetToItsCapAndStartsOverElsewhereOrLater()
    {
        Player valkyrie = Kit.Player(Kit.Sword());
        World.Learn("valkyrie.duel_series");
        // 10000 health keeps both dummies alive through 27 strikes of up to 150.
        var first = Kit.Dummy(new Vector3(0, 0, 2), 10000f);
        var second = Kit.Dummy(new Vector3(2, 0, 0), 10000f);
        var series = Enumerable.Range(0, 27).Select(_ => Strike(valkyrie, first, 100f)).ToArray();
        // +2 % a hit, capped at 25 hits (+50 %).
        Assert.Equal(102f, series[0], 2);
        // series[9] is the tenth hit: 100 × (1 + 0.02 × 10) = 120. The 25th hit reaches the 150
        // cap and the 27th stays there.
        Assert.Equal(120f, series[9], 2);
        Assert.Equal(150f, series[24], 2);
        Assert.Equal(150f, series[26], 2);
        // A second target starts its own series at one stack, even while the first target's series
        // is at its cap.
        Assert.Equal(102f, Strike(valkyrie, second, 100f), 2);
        Assert.Equal(104f, Strike(valkyrie, second, 100f), 2);
        // After 260 frames with no strike the series has lapsed, so the next hit counts as the
        // first again.
        GameHost.Frames(260);
        Assert.Equal(102f, Strike(valkyrie, second, 100f), 2);
        Kit.Destroy(first, second);
    }

    [Fact]
    public void ValkyrieMidsCutDodgeStaminaAndQuickenAndHideTheSneaker()
    {
        // Row 0 holds the unlearned run and row 1 the learned run. Each row holds dodge cost,
        // crouched distance and whether the watcher saw the player.
        var results = new float[2][];
        foreach (bool learned in new[] { false, true })
        {
            Player player = Kit.Player();
            if (learned) World.Learn("valkyrie.n_4280", "valkyrie.n_4285", "valkyrie.n_4326");
            // Sneak 60 is over half the skill, which is where the crouch-speed mid applies.
            player.GetSkills().SetSkillLevel(Skills.SkillType.Sneak, 60f);
            player.m_staminaRegen = 0f;
            float before = player.GetStamina();
            Kit.Dodge();
            GameHost.Frames(40);
            float dodge = before - player.GetStamina();
            Crouch();
            float sneak = Walked(player, 50);
            // Untrained in sneaking, a crouching player is seen from half the 30 m sight range.
            player.GetSkills().SetSkillLevel(Skills.SkillType.Sneak, 0f);
            // 14.8 m is just inside the 15 m at which an untrained crouching player is seen.
            // Cutting the range by 2.25 % gives 14.6625 m, so only the learned player stays
            // unseen.
            var watcher = Kit.Brute(player.transform.position + new Vector3(0, 0, 14.8f));
            GameHost.Frames(3);
            bool seen = ((MonsterAI)watcher.GetBaseAI()).m_targetCreature == player;
            Kit.Destroy(watcher);
            Crouch();
            results[learned ? 1 : 0] = new[] { dodge, sneak, seen ? 1f : 0f };
        }
        // Dodge stamina −2.25 %, crouch speed +2.5 % from half Sneak skill on, sight range −2.25 %.
        Assert.Equal(results[0][0] * 0.9775f, results[1][0], 3);
        Assert.Equal(results[0][1] * 1.025f, results[1][1], 2);
        Assert.Equal(new[] { 1f, 0f }, new[] { results[0][2], results[1][2] });
        // The next character learns as many nodes but not the sneak mid: it crouches at the stock speed.
        Player next = Kit.Player();
        World.Learn("valkyrie.n_4280", "valkyrie.n_4326", "valkyrie.n_4281");
        next.GetSkills().SetSkillLevel(Skills.SkillType.Sneak, 60f);
        Crouch();
        Assert.Equal(results[0][1], Walked(next, 50), 2);
        Crouch();
    }
}
