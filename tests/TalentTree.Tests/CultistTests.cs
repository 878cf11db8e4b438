/*
 * Checks the Cultist talents by building creatures, weapons, food and hits directly, then counting
 * frames and reading health, eitr, position and status effects. Hit sends one player hit of a
 * single element and returns the health lost, which is the basis of most damage figures. The frame
 * counts follow from 50 frames per second, a rate the tests' own figures imply (50 frames of regen
 * equal 1 s at 2/s). Each test removes the creatures it made.
 */
using System.Linq;
using Example;
using Talents.Cultist.Effects;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

/// <summary>The Cultist sector in the stand-in game: its keystones, mids and minors as the plug-in joins them.</summary>
[Collection("Game")]
public class CultistTests
{
    /// <summary>
    /// A bare character with a ZNetView and an Animator. One frame passes before it is returned.
    /// </summary>
    internal static Character Creature(Vector3 at, float health = 1000f)
    {
        var go = new GameObject("Greyling");
        go.transform.position = at;
        go.AddComponent<ZNetView>();
        go.AddComponent<Animator>();
        var creature = go.AddComponent<Character>();
        creature.m_health = health;
        GameHost.Frames(1);
        return creature;
    }

    private static void Remove(params Character[] characters)
    {
        foreach (Character one in characters)
            if (one) Object.Destroy(one.gameObject);
        GameHost.Frames(1);
    }

