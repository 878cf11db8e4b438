/*
 * Exercises warrior talents through the game's own combat flow rather than by calling talent code
 * directly. Fight builds rooted creatures and simple gear, then swings the player's weapon or
 * lands creature blows through Character.Damage, and reads the result as lost health or stamina.
 * Time passes only through GameHost.Frames, and Fight.Seconds turns seconds into 0.02 s frames, so
 * every talent window and cooldown is checked on both sides of its edge. Most tests start from
 * World.NewPlayer, learn talents by id and remove their foes at the end. Some compare a run with
 * the talents learned against one without them.
 */
using Example;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

/// <summary>Fights as the game runs them: creatures, gear, swings and hits landing through Character.Damage.</summary>
internal static class Fight
{
    /// <summary>A wild creature rooted a little in front of the player, facing him.</summary>
    public static Humanoid Foe(float z = 1.5f, float health = 2000f, bool ai = false)
    {
        // The creature stands on the z axis and faces -z, so the default z of 1.5 sets it 1.5
        // units along +z from the origin.
        var go = new GameObject("Foe");
        go.transform.position = new Vector3(0f, 0f, z);
        go.transform.rotation = Quaternion.LookRotation(Vector3.back);
        go.AddComponent<ZNetView>();
        var foe = go.AddComponent<Humanoid>();
        foe.m_health = health;
        foe.m_faction = Character.Faction.ForestMonsters;
        // With zero walk and run speed the creature stays where it was placed, so the distances
        // the tests set up hold for every swing.
        foe.m_speed = foe.m_runSpeed = 0f;
        // No test here passes ai, so every blow a creature lands comes from Strike and none comes
        // from its own behaviour.
        if (ai) go.AddComponent<MonsterAI>();
        // One frame lets the new components start before the test uses the creature.
        GameHost.Frames(1);
        return foe;
    }

    /// <summary>
    /// Null entries are skipped. Each part's whole GameObject is destroyed, not just the component.
    /// </summary>
    public static void Remove(params Component[] parts)
    {
        foreach (Component part in parts)
            if (part != null) Object.Destroy(part.gameObject);
        // Unity destroys objects at the end of a frame, so this frame makes the removal take
        // effect before the test goes on.
        GameHost.Frames(1);
    }

    /// <summary>
    /// Every item the tests build comes from here, with zero attack stamina and zero attack force.
    /// Swings therefore cost no stamina and push nothing, which keeps the exact stamina and damage
    /// checks below free of side effects.
    /// </summary>
    public static ItemDrop.ItemData Item(ItemDrop.ItemData.ItemType type, Skills.SkillType skill = Skills.SkillType.Swords)
    {
        var item = new ItemDrop.ItemData();
        // The name joins type and skill, for example "Shield_Blocking" for a shield.
        item.m_shared.m_name = type + "_" + skill;
        item.m_shared.m_itemType = type;
        item.m_shared.m_skillType = skill;
        item.m_shared.m_attack.m_attackStamina = 0f;
        item.m_shared.m_attackForce = 0f;
        return item;
    }

    public static ItemDrop.ItemData Weapon(Skills.SkillType skill, float slash = 0f, float blunt = 0f, float pierce = 0f)
    {
        // Weapons are always one-handed. Only the damage types passed in are set, so a sword given
        // slash: 20 deals slash alone.
        ItemDrop.ItemData item = Item(ItemDrop.ItemData.ItemType.OneHandedWeapon, skill);
        item.m_shared.m_damages.m_slash = slash;
        item.m_shared.m_damages.m_blunt = blunt;
        item.m_shared.m_damages.m_pierce = pierce;
        return item;
    }

    /// <summary>A round shield parries (timed block bonus above 1); a tower shield has none.</summary>
    public static ItemDrop.ItemData Shield(bool tower, float blockPower = 20f)
    {
        ItemDrop.ItemData item = Item(ItemDrop.ItemData.ItemType.Shield, Skills.SkillType.Blocking);
        item.m_shared.m_blockPower = blockPower;
        // A timed block bonus of 2 lets a round shield parry, while 0 gives the tower shield no
        // parry.
        item.m_shared.m_timedBlockBonus = tower ? 0f : 2f;
        return item;
    }

