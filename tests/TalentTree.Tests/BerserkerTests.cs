using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace TalentTree.Tests;

/// <summary>The Berserker talents, learned through the console and played out in the stand-in game.</summary>
[Collection("Game")]
public class BerserkerTests
{
    /// <summary>
    /// The weapon deals 50 slash and has no attack force, so a hit does not push the target out of
    /// reach. The chain argument sets how many swings its combo has, which the combo tests rely on.
    /// </summary>
    private static ItemDrop.ItemData Item(ItemType type, Skills.SkillType skill = Skills.SkillType.Axes, int chain = 0)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_itemType = type;
        item.m_shared.m_skillType = skill;
        item.m_shared.m_damages.m_slash = 50f;
        item.m_shared.m_attackForce = 0f;
        item.m_shared.m_attack.m_attackChainLevels = chain;
        return item;
    }

    /// <summary>
    /// One frame runs before the dummy is returned, so it has lived through a frame of the game
    /// before a test uses it.
    /// </summary>
    private static Character Dummy(float health = 1000f)
    {
        var go = new GameObject("dummy");
        go.AddComponent<ZNetView>();
        var dummy = go.AddComponent<Character>();
        dummy.m_health = health;
        GameHost.Frames(1);
        return dummy;
    }

    /// <summary>A fresh character with a meal eaten: 200 health (more with more food), 200 stamina.</summary>
    private static Player Fighter(float food = 175f)
    {
        Player player = World.NewPlayer();
        // A long-lasting food gives the extra health and stamina. With the default food of 175 the
        // player ends at the 200 health that the numbers below assume.
        player.m_foods.Add(new Player.Food { m_time = 10000f, m_health = food, m_stamina = 150f });
        GameHost.Frames(1);
        // Health is set only after the frame, so it matches the maximum that the new food gives.
        player.SetHealth(player.GetMaxHealth());
        return player;
    }

    /// <summary>One swing at a target in reach, at skill 0 and full stamina; returns the health it took. The swing runs on.</summary>
    private static float Hit(Player player, Character target)
    {
        while (player.InAttack()) GameHost.Frames(1);
        target.transform.position = player.transform.position + Vector3.forward * 1.5f;
        target.m_pushForce = Vector3.zero;
        // Topping up stamina and resetting the weapon skill to 0 before each swing keeps damage
        // and stamina comparable between calls, even though earlier hits may have raised the
        // skill.
        player.AddStamina(999f);
        player.GetSkills().SetSkillLevel(player.GetCurrentWeapon().m_shared.m_skillType, 0f);
        float before = target.GetHealth();
        ZInput.SetButton("Attack", true);
        GameHost.Frames(1);
        ZInput.SetButton("Attack", false);
        // Polls for up to 40 frames until the target's health changes. If no hit lands in that
        // time, the result is 0.
        for (int i = 0; i < 40 && target.GetHealth() == before; i++) GameHost.Frames(1);
        return before - target.GetHealth();
    }

    private static void Struck(Character target, float blunt, float stagger = 1f, Character attacker = null)
    {
        // Applies damage directly, without a swing. The attacker is set only when one is given, as
        // the Rampage test needs for its kills to count.
        var hit = new HitData { m_staggerMultiplier = stagger };
        hit.m_damage.m_blunt = blunt;
        if (attacker != null) hit.SetAttacker(attacker);
        target.Damage(hit);
    }

    private static void Remove(params Character[] characters)
    {
        foreach (Character character in characters) Object.Destroy(character.gameObject);
        // Unity runs Destroy at the end of a frame, so a frame is played for the objects to
        // actually go away.
        GameHost.Frames(1);
    }

    [Fact]
    public void LearnedKeystonesAndMinorRaiseTheDamageOfHits()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.TwoHandedWeapon));
        Character dummy = Dummy();
        float plain = Hit(player, dummy);

        World.Learn("berserker.n_4299");
        // Bonuses add up rather than multiply: 0.75 % from the minor, then 30 % more from Glass
        // Cannon, giving 1.3075.
        Assert.Equal(plain * 1.0075f, Hit(player, dummy), 2);
        World.Learn("berserker.glass_cannon");
        Assert.Equal(plain * 1.3075f, Hit(player, dummy), 2);
        // Execution only adds against a target under 30 % health.
        World.Learn("berserker.execution");
        Assert.Equal(plain * 1.3075f, Hit(player, dummy), 2);
        dummy.SetHealth(dummy.GetMaxHealth() * 0.2f);
        // At 20 % health Execution adds 50 %, so the total is 1 + 0.0075 + 0.3 + 0.5 = 1.8075.
        Assert.Equal(plain * 1.8075f, Hit(player, dummy), 2);
        Remove(dummy);
    }

    [Fact]
    public void GlassCannonCapsHealsAtSeventyPercentAndBloodBlessingTurnsThemIntoStamina()
    {
        Player player = Fighter();
        World.Learn("berserker.glass_cannon", "berserker.blood_blessing");
        player.SetHealth(100f);
        player.m_stamina = 0f;

        player.Heal(100f);
        // The cap is 70 % of the 200 maximum, which is 140. So a 100 heal from 100 health only
        // lands 40 of it, and the stamina rises from 0 to 20.
        Assert.Equal(140f, player.GetHealth(), 2);
        Assert.Equal(20f, player.GetStamina(), 2);
        // At the cap a heal is dropped, and with it the stamina.
        player.Heal(50f);
        Assert.Equal(140f, player.GetHealth(), 2);
        Assert.Equal(20f, player.GetStamina(), 2);
    }

    [Fact]
    public void DeferredPainSpreadsHalfOfAHitOverFiveSecondsUpToHalfMaxHealth()
    {
        // A food of 375 gives a maximum of 400, so half of the maximum is 200.
        Player player = Fighter(375f);
        World.Learn("berserker.deferred_pain");

        Struck(player, 100f);
        // Half of the 100 hit, 50, lands at once. The other 50 drains over the following frames
        // until health reaches 300 and the effect is gone.
        Assert.Equal(350f, player.GetHealth(), 2);
        GameHost.Frames(125);
        Assert.InRange(player.GetHealth(), 301f, 349f);
        GameHost.Frames(200);
        Assert.Equal(300f, player.GetHealth(), 1);
        Assert.False(player.GetSEMan().HaveStatusEffect("TT_Berserker_DeferredPain".GetStableHashCode()));

        // The pool holds at most 200 of 400: the rest of a 450 hit lands at once.
        Struck(player, 450f);
        // Half of the 450 hit would be 225, but the pool holds only 200. So 250 lands at once: 300
        // - 250 = 50.
        Assert.Equal(50f, player.GetHealth(), 1);
    }

    [Fact]
    public void ForgedInPainBelowThirtyPercentCutsDamageAndStaggerAndShowsItself()
    {
        Player player = Fighter();
        int forged = "TT_Berserker_ForgedInPain".GetStableHashCode();
        World.Learn("berserker.forged_in_pain");

        // A stagger multiplier of 100 makes even a 10 hit stagger the player. At full health the
        // talent does nothing.
        Struck(player, 10f, 100f);
        Assert.Equal(190f, player.GetHealth(), 2);
        Assert.True(player.IsStaggering());
        Assert.False(player.GetSEMan().HaveStatusEffect(forged));
        GameHost.Frames(60);

        player.SetHealth(50f);
        StatusEffect effect = player.GetSEMan().GetStatusEffect(forged);
        Assert.NotEmpty(effect.m_startEffectInstances);
        Struck(player, 10f, 100f);
        // Health of 50 out of 200 is 25 %, under the 30 % line. The 10 hit is cut to 7 (50 - 7 =
        // 43) and does not stagger.
        Assert.Equal(43f, player.GetHealth(), 2);
        Assert.False(player.IsStaggering());

        player.SetHealth(100f);
        // One frame at 50 % health is enough for the effect to be removed.
        GameHost.Frames(1);
        Assert.False(player.GetSEMan().HaveStatusEffect(forged));
    }

    [Fact]
    public void OverwhelmStaggersHarderOnTheFinisherAndHealsWhenItStaggers()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.TwoHandedWeapon, chain: 3));
        Character dummy = Dummy();
        dummy.m_staggerDamageFactor = 0.04f;
        World.Learn("berserker.overwhelm");
        Assert.True(player.m_nview.GetZDO().GetBool("berserker_overwhelm"));

        var stagger = new List<float>();
        for (int i = 0; i < 3; i++)
        {
            dummy.m_staggerDamage = 0f;
            Hit(player, dummy);
            stagger.Add(dummy.m_staggerDamage);
        }
        // With a three-swing chain, the first two swings build the same stagger, and the third,
        // the finisher, builds 1.5 times as much.
        Assert.Equal(1f, stagger[1] / stagger[0], 1);
        Assert.Equal(1.5f, stagger[2] / stagger[0], 1);

        // A hit that staggers heals 9 % of the missing health.
        GameHost.Frames(40);
        player.SetHealth(100f);
        // Stagger damage is set 4 below the threshold, so the next hit is sure to stagger. It
        // heals 9 % of the missing 100, which is 9, giving 109.
        dummy.m_staggerDamage = dummy.GetStaggerTreshold() - 4f;
        Hit(player, dummy);
        Assert.True(dummy.IsStaggering());
        Assert.Equal(109f, player.GetHealth(), 2);
        Remove(dummy);
    }

    [Fact]
    public void RampageStacksKillsUpToFiveForTwentyFiveSeconds()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.OneHandedWeapon, Skills.SkillType.Swords));
        Character dummy = Dummy();
        float plain = Hit(player, dummy);
        World.Learn("berserker.rampage");

        // Six 1-health dummies, each killed with the player as attacker, give one stack more than
        // the cap of five. That is why the icon reads MAX and the hit deals 25 % more.
        for (int i = 0; i < 6; i++) Struck(Dummy(1f), 999f, attacker: player);
        StatusEffect rampage = player.GetSEMan().GetStatusEffect("TT_Berserker_Rampage".GetStableHashCode());
        Assert.Equal("MAX", rampage.GetIconText());
        Assert.Equal(plain * 1.25f, Hit(player, dummy), 2);

        // Runs past the effect's duration. After it, hits fall back to the plain value.
        GameHost.Frames(1260);
        Assert.False(player.GetSEMan().HaveStatusEffect("TT_Berserker_Rampage".GetStableHashCode()));
        Assert.Equal(plain, Hit(player, dummy), 2);
        Remove(dummy);
    }

    [Fact]
    public void BloodRushQuickensTheSwingAsHealthFallsWithTwoHandsOrAFullOffHand()
    {
        Player player = Fighter();
        World.Learn("berserker.blood_rush");
        // Reads the animator speed two frames after pressing attack, once the swing has started.
        float SwingSpeed()
        {
            while (player.InAttack()) GameHost.Frames(1);
            player.AddStamina(999f);
            ZInput.SetButton("Attack", true);
            GameHost.Frames(1);
            ZInput.SetButton("Attack", false);
            GameHost.Frames(2);
            return player.m_animator.speed;
        }

        player.EquipItem(Item(ItemType.TwoHandedWeapon));
        Assert.Equal(1f, SwingSpeed(), 3);
        player.SetHealth(60f);
        // 60 of 200 is 30 % health, and a two-handed weapon gets the full 35 %. A one-handed
        // weapon with an empty off hand gets nothing, and with a shield it gets half, 17.5 %.
        Assert.Equal(1.35f, SwingSpeed(), 3);
        player.EquipItem(Item(ItemType.OneHandedWeapon, Skills.SkillType.Swords));
        Assert.Equal(1f, SwingSpeed(), 3);
        player.EquipItem(Item(ItemType.Shield));
        Assert.Equal(1.175f, SwingSpeed(), 3);
        // The attack speed minor adds on top.
        World.Learn("berserker.n_4286");
        Assert.Equal(1.179f, SwingSpeed(), 3);
    }

    [Fact]
    public void AxeMasteryCutsTwoHandedStaminaAndCarriesTheAxeComboOn()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.TwoHandedWeapon, chain: 3));
        Character dummy = Dummy();
        World.Learn("berserker.axe_mastery");

        var levels = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            Hit(player, dummy);
            levels.Add(player.m_currentAttack.m_currentAttackCainLevel);
            // Each two-handed swing costs 15 stamina, because Hit tops stamina up before every
            // swing.
            Assert.Equal(15f, player.GetMaxStamina() - player.GetStamina(), 2);
        }
        // The three-swing chain goes 0, 1, 2 and then continues at 1 instead of restarting at 0.
        Assert.Equal(new[] { 0, 1, 2, 1 }, levels);

        player.EquipItem(Item(ItemType.OneHandedWeapon));
        Hit(player, dummy);
        // A one-handed weapon still costs 20, so the stamina cut applies only to two-handed
        // weapons.
        Assert.Equal(20f, player.GetMaxStamina() - player.GetStamina(), 2);
        Remove(dummy);
    }

    [Fact]
    public void MidsLightenMeleeStaminaAndPushAndBuildMoreStagger()
    {
        Player player = Fighter();
        ItemDrop.ItemData sword = Item(ItemType.OneHandedWeapon, Skills.SkillType.Swords);
        // An attack force of 30 gives the sword a push that can be measured, so the push cut can
        // be checked.
        sword.m_shared.m_attackForce = 30f;
        player.EquipItem(sword);
        Character dummy = Dummy();
        dummy.m_staggerDamageFactor = 0.04f;
        (float stamina, float push, float stagger) Swing()
        {
            dummy.m_staggerDamage = 0f;
            Hit(player, dummy);
            return (player.GetMaxStamina() - player.GetStamina(), dummy.m_pushForce.magnitude, dummy.m_staggerDamage);
        }

        var plain = Swing();
        World.Learn("berserker.n_4377", "berserker.n_4335", "berserker.n_4290");
        var mids = Swing();
        // The three mids together make stamina ×0.9875, push ×0.9575 and stagger ×1.0225.
        Assert.Equal(plain.stamina * 0.9875f, mids.stamina, 3);
        Assert.Equal(plain.push * 0.9575f, mids.push, 3);
        Assert.Equal(1.0225f, mids.stagger / plain.stagger, 2);
        Remove(dummy);
    }

    [Fact]
    public void RelentlessRefundsAdrenalineOnlyWhenAGainSpendsIt()
    {
        Player player = Fighter();
        player.AddAdrenaline(150f);
        // Without the talent, a gain of 150 leaves adrenaline at 0.
        Assert.Equal(0f, player.GetAdrenaline());

        World.Learn("berserker.relentless");
        player.AddAdrenaline(50f);
        Assert.Equal(50f, player.GetAdrenaline(), 2);
        player.AddAdrenaline(60f);
        // A gain of 50 is kept whole. Adding 60 more leaves 30, so the refund only comes in when a
        // gain spends the adrenaline.
        Assert.Equal(30f, player.GetAdrenaline(), 2);
    }

    [Fact]
    public void SavageSometimesStrikesAgainForAQuarterOfTheHit()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.OneHandedWeapon, Skills.SkillType.Swords));
        Character dummy = Dummy();
        float plain = Hit(player, dummy);
        World.Learn("berserker.savage");

        // Seeding with 7 makes the twelve rolls the same on every run. Reseeding afterwards keeps
        // later tests from running on fixed rolls.
        Random.InitState(7);
        List<float> dealt = Enumerable.Range(0, 12).Select(_ => Hit(player, dummy)).ToList();
        Random.InitState(System.Environment.TickCount);
        // Each hit is either plain or 1.25 times plain, and the checks below require at least one
        // of each.
        Assert.All(dealt, d => Assert.True(Mathf.Abs(d - plain) < 0.01f || Mathf.Abs(d - plain * 1.25f) < 0.01f, $"{d}"));
        Assert.Contains(dealt, d => d > plain + 1f);
        Assert.Contains(dealt, d => d < plain + 1f);
        Remove(dummy);
    }
}