    internal static ItemDrop.ItemData Equip(Player player, ItemDrop.ItemData.ItemType type, System.Action<ItemDrop.ItemData.SharedData> set)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_itemType = type;
        // Attack force is zeroed before the caller's settings are applied.
        item.m_shared.m_attackForce = 0f;
        set(item.m_shared);
        player.GetInventory().AddItem(item);
        player.EquipItem(item);
        return item;
    }

    private static void Eat(Player player, float eitr)
    {
        var food = new ItemDrop.ItemData();
        food.m_shared.m_name = "Sap";
        food.m_shared.m_food = 75f;
        food.m_shared.m_foodEitr = eitr;
        player.ConsumeItem(null, food);
        GameHost.Frames(1);
        // Health and eitr are topped up after eating, so every fight starts full.
        player.SetHealth(player.GetMaxHealth());
        player.m_eitr = player.GetMaxEitr();
    }

    /// <summary>A player's hit of the given element landing on the target, as a weapon's would.</summary>
    private static float Hit(Player player, Character target, HitData.DamageType type, float amount, Vector3? point = null)
    {
        var hit = new HitData { m_hitType = HitData.HitType.PlayerHit, m_point = point ?? target.GetCenterPoint(), m_dir = Vector3.forward };
        switch (type)
        {
            case HitData.DamageType.Frost: hit.m_damage.m_frost = amount; break;
            case HitData.DamageType.Fire: hit.m_damage.m_fire = amount; break;
            case HitData.DamageType.Lightning: hit.m_damage.m_lightning = amount; break;
            case HitData.DamageType.Poison: hit.m_damage.m_poison = amount; break;
            default: hit.m_damage.m_slash = amount; break;
        }
        hit.SetAttacker(player);
        float before = target.GetHealth();
        target.Damage(hit);
        return before - target.GetHealth();
    }

    private static bool Has(Character character, int hash) => character.GetSEMan().HaveStatusEffect(hash);

    /// <summary>Eitr Arsenal pays the swing with eitr, Soul Harvest turns a nearby death into eitr, the Eitr minor raises the pool.</summary>
    private static (float maxEitr, float stamina, float eitr, float harvested) Fight(Player player)
    {
        Eat(player, 100f);
        Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 10f);
        Character greyling = Creature(new Vector3(0f, 0f, 1f));
        player.m_stamina = player.GetMaxStamina();
        player.m_eitr = 50f;
        Assert.True(player.StartAttack(null, false));
        (float stamina, float eitr) = (player.GetMaxStamina() - player.m_stamina, 50f - player.m_eitr);
        GameHost.Frames(60);
        Assert.True(greyling.GetHealth() < greyling.GetMaxHealth());

        // Eitr is reset to 50, so `harvested` is the gain from the greyling's death alone.
        player.m_eitr = 50f;
        Hit(player, greyling, HitData.DamageType.Slash, 1e6f);
        Assert.True(greyling.IsDead());
        float harvested = player.m_eitr - 50f;
        Remove(greyling);
        return (player.GetMaxEitr(), stamina, eitr, harvested);
    }

    [Fact]
    public void KeystonesAndAMinorChangeTheFight()
    {
        // Untalented, the swing costs 20 stamina and no eitr, and the death harvests nothing.
        Assert.Equal((100f, 20f, 0f, 0f), Fight(World.NewPlayer()));

        Player cultist = World.NewPlayer();
        World.Learn("cultist.eitr_arsenal", "cultist.soul_harvest", "cultist.n_4285");
        var fight = Fight(cultist);
        // The Eitr minor lifts max eitr to 102, Arsenal moves the 20-point swing cost onto eitr,
        // and Soul Harvest returns 4 % of 102 = 4.08.
        Assert.Equal((102f, 0f, 20f), (fight.maxEitr, fight.stamina, fight.eitr));
        Assert.Equal(0.04f * 102f, fight.harvested, 3);
        Assert.True(Has(cultist, SE_CultistSoulHarvest.Hash));
    }

    [Fact]
    public void FrostChillsToAFreezeOnTheNinthStack_ThatHoldsAndShattersAndThenThaws()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.elemental_mastery");
        Character target = Creature(new Vector3(0f, 0f, 2f));
        Character near = Creature(new Vector3(2f, 0f, 2f));
        Character far = Creature(new Vector3(6f, 0f, 2f));
        var chill = new System.Func<int>(() => (target.GetSEMan().GetStatusEffect(SE_CultistChilled.Hash) as SE_CultistChilled)?.Stacks ?? 0);

        // The first hit gives the baseline frost damage for the later 1.3× check, and one stack is
        // expected after the second hit. The hits after it are spaced 30 frames apart.
        float plain = Hit(player, target, HitData.DamageType.Frost, 10f);
        GameHost.Frames(10);
        Hit(player, target, HitData.DamageType.Frost, 10f);
        Assert.Equal(1, chill());
        for (int stack = 2; stack <= 8; stack++)
        {
            GameHost.Frames(30);
            Hit(player, target, HitData.DamageType.Frost, 10f);
        }
        Assert.Equal(8, chill());
        Assert.False(Has(target, SE_CultistFrozen.Hash));

        GameHost.Frames(30);
        Hit(player, target, HitData.DamageType.Frost, 10f);
        // The ninth stack freezes both the target and the creature 2 m away, but not the one 6 m
        // away. The freeze replaces the chill and stops their animators.
        Assert.True(Has(target, SE_CultistFrozen.Hash) && Has(near, SE_CultistFrozen.Hash));
        Assert.False(Has(far, SE_CultistFrozen.Hash) || Has(target, SE_CultistChilled.Hash));
        GameHost.Frames(1);
        Assert.Equal((0f, 0f, 1f), (target.m_animator.speed, near.m_animator.speed, far.m_animator.speed));
        Assert.Equal(plain * 1.3f, Hit(player, target, HitData.DamageType.Frost, 10f), 3);

        // After 150 frames (3 s) both thaw. A frost hit right after thawing adds no chill.
        GameHost.Frames(150);
        Assert.False(Has(target, SE_CultistFrozen.Hash));
        Assert.Equal((1f, 1f), (target.m_animator.speed, near.m_animator.speed));
        Hit(player, target, HitData.DamageType.Frost, 10f);
        Assert.Equal(0, chill());

        // With no freeze left counted, the next freeze's hold is not skipped.
        Assert.Equal(0, SE_CultistFrozen.ActiveCount);
        Remove(target, near, far);
    }

    [Fact]
    public void LightningDischargesOnEveryThirdHit_AndPoisonCorrodesUpToFiveStacks()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.elemental_mastery");
        Character target = Creature(new Vector3(0f, 0f, 2f));
        Character near = Creature(new Vector3(2f, 0f, 2f));
        float full = near.GetHealth();

        for (int hit = 1; hit <= 3; hit++)
        {
            Assert.Equal(full, near.GetHealth());
            GameHost.Frames(30);
            Hit(player, target, HitData.DamageType.Lightning, 10f);
        }
        // The third lightning hit discharges 6 damage onto the neighbour and staggers the target
        // by at least 60 % of its threshold.
        Assert.Equal(6f, full - near.GetHealth(), 3);
        Assert.True(target.m_staggerDamage >= target.GetStaggerTreshold() * 0.6f);

        for (int hit = 1; hit <= 6; hit++)
        {
            GameHost.Frames(30);
            Hit(player, target, HitData.DamageType.Poison, 10f);
            // Corroded stacks rise by one per poison hit and stop at 5.
            Assert.Equal(Mathf.Min(hit, 5), ((SE_CultistCorroded)target.GetSEMan().GetStatusEffect(SE_CultistCorroded.Hash)).Stacks);
        }
        Remove(target, near);
    }

    [Fact]
    public void ALethalBurnTickReleasesTheRestOfTheBurn_OnlyOnATargetLowEnough()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.elemental_mastery");
        Character weak = Creature(new Vector3(0f, 0f, 2f));
        Character sturdy = Creature(new Vector3(0f, 0f, -2f));
        weak.SetHealth(100f);
        sturdy.SetHealth(150f);
        Hit(player, weak, HitData.DamageType.Fire, 200f);
        Hit(player, sturdy, HitData.DamageType.Fire, 200f);

        // After 55 frames the weak creature, at 100 health, has died to its burn. The sturdy one,
        // at 150, is left at exactly 100.
        GameHost.Frames(55);
        Assert.True(weak.IsDead());
        Assert.Equal(100f, sturdy.GetHealth(), 3);
        Remove(weak, sturdy);
    }

    [Fact]
    public void ReactionsBurstARunningBurnOnce_ThenTheTargetWaitsSixSeconds()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.elemental_reactions");
        Character target = Creature(new Vector3(0f, 0f, 2f));

        Hit(player, target, HitData.DamageType.Fire, 50f);
        // The frost hit consumes the running burn: 10 frost + 2 × 50 fire = 110, and the burning
        // effect is removed.
        Assert.Equal(10f + 2f * 50f, Hit(player, target, HitData.DamageType.Frost, 10f), 3);
        Assert.False(Has(target, SEMan.s_statusEffectBurning));

        Hit(player, target, HitData.DamageType.Fire, 50f);
        // 100 frames (2 s) later the target is still within its 6 s wait, so frost deals only 10
        // and the burn keeps running. By 300 frames in total (6 s) a new burst lands.
        GameHost.Frames(100);
        Assert.Equal(10f, Hit(player, target, HitData.DamageType.Frost, 10f), 3);
        Assert.True(Has(target, SEMan.s_statusEffectBurning));
        GameHost.Frames(200);
        Hit(player, target, HitData.DamageType.Fire, 50f);
        Assert.True(Hit(player, target, HitData.DamageType.Frost, 10f) > 10f);
        Remove(target);
    }

    private static void PressBlink(bool block)
    {
        ZInput.SetButton("Block", block);
        // Block is held for a few frames before shift is pressed, and the 70 frames afterwards
        // give the dash time to finish.
        GameHost.Frames(3);
        Input.SetKey(KeyCode.LeftShift, true);
        GameHost.Frames(2);
        Input.SetKey(KeyCode.LeftShift, false);
        GameHost.Frames(70);
        ZInput.SetButton("Block", false);
    }

    [Fact]
    public void BlinkWhileBlockingDashesBackWardsTheCasterAndThenCoolsDown()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.blink");
        Equip(player, ItemDrop.ItemData.ItemType.TwoHandedWeapon, s => s.m_skillType = Skills.SkillType.ElementalMagic);

        PressBlink(block: false);
        // Without blocking, shift does not blink.
        Assert.Equal(Vector3.zero, player.transform.position);
        PressBlink(block: true);
        Assert.Equal(-5f, player.transform.position.z, 3);
        Assert.True(Has(player, SE_CultistBlinkWard.Hash));

        // After 150 frames the ward is gone but the cooldown still blocks a blink. After 300 more
        // frames a blink moves the player another 5 m.
        GameHost.Frames(150);
        Assert.False(Has(player, SE_CultistBlinkWard.Hash));
        Assert.True(Has(player, SE_CultistBlinkCooldown.Hash));
        PressBlink(block: true);
        Assert.Equal(-5f, player.transform.position.z, 3);
        GameHost.Frames(300);
        PressBlink(block: true);
        Assert.Equal(-10f, player.transform.position.z, 3);
    }

    [Fact]
    public void ChainBlinkNovaStrikesOnArrival_AndAKillInItsWindowFreesTheBlink()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.blink", "cultist.chain_blink", "cultist.n_4290");
        Eat(player, 100f);
        Equip(player, ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.ElementalMagic;
            s.m_damages.m_frost = 40f;
            s.m_attack.m_attackEitr = 20f;
        });
        // Placed at z = −7, close to where the first blink lands at z = −5.
        Character greyling = Creature(new Vector3(0f, 0f, -7f));

        PressBlink(block: true);
        // 30 eitr for the nova, 3 % less through the Spell Eitr Cost mid; 40 frost per 20 eitr, times the
        // 15 nova eitr and the 0.4 skill roll (the mid cuts both eitr figures alike).
        Assert.Equal(100f - 30f * 0.97f, player.m_eitr, 3);
        // 40 frost per 20 eitr × 15 nova eitr × 0.4 = 12.
        Assert.Equal(12f, greyling.GetMaxHealth() - greyling.GetHealth(), 3);

        Hit(player, greyling, HitData.DamageType.Slash, 1e6f);
        GameHost.Frames(150);
        // Killing the greyling ends the cooldown, so the next blink moves again.
        Assert.False(Has(player, SE_CultistBlinkCooldown.Hash));
        PressBlink(block: true);
        Assert.Equal(-10f, player.transform.position.z, 3);
        Remove(greyling);
    }

    [Fact]
    public void BloodPactDoublesTheCostAndRefundsUnhurtSummons_HordeCallsTwiceAsManyAtHalfHealth_MidsCutTheCosts()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.blood_pact", "cultist.horde", "cultist.n_4374");
        Eat(player, 0f);
        // Parenting the templates under an inactive object keeps them out of play while they are
        // only used as prefabs.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        var skeleton = new GameObject("Skelett");
        skeleton.transform.SetParent(prefabs.transform, false);
        skeleton.AddComponent<ZNetView>();
        skeleton.AddComponent<Character>().m_faction = Character.Faction.Undead;
        skeleton.AddComponent<MonsterAI>();
        var tame = skeleton.AddComponent<Tameable>();
        tame.m_startsTamed = tame.m_commandable = true;
        var summon = new GameObject("SummonSkelett");
        summon.transform.SetParent(prefabs.transform, false);
        var ability = summon.AddComponent<SpawnAbility>();
        ability.m_spawnPrefab = new[] { skeleton };
        ability.m_commandOnSpawn = true;
        Equip(player, ItemDrop.ItemData.ItemType.TwoHandedWeapon, s =>
        {
            s.m_skillType = Skills.SkillType.BloodMagic;
            s.m_attack.m_attackType = Attack.AttackType.Projectile;
            s.m_attack.m_attackProjectile = summon;
            s.m_attack.m_attackStamina = 0f;
            s.m_attack.m_attackHealth = 10f;
        });

        // 10 health, 1.25 % less through the Blood Magic mid, twice over through the pact.
        Assert.True(player.StartAttack(null, false));
        // 10 × (1 − 0.0125) × 2 = 19.75 health paid.
        Assert.Equal(100f - 19.75f, player.GetHealth(), 3);
        GameHost.Frames(60);
        Character[] summons = Character.GetAllCharacters().Where(c => c.name.StartsWith("Skelett")).ToArray();
        Assert.Equal(2, summons.Length);
        // Horde brings two skeletons, each with 50 max health and the haste effect.
        Assert.All(summons, one => Assert.Equal(50f, one.GetMaxHealth()));
        Assert.All(summons, one => Assert.True(Has(one, SE_CultistHordeHaste.Hash)));

        // An enemy the caster kills mends the summons following it by a fifth of their health.
        var bruise = new HitData();
        bruise.m_damage.m_damage = 20f;
        summons[1].Damage(bruise);
        Character greyling = Creature(new Vector3(0f, 0f, 3f));
        Hit(player, greyling, HitData.DamageType.Slash, 1e6f);
        // 50 − 20 bruise = 30, then the kill mends a fifth of 50: 30 + 10 = 40.
        Assert.Equal(40f, summons[1].GetHealth(), 3);

        Hit(player, summons[0], HitData.DamageType.Slash, 1f);
        foreach (Character one in summons)
        {
            var hit = new HitData();
            hit.m_damage.m_damage = 1000f;
            one.Damage(hit);
        }
        GameHost.Frames(60);
        // Once both summons die, the player's health rises by half of the 19.75 paid.
        Assert.Equal(100f - 19.75f / 2f, player.GetHealth(), 3);
        Remove(summons.Append(greyling).ToArray());
        Object.Destroy(prefabs);
    }

    [Fact]
    public void SpellguardAndTheRegenMidRaiseEitrRegen_AndFarHitsLoseDamage()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.spellguard", "cultist.n_4286");
        Eat(player, 100f);
        Equip(player, ItemDrop.ItemData.ItemType.Chest, s => s.m_armor = 40f);
        player.m_eitr = 0f;
        GameHost.Frames(50);
        // The Eitr Regen mid raises the base 2/s by 2 %, Spellguard adds 0.005/s per armor point.
        Assert.Equal(2f * 1.02f + 40f * 0.005f, player.m_eitr, 2);

        Character close = Creature(new Vector3(0f, 0f, 5f));
        Character far = Creature(new Vector3(0f, 0f, 25f));
        Assert.Equal(100f, Hit(player, close, HitData.DamageType.Slash, 100f), 3);
        // The target at 5 m takes the full 100, while the one at 25 m takes 40.
        Assert.Equal(40f, Hit(player, far, HitData.DamageType.Slash, 100f), 3);
        Remove(close, far);
    }

    [Fact]
    public void CleansingAuraAgesBurningTwiceAsFast_AndNimbleHandsHalvesAMeadsCooldown()
    {
        Player player = World.NewPlayer();
        World.Learn("cultist.cleansing_aura", "cultist.nimble_hands");
        GameHost.Frames(2);
        var burning = (SE_Burning)player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectBurning, true);
        burning.AddFireDamage(1000f);
        GameHost.Frames(50);
        // 50 frames is 1 s, yet the burn has aged 2 s.
        Assert.Equal(2f, burning.m_time, 1);
        player.GetSEMan().RemoveStatusEffect(SEMan.s_statusEffectBurning);

        float Mead(string name, float ttl, float regen)
        {
            var effect = ScriptableObject.CreateInstance<SE_Stats>();
            effect.name = name;
            effect.m_category = "healthpotion";
            effect.m_ttl = ttl;
            effect.m_healthOverTime = 50f;
            effect.m_healthOverTimeDuration = 10f;
            effect.m_healthRegenMultiplier = regen;
            var mead = new ItemDrop.ItemData();
            mead.m_shared.m_consumeStatusEffect = effect;
            Assert.True(player.ConsumeItem(null, mead));
            return player.GetSEMan().GetStatusEffect(effect.NameHash()).m_ttl;
        }
        // The 120 s mead is cut to 60 and the 15 s mead to 10. The mead with a regen multiplier
        // keeps its full 120.
        Assert.Equal(60f, Mead("MeadProbeLong", 120f, 1f));
        Assert.Equal(10f, Mead("MeadProbeShort", 15f, 1f));
        Assert.Equal(120f, Mead("MeadProbeRegen", 120f, 1.5f));
    }

    [Fact]
    public void NimbleHandsWalksFreelyWhileASwordIsDrawnOrFoodEaten_ButNotWhileReloading()
    {
        foreach (bool learned in new[] { false, true })
        {
            Player player = World.NewPlayer();
            if (learned) World.Learn("cultist.nimble_hands");
            GameHost.Frames(2);
            ItemDrop.ItemData sword = Kit.Sword(), crossbow = Kit.Bow(), food = new ItemDrop.ItemData();
            food.m_shared.m_itemType = ItemDrop.ItemData.ItemType.Consumable;
            food.m_shared.m_food = 20f;
            crossbow.m_shared.m_attack.m_bowDraw = false;
            crossbow.m_shared.m_attack.m_requiresReload = true;
            foreach (var item in new[] { sword, crossbow, food }) player.GetInventory().AddItem(item);
            float Walked(System.Action start)
            {
                GameHost.Frames(1);
                Vector3 from = player.transform.position;
                start();
                Kit.Hold("Forward", 25);
                return Vector3.Distance(from, player.transform.position);
            }
            // The baseline is 4 m/s × 0.02 s × 24 frames = 1.92 m.
            float free = Walked(() => { });
            float drawing = Walked(() => player.UseItem(sword));
            float eating = Walked(() => player.UseItem(food));
            // Waiting lets the draw and the bite finish, so the sword is held and the food
            // consumed before the crossbow reload is timed.
            GameHost.Frames(30);
            Assert.Equal(sword, player.GetRightItem());
            Assert.Contains(player.m_foods, f => f.m_item == food);
            Assert.DoesNotContain(food, player.GetInventory().m_inventory);
            float reloading = Walked(() => player.EquipItem(crossbow));

            // 4 m/s for the 24 frames walked; the draw (0.5 s), the bite (1 s) and the reload halve it, the talent
            // lifts the first two.
            Assert.Equal(1.92f, free, 2);
            Assert.Equal(learned ? free : free / 2f, drawing, 2);
            Assert.Equal(learned ? free : free / 2f, eating, 2);
            Assert.Equal(free / 2f, reloading, 2);

            // A sword draw sprinted through is dropped; the talent keeps it.
            GameHost.Frames(60);
            ItemDrop.ItemData spare = Kit.Sword();
            player.GetInventory().AddItem(spare);
            player.UseItem(spare);
            ZInput.SetButton("Run", true);
            Kit.Hold("Forward", 5);
            ZInput.SetButton("Run", false);
            GameHost.Frames(30);
            // Without the talent, sprinting drops the draw of the spare sword and the crossbow
            // stays in hand. With it, the spare sword ends up drawn.
            Assert.Equal(learned ? spare : crossbow, player.GetCurrentWeapon());
        }
    }
}