    public static ItemDrop.ItemData Chest(float armor)
    {
        ItemDrop.ItemData item = Item(ItemDrop.ItemData.ItemType.Chest);
        item.m_shared.m_armor = armor;
        return item;
    }

    /// <summary>A meal that raises max health, so the player survives a few hits.</summary>
    public static void Feed(Player player, float health = 200f)
    {
        ItemDrop.ItemData food = Item(ItemDrop.ItemData.ItemType.Consumable);
        food.m_shared.m_food = health;
        // The assert fails the test at once if the player refuses the meal, instead of letting a
        // later survival check fail for an unclear reason.
        Assert.True(player.ConsumeItem(null, food));
        // Health is then set to the new maximum, so the player starts the fight full.
        player.SetHealth(player.GetMaxHealth());
    }

    /// <summary>Equips the items; a player is a master of the weapons, so they hit for their full, steady damage.</summary>
    public static void Equip(Humanoid who, params ItemDrop.ItemData[] items)
    {
        foreach (ItemDrop.ItemData item in items)
        {
            who.GetInventory().AddItem(item);
            who.EquipItem(item);
            // Only weapons raise the matching skill to 100. A shield or chest leaves skills as
            // they are.
            if (who is Player player && item.IsWeapon()) player.GetSkills().SetSkillLevel(item.m_shared.m_skillType, 100f);
        }
    }

    /// <summary>One swing of the equipped weapon, run until it is over.</summary>
    public static void Swing(Humanoid who)
    {
        // The assert makes a refused attack fail here. The loop stops at 200 frames, about 4 s, so
        // an attack that never ends cannot hang the test.
        Assert.True(who.StartAttack(null, false));
        for (int i = 0; i < 200 && who.InAttack(); i++) GameHost.Frames(1);
    }

    /// <summary>The health a swing takes off the target.</summary>
    public static float SwingAt(Humanoid who, Character target)
    {
        float before = target.GetHealth();
        Swing(who);
        // This is the drop in the target's health, so damage past the health the target had left
        // does not count.
        return before - target.GetHealth();
    }

    /// <summary>A creature's melee hit on the target, as its attack lands it.</summary>
    public static float Strike(Character from, Character to, float blunt, bool ranged = false)
    {
        // The hit is marked blockable and dodgeable so that raised guards and parries can act on
        // it.
        var hit = new HitData { m_point = to.GetCenterPoint(), m_blockable = true, m_dodgeable = true, m_ranged = ranged, m_hitType = HitData.HitType.EnemyHit };
        hit.m_damage.m_blunt = blunt;
        Vector3 dir = to.transform.position - from.transform.position;
        // Normalizing a zero vector is avoided: if both characters share a position, the hit comes
        // along -z.
        hit.m_dir = dir.sqrMagnitude > 0f ? dir.normalized : Vector3.back;
        hit.SetAttacker(from);
        float before = to.GetHealth();
        to.Damage(hit);
        // The result is lost health, so a blow that is fully blocked or lands during
        // invulnerability returns 0.
        return before - to.GetHealth();
    }

    /// <summary>Raises the block and lets the parry window open (the block timer starts at the next step).</summary>
    public static void RaiseBlock(Player player, bool raise = true)
    {
        ZInput.SetButton("Block", raise);
        // Two frames pass so that the block timer has started by the time a Strike follows.
        GameHost.Frames(2);
    }

    /// <summary>
    /// Status effects are found by the stable hash of their name, the same key that Get uses.
    /// </summary>
    public static bool Has(Character who, string effect) => who.GetSEMan().HaveStatusEffect(effect.GetStableHashCode());

    public static StatusEffect Get(Character who, string effect) => who.GetSEMan().GetStatusEffect(effect.GetStableHashCode());

    /// <summary>
    /// Only centre-screen messages count, matched against the localized form of the token. Callers
    /// must clear m_shown first so that older messages do not match.
    /// </summary>
    public static bool Shown(string token) =>
        MessageHud.instance.m_shown.Exists(m => m.type == MessageHud.MessageType.Center && m.text == Localization.instance.Localize(token));

    /// <summary>
    /// The frame count is rounded up, so at least the asked time passes, about 50 frames per second
    /// of game time.
    /// </summary>
    public static void Seconds(float seconds) => GameHost.Frames(Mathf.CeilToInt(seconds / 0.02f));
}

/// <summary>
/// Tests in one xUnit collection do not run in parallel, which keeps these tests from sharing the
/// one game world at the same time.
/// </summary>
[Collection("Game")]
public class WarriorTests
{
    private sealed class Outcome
    {
        /// <summary>
        /// Each field holds one measurement from Brawl. The test compares each of them between a
        /// run with the talents and one without.
        /// </summary>
        public float Armor, Taken, RevengeSwing, HealthAfterLethal;
        public bool Dead, Invulnerable, Shout;
    }

    /// <summary>
    /// The fight order matters. A 10-blunt hit comes first, so the swing right after it falls
    /// inside Revenge's window, and the 5000 blow last tests Last Bastion.
    /// </summary>
    private static Outcome Brawl(bool learned)
    {
        Player player = World.NewPlayer();
        if (learned) World.Learn("warrior.n_4279", "warrior.revenge", "warrior.last_bastion");
        Fight.Equip(player, Fight.Chest(20f), Fight.Weapon(Skills.SkillType.Swords, slash: 20f));
        Humanoid foe = Fight.Foe();
        var outcome = new Outcome { Armor = player.GetBodyArmor() };

        outcome.Taken = Fight.Strike(foe, player, 10f);
        outcome.RevengeSwing = Fight.SwingAt(player, foe);

        // The message list is cleared so that the shout check sees only messages raised by the
        // lethal blow.
        MessageHud.instance.m_shown.Clear();
        Fight.Strike(foe, player, 5000f);
        // One frame lets death or the status effects that follow the lethal blow settle before
        // they are read.
        GameHost.Frames(1);
        outcome.HealthAfterLethal = player.GetHealth();
        outcome.Dead = player.IsDead();
        outcome.Invulnerable = Fight.Has(player, "TT_Warrior_LastBastion_Invuln");
        outcome.Shout = Fight.Shown("$tt_warrior_last_bastion_shout");
        Fight.Remove(foe);
        return outcome;
    }

    [Fact]
    public void Warrior_minor_revenge_and_last_bastion_change_the_fight()
    {
        Outcome without = Brawl(false), with = Brawl(true);

        // Armor minor: +0.75 % body armor.
        Assert.Equal(20f, without.Armor, 2);
        // 20 armor raised by 0.75 % is 20.15.
        Assert.Equal(20f * 1.0075f, with.Armor, 2);
        // Revenge: the swing after a hit adds 150 % of the damage taken as blunt.
        Assert.Equal(without.RevengeSwing + 1.5f * with.Taken, with.RevengeSwing, 2);
        // Last Bastion: a lethal blow leaves the warrior standing, invulnerable, with its shout.
        Assert.True(without.Dead);
        Assert.False(with.Dead);
        Assert.True(with.HealthAfterLethal >= 1f);
        Assert.True(with.Invulnerable);
        Assert.True(with.Shout);
        Assert.False(without.Shout);
    }

    /// <summary>A creature's hit parried with a round shield raised just before it lands; `late` keeps the guard up past the parry window.</summary>
    private static float Parry(Player player, Character foe, float blunt = 10f, bool late = false)
    {
        Fight.RaiseBlock(player, false);
        Fight.RaiseBlock(player);
        // With late set, 0.3 s passes after the guard goes up, so the blow lands after the parry
        // window has closed.
        if (late) Fight.Seconds(0.3f);
        float staminaBefore = player.GetStamina();
        Fight.Strike(foe, player, blunt);
        return staminaBefore - player.GetStamina();
    }

    [Fact]
    public void Perfect_parries_mark_speed_up_reflect_and_stack_armor_but_late_blocks_do_not()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.discipline", "warrior.riposte", "warrior.reflect", "warrior.even_ground");
        Fight.Feed(player);
        // With stamina regen off, every change in stamina comes from blocks or talents.
        player.m_staminaRegen = 0f;
        Fight.Equip(player, Fight.Chest(20f), Fight.Weapon(Skills.SkillType.Swords, slash: 20f), Fight.Shield(false));
        Humanoid foe = Fight.Foe();

        // A late block: the guard costs stamina and nothing triggers.
        float foeHealth = foe.GetHealth();
        // A positive cost shows that the blow was blocked but not parried.
        Assert.True(Parry(player, foe, late: true) > 0f);
        Assert.Equal(foeHealth, foe.GetHealth());
        Assert.False(Fight.Has(player, "TT_Warrior_Riposte"));
        Assert.False(Fight.Has(player, "TT_Warrior_EvenGround"));

        // A perfect parry: free with Riposte, half the blocked blow reflected, one Even Ground stack.
        Assert.Equal(0f, Parry(player, foe, blunt: 40f));
        // The reflected share of the 40 blow is checked only from below, at 15.
        Assert.True(foeHealth - foe.GetHealth() >= 15f);
        Assert.True(Fight.Has(player, "TT_Warrior_Riposte"));
        // The Even Ground icon text shows the stack count out of five.
        Assert.Equal("1/5", Fight.Get(player, "TT_Warrior_EvenGround").GetIconText());
        Assert.True(player.GetBodyArmor() > 20f);
        // The guard comes down so the swings that follow are plain attacks.
        Fight.RaiseBlock(player, false);

        // Discipline: the next melee hit on the parried creature bursts 6 % of max stamina back, once.
        player.m_stamina = 10f;
        Fight.Swing(player);
        Assert.Equal(10f + 0.06f * player.GetMaxStamina(), player.GetStamina(), 2);
        Fight.Swing(player);
        Assert.Equal(10f + 0.06f * player.GetMaxStamina(), player.GetStamina(), 2);
        Fight.Remove(foe);
    }

    [Fact]
    public void Riposte_speeds_only_the_next_attack_inside_its_window()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.riposte");
        Fight.Feed(player);
        Fight.Equip(player, Fight.Weapon(Skills.SkillType.Swords, slash: 20f), Fight.Shield(false));
        // The foe stands farther off than the default. These swings are timed, and Strike lands at
        // any distance.
        Humanoid foe = Fight.Foe(z: 5f);
        // Counts the frames from the start of an attack until InAttack turns false.
        int Frames()
        {
            int frames = 0;
            Assert.True(player.StartAttack(null, false));
            for (; player.InAttack(); frames++) GameHost.Frames(1);
            return frames;
        }
        int plain = Frames();
        Parry(player, foe);
        Fight.RaiseBlock(player, false);
        int fast = Frames();
        Assert.True(fast < plain * 0.8f, $"{fast} vs {plain}");
        // A third swing back at the plain count shows that Riposte speeds only one attack.
        Assert.Equal(plain, Frames());
        // A parry whose window runs out unused leaves the next swing at its normal speed.
        Parry(player, foe);
        Fight.RaiseBlock(player, false);
        // Waiting 2.1 s lets the Riposte window lapse before the next swing.
        Fight.Seconds(2.1f);
        Assert.Equal(plain, Frames());
        Fight.Remove(foe);
    }

    [Fact]
    public void Even_ground_caps_at_five_stacks_and_only_then_eases_resistances_until_it_ends()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.even_ground");
        Fight.Feed(player);
        Fight.Equip(player, Fight.Weapon(Skills.SkillType.Clubs, blunt: 20f), Fight.Shield(false));
        Humanoid foe = Fight.Foe();
        // A very resistant blunt defence makes the resistance-easing effect large enough to
        // measure with a club.
        foe.m_damageModifiers.m_blunt = HitData.DamageModifier.VeryResistant;
        // Lowers the guard and waits 60 frames so that a swing never starts while a block is still
        // up, then returns the damage of the swing.
        float Swing()
        {
            Fight.RaiseBlock(player, false);
            GameHost.Frames(60);
            return Fight.SwingAt(player, foe);
        }
        // Four parries give four stacks, still under the cap, so the swing that follows is
        // measured at full resistance.
        for (int i = 0; i < 4; i++) Parry(player, foe);
        float resisted = Swing();
        Parry(player, foe);
        Assert.Equal("MAX", Fight.Get(player, "TT_Warrior_EvenGround").GetIconText());
        // This networked counter reads 3 here and 0 once the effect has ended.
        Assert.Equal(3, player.m_nview.GetZDO().GetInt("warrior_even_ground_max_stacks"));
        float eased = Swing();
        // For example, if the resisted swing does 5, the eased one must do 20.
        Assert.Equal(4f * resisted, eased, 1);
        Parry(player, foe);
        Assert.Equal("MAX", Fight.Get(player, "TT_Warrior_EvenGround").GetIconText());
        // Once 15.5 s pass, the stacks are gone and the next swing is resisted again.
        Fight.Seconds(15.5f);
        Assert.False(Fight.Has(player, "TT_Warrior_EvenGround"));
        Assert.Equal(0, player.m_nview.GetZDO().GetInt("warrior_even_ground_max_stacks"));
        Assert.Equal(resisted, Swing(), 1);
        Fight.Remove(foe);
    }

    [Fact]
    public void Discipline_mark_lapses_after_three_seconds()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.discipline");
        Fight.Feed(player);
        player.m_staminaRegen = 0f;
        Fight.Equip(player, Fight.Weapon(Skills.SkillType.Swords, slash: 20f), Fight.Shield(false));
        Humanoid foe = Fight.Foe();
        Parry(player, foe);
        Fight.RaiseBlock(player, false);
        // 3.2 s goes past the three-second mark, so the swing finds the Discipline mark gone and
        // stamina stays at 10.
        Fight.Seconds(3.2f);
        player.m_stamina = 10f;
        Fight.Swing(player);
        Assert.Equal(10f, player.GetStamina(), 2);
        Assert.False(Fight.Has(player, "TT_Warrior_Discipline_Stamina"));
        Fight.Remove(foe);
    }

    [Fact]
    public void Last_bastion_holds_then_cools_down_for_900_seconds_kept_in_the_save()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.last_bastion");
        Humanoid foe = Fight.Foe();
        // Poison is put on first, so the check after the lethal blow can show that Last Bastion
        // removed it.
        player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectPoison, true);
        Fight.Strike(foe, player, 5000f);
        Assert.False(player.IsDead());
        Assert.False(player.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectPoison));
        // Invulnerable for 5 s: blows land on nothing.
        Assert.Equal(0f, Fight.Strike(foe, player, 5000f));
        Fight.Seconds(5.2f);
        Assert.False(Fight.Has(player, "TT_Warrior_LastBastion_Invuln"));
        // About 5.2 s have gone by, so more than 890 of the 900 seconds must remain.
        Assert.True(Fight.Get(player, "TT_Warrior_LastBastion_CD").GetRemaningTime() > 890f);

        // The cooldown is written with the character and re-added when it spawns again.
        Game.instance.SavePlayerProfile();
        Object.Destroy(player.gameObject);
        GameHost.Frames(1);
        player = Game.instance.SpawnPlayer(Vector3.zero);
        // Two frames let the respawned player load before its effects are read.
        GameHost.Frames(2);
        float left = Fight.Get(player, "TT_Warrior_LastBastion_CD").GetRemaningTime();
        Assert.InRange(left, 890f, 900f);
        // With the cooldown running, a lethal blow now kills.
        Fight.Strike(foe, player, 5000f);
        Assert.True(player.IsDead());
        Fight.Remove(foe);
    }

    [Fact]
    public void Revenge_lapses_after_its_window_and_pays_out_once()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.revenge");
        Fight.Feed(player);
        Fight.Equip(player, Fight.Weapon(Skills.SkillType.Swords, slash: 20f));
        Humanoid foe = Fight.Foe();
        // The plain swing is the baseline, and taken is the health the 20 blunt removes. Waiting
        // 2.6 s outlasts the Revenge window, the second strike then pays out on one swing, and the
        // third swing is plain again.
        float plain = Fight.SwingAt(player, foe);
        float taken = Fight.Strike(foe, player, 20f);
        Fight.Seconds(2.6f);
        Assert.Equal(plain, Fight.SwingAt(player, foe), 1);
        Fight.Strike(foe, player, 20f);
        Assert.Equal(plain + 1.5f * taken, Fight.SwingAt(player, foe), 1);
        Assert.Equal(plain, Fight.SwingAt(player, foe), 1);
        Fight.Remove(foe);
    }

    [Fact]
    public void Master_at_arms_favours_swords_staggers_with_clubs_and_impales_with_spears()
    {
        // Returns sword damage, knife damage, whether the club staggered the foe (as 1 or 0), and
        // the health bleed removed over 4.5 s.
        float[] Arms(bool learned)
        {
            Player player = World.NewPlayer();
            if (learned) World.Learn("warrior.master_at_arms");
            Humanoid foe = Fight.Foe();
            Fight.Equip(player, Fight.Weapon(Skills.SkillType.Swords, slash: 20f));
            float sword = Fight.SwingAt(player, foe);
            Fight.Equip(player, Fight.Weapon(Skills.SkillType.Knives, slash: 20f));
            float knife = Fight.SwingAt(player, foe);
            // A creature that staggers at 25 stagger damage: a club hit of 20 does so only with the bonus.
            foe.m_staggerDamageFactor = 25f / foe.GetMaxHealth();
            Fight.Equip(player, Fight.Weapon(Skills.SkillType.Clubs, blunt: 20f));
            // The 1.2 s wait lets the earlier swings end before the club swing.
            Fight.Seconds(1.2f);
            Fight.Swing(player);
            float staggered = foe.IsStaggering() ? 1f : 0f;
            // The factor goes back to 0 so the spear hit cannot stagger and cloud the bleed
            // measurement.
            foe.m_staggerDamageFactor = 0f;
            Fight.Equip(player, Fight.Weapon(Skills.SkillType.Spears, pierce: 40f));
            Fight.Swing(player);
            float health = foe.GetHealth();
            Fight.Seconds(4.5f);
            float bleed = health - foe.GetHealth();
            Fight.Remove(foe);
            return new[] { sword, knife, staggered, bleed };
        }
        float[] without = Arms(false), with = Arms(true);
        Assert.Equal(without[0] * 1.1f, with[0], 1);
        Assert.Equal(without[1], with[1], 1);
        Assert.Equal(new[] { 0f, 1f }, new[] { without[2], with[2] });
        Assert.Equal(0f, without[3]);
        // 40 × 0.5 gives 20 in total. The range allows for the last tick falling outside the 4.5 s
        // wait.
        Assert.InRange(with[3], 15f, 20f); // 40 pierce × 50 % over 4 one-second ticks
    }

    [Fact]
    public void Hamstring_takes_only_staggered_creatures_slowing_them_and_cutting_armor_for_12_seconds()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.hamstring");
        // The biome is global. It is saved and restored in finally so other tests see it unchanged
        // even if an assert fails.
        Heightmap.Biome biome = Heightmap.s_biome;
        Heightmap.s_biome = Heightmap.Biome.Plains;
        try
        {
            Humanoid foe = Fight.Foe();
            Fight.Equip(player, Fight.Weapon(Skills.SkillType.Swords, slash: 20f));
            float armored = Fight.SwingAt(player, foe);
            Assert.False(Fight.Has(foe, "TT_Warrior_Hamstrung"));
            // The foe is staggered only after the first swing, so the first swing shows that an
            // unstaggered foe is not hamstrung.
            foe.Stagger(Vector3.back);
            Fight.Swing(player);
            Assert.True(Fight.Has(foe, "TT_Warrior_Hamstrung"));
            GameHost.Frames(60);
            // Plains creatures shrug off 24 % of a hit; a hamstrung one 30 % less of that.
            Assert.Equal(armored / 0.76f * (1f - 0.24f * 0.7f), Fight.SwingAt(player, foe), 1);
            float speed = 4f;
            // A base speed of 4 slowed by 30 % comes out as 2.8.
            foe.GetSEMan().ModifySpeed(4f, ref speed);
            Assert.Equal(4f * 0.7f, speed, 2);
            Fight.Seconds(12.2f);
            Assert.False(Fight.Has(foe, "TT_Warrior_Hamstrung"));
            // The damage is compared to whole numbers, since the armor is back.
            Assert.Equal(armored, Fight.SwingAt(player, foe), 0);
            Fight.Remove(foe);
        }
        finally { Heightmap.s_biome = biome; }
    }

    [Fact]
    public void Focus_sharpens_the_focused_creature_and_blunts_others_for_20_seconds()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.focus");
        Fight.Feed(player);
        Fight.Equip(player, Fight.Weapon(Skills.SkillType.Swords, slash: 20f));
        // Both creatures are 1.5 units from the origin, on opposite sides.
        Humanoid focused = Fight.Foe(), other = Fight.Foe(z: -1.5f);
        // The baseline blow lands before any swing. The swing then marks the creature in front,
        // and blows are compared against plain: if plain is 20, the focused creature hits for 23
        // and the other for 17.
        float plain = Fight.Strike(focused, player, 30f);
        Fight.Swing(player);
        Assert.Equal(plain * 1.15f, Fight.Strike(focused, player, 30f), 1);
        Assert.Equal(plain * 0.85f, Fight.Strike(other, player, 30f), 1);
        Fight.Seconds(20.2f);
        // After 20.2 s the other creature's blows are back to plain.
        Assert.Equal(plain, Fight.Strike(other, player, 30f), 1);
        Fight.Remove(focused, other);
    }

    [Fact]
    public void Triumph_heals_nearby_players_on_a_kill_then_waits_30_seconds()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.triumph");
        Fight.Feed(player);
        Fight.Equip(player, Fight.Chest(50f), Fight.Weapon(Skills.SkillType.Swords, slash: 20f));
        // Health is set below the maximum that Feed raised, so a heal has room to show.
        player.SetHealth(50f);
        Humanoid foe = Fight.Foe(health: 1f);
        Fight.Swing(player);
        // A destroyed creature compares equal to null in Unity, so either outcome counts as a
        // kill.
        Assert.True(foe == null || foe.IsDead());
        // 1.6 s passes before health is read so the heal can finish.
        Fight.Seconds(1.6f);
        Assert.Equal(50f + 0.12f * 50f, player.GetHealth(), 1);
        Assert.True(Fight.Get(player, "TT_Warrior_Triumph_CD").GetRemaningTime() > 27f);
        // A second kill inside the cooldown heals nothing.
        foe = Fight.Foe(health: 1f);
        Fight.Swing(player);
        Fight.Seconds(1.6f);
        // Health stays at the 56 reached after the first kill, so the second kill healed nothing.
        Assert.Equal(56f, player.GetHealth(), 1);
    }

    [Fact]
    public void Second_wind_refills_stamina_from_armor_when_spent_then_cools_down()
    {
        Player player = World.NewPlayer();
        World.Learn("warrior.second_wind");
        player.m_staminaRegen = 0f;
        Fight.Equip(player, Fight.Chest(30f));
        // At 1 stamina Second Wind does not fire, but after stamina is set to 0.4 it does.
        player.m_stamina = 1f;
        GameHost.Frames(5);
        Assert.False(Fight.Has(player, "TT_Warrior_SecondWind"));
        player.m_stamina = 0.4f;
        Fight.Seconds(3.2f);
        // The refill lands between 30 and 31, in line with the chest's 30 armor.
        Assert.InRange(player.GetStamina(), 30f, 31f);
        Assert.True(Fight.Has(player, "TT_Warrior_SecondWind_CD"));
        // With regen off and the cooldown running, spent stamina stays at 0.
        player.m_stamina = 0f;
        Fight.Seconds(1f);
        Assert.Equal(0f, player.GetStamina());
    }

    [Fact]
    public void Warrior_mids_and_carry_minor_ease_wear_gear_weight_push_and_load()
    {
        // Returns durability lost from 100, the equipment movement modifier, the size of the push
        // force and the max carry weight.
        float[] Kit(bool learned)
        {
            Player player = World.NewPlayer();
            if (learned) World.Learn("warrior.n_4374", "warrior.n_4461", "warrior.n_4434", "warrior.n_4285");
            ItemDrop.ItemData sword = Fight.Weapon(Skills.SkillType.Swords, slash: 20f), chest = Fight.Chest(10f);
            sword.m_shared.m_useDurability = true;
            // A chest that slows movement gives the movement talent something to ease.
            chest.m_shared.m_movementModifier = -0.1f;
            Fight.Equip(player, chest, sword);
            Fight.Swing(player);
            // One push of force 100 is applied straight back, so the size of the push force can be
            // compared between the two runs.
            player.ApplyPushback(Vector3.back, 100f);
            return new[] { 100f - sword.m_durability, player.GetEquipmentMovementModifier(), player.m_pushForce.magnitude, player.GetMaxCarryWeight() };
        }
        float[] without = Kit(false), with = Kit(true);
        Assert.Equal(without[0] * (1f - 0.0125f), with[0], 3);
        // For example, −0.1 eased by 3.75 % is −0.09625.
        Assert.Equal(without[1] * (1f - 0.0375f), with[1], 4);
        Assert.Equal(without[2] * (1f - 0.02f), with[2], 3);
        // The carry minor adds a flat 2 to max carry weight.
        Assert.Equal(without[3] + 2f, with[3], 3);
    }
}
