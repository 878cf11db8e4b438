/*
 * Drives the Hunter talents through the running game. Kit builds weapons, arrows, bombs, standing
 * and fighting creatures, and presses or holds input for whole frames. Each HunterTests fact takes
 * a baseline from a plain archer, then makes a new archer with talents learned and compares what a
 * shot, a hit or a walk does. Time passes only through GameHost.Frames, and the helpers count 0.02
 * s per frame, so 1 s of draw is 50 frames. The arrow and bomb templates are made once and shared
 * by every test, and each helper releases the buttons it set before returning.
 */
using System.Collections.Generic;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

/// <summary>Weapons, creatures and moves for the Hunter and Valkyrie tests.</summary>
internal static class Kit
{
    /// <summary>
    /// Made on first use by Arrows and Bomb and then kept for the whole run, so every arrow item
    /// and every bomb item points at the same template object.
    /// </summary>
    private static GameObject _arrow, _bomb;

    // A prefab under an inactive holder: only its clones run.
    private static GameObject Prefab(string name)
    {
        var holder = new GameObject(name + "_prefabs");
        holder.SetActive(false);
        var go = new GameObject(name);
        // SetParent with false keeps the child's local position at zero under the holder instead
        // of keeping its world position.
        go.transform.SetParent(holder.transform, false);
        return go;
    }

    private static ItemDrop.ItemData Weapon(string name, ItemDrop.ItemData.ItemType type, Skills.SkillType skill)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_name = name;
        item.m_shared.m_itemType = type;
        item.m_shared.m_skillType = skill;
        // Zero attack force keeps hits from pushing targets, so a target moves only when a talent
        // adds a push, which the mid test measures against a plain push of 0.
        item.m_shared.m_attackForce = 0f;
        return item;
    }

    // 20 pierce, 30 with an arrow; full draw in 0.2 s at full skill, 5 stamina a second while drawing.
    public static ItemDrop.ItemData Bow()
    {
        var bow = Weapon("Bow", ItemDrop.ItemData.ItemType.Bow, Skills.SkillType.Bows);
        bow.m_shared.m_ammoType = "arrow";
        bow.m_shared.m_damages.m_pierce = 20f;
        var a = bow.m_shared.m_attack;
        a.m_attackType = Attack.AttackType.Projectile;
        a.m_bowDraw = true;
        a.m_drawDurationMin = 1f;
        a.m_drawStaminaDrain = 5f;
        a.m_attackStamina = 0f;
        a.m_projectileVel = 60f;
        a.m_projectileAccuracy = a.m_projectileAccuracyMin = 0f;
        a.m_triggerTime = 0f;
        a.m_attackDuration = 0.3f;
        return bow;
    }

    /// <summary>
    /// Each call makes a new stack of count arrows. Their ammo type matches the bow's "arrow", so
    /// the bow can draw from them, and the arrow's 10 pierce adds to the bow's 20.
    /// </summary>
    public static ItemDrop.ItemData Arrows(int count)
    {
        // The template is built only while _arrow is still null, and later calls reuse it.
        if (_arrow == null) (_arrow = Prefab("arrow")).AddComponent<Projectile>();
        var arrows = Weapon("Arrows", ItemDrop.ItemData.ItemType.Ammo, Skills.SkillType.None);
        arrows.m_stack = count;
        arrows.m_shared.m_ammoType = "arrow";
        arrows.m_shared.m_damages.m_pierce = 10f;
        arrows.m_shared.m_attack.m_attackProjectile = _arrow;
        return arrows;
    }

    // A thrown bomb whose blast deals 40 blunt within 3 m.
    public static ItemDrop.ItemData Bomb(int count)
    {
        // The blast template is built first so that the projectile can name it as what it spawns
        // on hit, and _bomb keeps the blast reachable through the projectile.
        if (_bomb == null)
        {
            var blast = Prefab("bomb_blast").AddComponent<Aoe>();
            blast.m_damage.m_blunt = 40f;
            blast.m_radius = 3f;
            (_bomb = Prefab("bomb_projectile")).AddComponent<Projectile>().m_spawnOnHit = blast.gameObject;
        }
        // Each call gives a separate stack of count bombs with no skill, and every stack shares
        // the one projectile template.
        var bomb = Weapon("Bomb", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.None);
        bomb.m_stack = count;
        bomb.m_shared.m_attack.m_attackProjectile = _bomb;
        return bomb;
    }

    // 30 slash in a three-strike chain, hitting 0.3 s into a 0.6 s swing.
    public static ItemDrop.ItemData Sword()
    {
        var sword = Weapon("Sword", ItemDrop.ItemData.ItemType.OneHandedWeapon, Skills.SkillType.Swords);
        sword.m_shared.m_damages.m_slash = 30f;
        var a = sword.m_shared.m_attack;
        a.m_attackStamina = 10f;
        a.m_attackRange = 2f;
        a.m_attackChainLevels = 3;
        a.m_triggerTime = 0.3f;
        a.m_attackDuration = 0.6f;
        return sword;
    }

    /// <summary>A new player at the origin, skilled in bows and swords, holding the first item.</summary>
    public static Player Player(params ItemDrop.ItemData[] items)
    {
        Player player = World.NewPlayer(Vector3.zero);
        player.GetSkills().SetSkillLevel(Skills.SkillType.Bows, 100f);
        player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 100f);
        foreach (var item in items) player.GetInventory().AddItem(item);
        // Only the first item is equipped, and the rest only go into the inventory in order. For
        // Archer, position 0 is the bow and position 1 the arrows, which the tests index directly.
        if (items.Length > 0) player.EquipItem(items[0]);
        return player;
    }

    /// <summary>
    /// Gives a full-skill archer with 100 arrows, and every call makes a new player.
    /// </summary>
    public static Player Archer() => Player(Bow(), Arrows(100));

    /// <summary>A creature that stands still; health is raised by the biome's share (Meadows ×1.1).</summary>
    public static Character Dummy(Vector3 at, float health = 1000f, float staggerFactor = 0f)
    {
        var go = new GameObject("dummy");
        go.transform.position = at;
        // One frame is stepped after the components are added so that their start-up runs before
        // the dummy is returned.
        go.AddComponent<ZNetView>();
        var dummy = go.AddComponent<Character>();
        dummy.m_health = health;
        // Kit's default stagger factor is 0, and only the staggering-shot test passes 1.
        dummy.m_staggerDamageFactor = staggerFactor;
        GameHost.Frames(1);
        return dummy;
    }

    /// <summary>A fighting creature facing the origin.</summary>
    public static Humanoid Brute(Vector3 at, Character.Faction faction = Character.Faction.ForestMonsters)
    {
        var go = new GameObject("brute");
        go.transform.position = at;
        // LookRotation(-at) turns the creature from its spot back toward the origin, where
        // Kit.Player puts the player. at should not be the origin itself, since a zero direction
        // yields no useful rotation.
        go.transform.rotation = Quaternion.LookRotation(-at);
        go.AddComponent<ZNetView>();
        go.AddComponent<Animator>();
        var brute = go.AddComponent<Humanoid>();
        brute.m_health = 1000f;
        brute.m_faction = faction;
        go.AddComponent<MonsterAI>();
        GameHost.Frames(1);
        return brute;
    }

    public static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        GameHost.Frames(1);
        Input.SetKey(key, false);
        GameHost.Frames(1);
    }

    public static void Hold(string button, int frames)
    {
        // Unlike Press, no frame follows the release, so the caller's next step is the first frame
        // with the button up.
        ZInput.SetButton(button, true);
        GameHost.Frames(frames);
        ZInput.SetButton(button, false);
    }

    /// <summary>Draws for the given seconds, looses and lets the arrow fly 0.8 s.</summary>
    public static void Shoot(float draw = 1f)
    {
        // At 0.02 s a frame, the default 1 s gives 50 frames and 0.3 s gives 15. CeilToInt rounds
        // a partial frame up so the draw is never short.
        Hold("Attack", Mathf.CeilToInt(draw / 0.02f));
        // At the bow's 60 m/s an arrow covers the tests' 10 to 12 m in about 0.2 s, well inside
        // these 40 frames.
        GameHost.Frames(40);
    }

    public static void Swing()
    {
        // Two frames of Attack start one swing, and the 40 frames after it cover the 0.6 s swing
        // and its hit at 0.3 s.
        Hold("Attack", 2);
        GameHost.Frames(40);
    }

    /// <summary>Block and jump: a dodge, begun on the next step.</summary>
    public static void Dodge()
    {
        // Block is held across the single Jump frame so that both are down together, and it is
        // released before the extra frame.
        ZInput.SetButton("Block", true);
        Hold("Jump", 1);
        ZInput.SetButton("Block", false);
        GameHost.Frames(1);
    }

    /// <summary>Steps until the condition holds, at most the given frames; returns the steps taken.</summary>
    public static int Until(System.Func<bool> done, int max = 500)
    {
        int frames = 0;
        // The condition is tested before each step. A condition already true returns 0, and one
        // never met returns max.
        for (; !done() && frames < max; frames++) GameHost.Frames(1);
        return frames;
    }

    public static float Lost(Character target, System.Action act)
    {
        // The result is positive when the action cost the target health and negative if it healed,
        // and only the net change across the action is seen.
        float before = target.GetHealth();
        act();
        return before - target.GetHealth();
    }

    /// <summary>
    /// Status effects are looked up by the stable hash of the name, so the name must match exactly,
    /// and null means the creature does not carry the effect.
    /// </summary>
    public static StatusEffect Effect(Character c, string name) => c.GetSEMan().GetStatusEffect(name.GetStableHashCode());

    /// <summary>
    /// Takes the text of the newest centre message the HUD has shown and skips other message types.
    /// </summary>
    public static string LastCentre() => MessageHud.instance.m_shown.LastOrDefault(m => m.type == MessageHud.MessageType.Center).text;

    public static void Destroy(params Component[] things)
    {
        // Object.Destroy completes at the end of the frame, so one frame is stepped before the
        // objects are truly gone.
        foreach (var thing in things) Object.Destroy(thing.gameObject);
        GameHost.Frames(1);
    }
}

/// <summary>
/// Sharing the Game collection makes xUnit run these suites one after another rather than in
/// parallel over the single game world.
/// </summary>
[Collection("Game")]
public class HunterTests
{
    /// <summary>
    /// Puts a 1000-health dummy at the point and holds Attack for 50 frames, which is a full 1 s
    /// draw, then lets go. It waits up to 200 frames for the first loss of health and 10 more so
    /// that later damage such as a bomb blast is counted. It then removes the dummy, and returns 0
    /// if nothing ever hit.
    /// </summary>
    private static float ShotDamage(Vector3 at)
    {
        var dummy = Kit.Dummy(at);
        float lost = Kit.Lost(dummy, () =>
        {
            Kit.Hold("Attack", 50);
            Kit.Until(() => dummy.GetHealth() < dummy.GetMaxHealth(), 200);
            GameHost.Frames(10);
        });
        Kit.Destroy(dummy);
        return lost;
    }

    /// <summary>
    /// Measures straight-line distance between the start and end points, so it reflects speed only
    /// while nothing turns the player.
    /// </summary>
    private static float Walked(Player player, int frames)
    {
        Vector3 from = player.transform.position;
        Kit.Hold("Forward", frames);
        return Vector3.Distance(from, player.transform.position);
    }

    [Fact]
    public void DeadeyeHitAndRunAndAPhysicalMinorChangeTheShot()
    {
        // The plain archer's shot, effect check and walk give the baselines, and the hunter is a
        // new archer with the three talents learned.
        Player plain = Kit.Archer();
        float plainDamage = ShotDamage(new Vector3(0, 0, 10));
        bool plainRuns = Kit.Effect(plain, "TT_Hunter_HitAndRun") != null;
        float plainWalk = Walked(plain, 25);

        Player hunter = Kit.Archer();
        World.Learn("hunter.deadeye", "hunter.hit_and_run", "hunter.n_4296");
        float damage = ShotDamage(new Vector3(0, 0, 10));
        Assert.NotNull(Kit.Effect(hunter, "TT_Hunter_HitAndRun"));
        float walk = Walked(hunter, 25);
        // The 25-frame walk runs while Hit and Run is active. These 100 frames carry the time past
        // its 2.5 s, so the effect must be gone at the last assert.
        GameHost.Frames(100);

        // Bow 20 plus arrow 10 gives the 30 base, and with the talents it becomes 30 × 2.0075 =
        // 60.225.
        Assert.Equal(30f, plainDamage, 2);
        // Deadeye +100 % and the minor +0.75 % on the physical share.
        Assert.Equal(30f * 2.0075f, damage, 2);
        Assert.False(plainRuns);
        // Hit and Run: 35 % faster for 2.5 s after the shot.
        Assert.Equal(plainWalk * 1.35f, walk, 2);
        Assert.Null(Kit.Effect(hunter, "TT_Hunter_HitAndRun"));
    }

    [Fact]
    public void StaggeringShotChargesWhileHeldDrawnAndStaggersOnlyWhenCharged()
    {
        // Each case is (talent learned, seconds held, whether the dummy should stagger): unlearned
        // at 3.5 s, learned but released at 1 s, and learned at 3.5 s.
        foreach (var (learned, seconds, staggers) in new[] { (false, 3.5f, false), (true, 1f, false), (true, 3.5f, true) })
        {
            Player player = Kit.Archer();
            if (learned) World.Learn("hunter.staggering_shot");
            // 100 health becomes 110 through the Meadows share, and stagger factor 1 replaces
            // Kit's default 0.
            var dummy = Kit.Dummy(new Vector3(0, 0, 10), 100f, 1f);
            ZInput.SetButton("Attack", true);
            // 3.5 s is 175 frames and 1 s is 50. The ZDO flags and the icon text are read while
            // the button is still down, before the shot is loosed.
            GameHost.Frames(Mathf.CeilToInt(seconds / 0.02f));
            var zdo = player.m_nview.GetZDO();
            bool charging = zdo.GetBool("hunter_staggering_shot_vfx_active");
            bool full = zdo.GetBool("hunter_staggering_shot_full_vfx_active");
            // The null-conditional gives null when the effect is absent, which is what the
            // unlearned case expects.
            string shown = Kit.Effect(player, "TT_Hunter_StaggeringShot")?.GetIconText();
            ZInput.SetButton("Attack", false);
            // 30 frames (0.6 s) after release let the arrow reach the dummy 10 m away.
            GameHost.Frames(30);

            // The 30 pierce staggers the 110-health dummy only with a full charge (×4).
            Assert.Equal(staggers, dummy.IsStaggering());
            Assert.Equal(staggers, full);
            // Learned and released at 1 s shows 6%, learned at 3.5 s shows 100%, and unlearned
            // shows nothing.
            Assert.Equal(learned ? staggers ? "100%" : "6%" : null, shown);
            // The hand glows while charging and goes dark once the shot has spent the charge.
            Assert.Equal(learned, charging);
            Assert.False(zdo.GetBool("hunter_staggering_shot_vfx_active"));
            Kit.Destroy(dummy);
        }
    }

    [Fact]
    public void HawkEyeZoomsOnItsKeyOnlyWithABowAndPaysForDistance()
    {
        // The same camera is read throughout. 65 is the unzoomed field of view and 35 the zoomed
        // one.
        Camera camera = GameCamera.instance.m_camera;
        Kit.Archer();
        // A player without Hawk Eye presses Q, and 100 frames (2 s) pass so that any zoom would
        // have settled, yet the view stays at 65.
        Kit.Press(KeyCode.Q);
        GameHost.Frames(100);
        Assert.Equal(65f, camera.fieldOfView);

        Player hunter = Kit.Archer();
        World.Learn("hunter.hawk_eye");
        Kit.Press(KeyCode.Q);
        GameHost.Frames(100);
        Assert.Equal(35f, camera.fieldOfView);
        // Swapping to a sword drops the zoom, and the key does nothing with it.
        var sword = Kit.Sword();
        hunter.GetInventory().AddItem(sword);
        hunter.EquipItem(sword);
        Kit.Press(KeyCode.Q);
        // 150 frames give the view time to return to 65 after the swap.
        GameHost.Frames(150);
        Assert.Equal(65f, camera.fieldOfView);

        // Position 0 is still the bow from Archer, so the damage checks shoot with it again.
        hunter.EquipItem(hunter.GetInventory().m_inventory[0]);
        // No bonus under 20 m; the full 55 % from 80 m on.
        Assert.Equal(30f, ShotDamage(new Vector3(0, 0, 10)), 2);
        // At 100 m the full bonus gives 30 × 1.55 = 46.5, and ShotDamage's 200-frame wait is well
        // past the flight time.
        Assert.Equal(30f * 1.55f, ShotDamage(new Vector3(0, 0, 100)), 2);
    }

    [Fact]
    public void ExplosiveShotTogglesOnItsKeyAndBlastsABombAtEachHit()
    {
        Player plain = Kit.Archer();
        plain.GetInventory().AddItem(Kit.Bomb(2));
        // Without the talent, G must not post any HUD message, which the unchanged message count
        // shows.
        int shown = MessageHud.instance.m_shown.Count;
        Kit.Press(KeyCode.G);
        Assert.Equal(shown, MessageHud.instance.m_shown.Count);

        Player hunter = Kit.Archer();
        var bombs = Kit.Bomb(2);
        hunter.GetInventory().AddItem(bombs);
        World.Learn("hunter.explosive_shot");
        Kit.Press(KeyCode.G);
        // The expected text comes from the same Localization, so the check holds in whatever
        // language is active.
        Assert.Equal(Localization.instance.Localize("$tt_hunter_explosive_shot_on"), Kit.LastCentre());
        // The arrow and half the bomb's 40 blunt.
        Assert.Equal(30f + 20f, ShotDamage(new Vector3(0, 0, 10)), 2);
        // The single blast spent one of the two bombs.
        Assert.Equal(1, bombs.m_stack);

        Kit.Press(KeyCode.G);
        Assert.Equal(Localization.instance.Localize("$tt_hunter_explosive_shot_off"), Kit.LastCentre());
        // Toggled off, the shot is the plain 30 and the remaining bomb stays in the stack.
        Assert.Equal(30f, ShotDamage(new Vector3(0, 0, 10)), 2);
        Assert.Equal(1, bombs.m_stack);
    }

    [Fact]
    public void HuntersMarkTagsABowTargetAndRefundsStaminaOncePerHalfSecond()
    {
        Kit.Archer();
        var dummy = Kit.Dummy(new Vector3(0, 0, 10));
        // An unlearned archer's hit must leave no mark on the dummy.
        Kit.Shoot();
        Assert.Null(Kit.Effect(dummy, "TT_Hunter_Marked"));
        Kit.Destroy(dummy);

        Player hunter = Kit.Archer();
        World.Learn("hunter.hunters_mark");
        dummy = Kit.Dummy(new Vector3(0, 0, 10));
        Kit.Shoot();
        Assert.Equal(10f, Kit.Effect(dummy, "TT_Hunter_Marked").m_ttl);
        // The mark stores its refund, 2 stamina, on the dummy's ZDO.
        Assert.Equal(2f, dummy.m_nview.GetZDO().GetFloat("tt_hunter_mark_stamina"));

        // With regen off and stamina set to 20, every later change comes from the mark's refunds.
        hunter.m_staminaRegen = 0f;
        hunter.m_stamina = 20f;
        // Builds a 1-slash sword hit from the hunter at the dummy's centre and applies it directly
        // without any swing, then steps one frame.
        void Hit()
        {
            var hit = new HitData { m_skill = Skills.SkillType.Swords, m_point = dummy.GetCenterPoint() };
            hit.m_damage.m_slash = 1f;
            hit.SetAttacker(hunter);
            dummy.Damage(hit);
            GameHost.Frames(1);
        }
        Hit();
        Hit();
        // Two hits one frame apart refund only once: 20 + 2 = 22.
        Assert.Equal(22f, hunter.GetStamina(), 3);
        // 25 frames are 0.5 s, so the next hit falls outside the window and refunds again, giving
        // 24.
        GameHost.Frames(25);
        Hit();
        Assert.Equal(24f, hunter.GetStamina(), 3);
        // The mark runs out after 10 s, and with it the refund.
        GameHost.Frames(500);
        Assert.Null(Kit.Effect(dummy, "TT_Hunter_Marked"));
        Hit();
        Assert.Equal(24f, hunter.GetStamina(), 3);
        Kit.Destroy(dummy);
    }

    [Fact]
    public void QuickshotLoosesAtFullDrawOnItsKeyAndEveryFourthHitOnATargetHitsHarder()
    {
        Kit.Archer();
        World.Learn("hunter.quickshot");
        var dummy = Kit.Dummy(new Vector3(0, 0, 10));
        // LeftShift is held while Attack goes down, and within 30 frames the shot looses at full
        // draw without waiting out the draw.
        Input.SetKey(KeyCode.LeftShift, true);
        float loosed = Kit.Lost(dummy, () => { ZInput.SetButton("Attack", true); GameHost.Frames(30); });
        Input.SetKey(KeyCode.LeftShift, false);
        // With shift up and Attack still held, the next 30 frames are only drawing, so no damage
        // lands.
        float held = Kit.Lost(dummy, () => GameHost.Frames(30));
        ZInput.SetButton("Attack", false);
        GameHost.Frames(40);
        Assert.Equal(30f, loosed, 2);
        Assert.Equal(0f, held);

        // Letting go looses the next drawn arrow: the second hit of the series, whose fourth adds 50 %.
        var series = Enumerable.Range(0, 4).Select(_ => Kit.Lost(dummy, () => Kit.Shoot(0.5f))).ToArray();
        // The hits on this dummy so far are the quickshot and the arrow loosed when Attack was let
        // go, so series[1] is the fourth hit: 30 × 1.5 = 45. Rounding hides fractional damage.
        Assert.Equal(new[] { 30f, 45f, 30f, 30f }, series.Select(d => Mathf.Round(d)).ToArray());
        Kit.Destroy(dummy);
    }

    [Fact]
    public void QuiverEconomySavesArrowsAndSideShotsSpendThem()
    {
        // A fixed seed keeps the random arrow saving the same on every run.
        Random.InitState(11);
        Player saver = Kit.Archer();
        World.Learn("hunter.quiver_economy");
        var arrows = saver.GetInventory().m_inventory[1];
        for (int i = 0; i < 20; i++) Kit.Shoot(0.3f);
        // Twenty shots must cost between 8 and 17 arrows, so some arrows were saved but not all.
        Assert.InRange(100 - arrows.m_stack, 8, 17);

        Kit.Archer();
        World.Learn("hunter.double_shot", "hunter.triple_shot");
        // The new archer returned by Kit.Archer is not kept, so its arrows are read through
        // Player.m_localPlayer at position 1.
        var quiver = Player.m_localPlayer.GetInventory().m_inventory[1];
        // 5000 health keeps the dummy alive through ten shots.
        var dummy = Kit.Dummy(new Vector3(0, 0, 10), 5000f);
        var shots = Enumerable.Range(0, 10).Select(_ => Kit.Lost(dummy, () => Kit.Shoot(0.5f))).ToArray();
        // Each side shot carries 20 % of the damage and costs an arrow.
        int sides = shots.Sum(d => Mathf.RoundToInt((d - 30f) / 6f));
        Assert.All(shots, d => Assert.Contains(Mathf.Round(d), new[] { 30f, 36f, 42f }));
        Assert.InRange(sides, 3, 17);
        // Every shot also spends its own arrow, so the quiver loses 10 plus one per side shot.
        Assert.Equal(10 + sides, 100 - quiver.m_stack);
        Kit.Destroy(dummy);
    }

    [Fact]
    public void PackLeaderBuffsTheThreeNearestFollowersAndSendsThemAtTheLeadersTarget()
    {
        Player hunter = Kit.Archer();
        World.Learn("hunter.pack_leader");
        // Five tamed, commandable wolves are placed 2, 3, 4, 5 and 40 m west of the player and
        // commanded by the hunter.
        var wolves = new[] { 2f, 3f, 4f, 5f, 40f }.Select(x =>
        {
            var wolf = Kit.Brute(new Vector3(-x, 0, 0), Character.Faction.AnimalsVeg);
            wolf.SetTamed(true);
            var tame = wolf.gameObject.AddComponent<Tameable>();
            tame.m_commandable = true;
            tame.Command(hunter, false);
            return wolf;
        }).ToList();
        // After 60 frames (1.2 s), only the three nearest wolves, at 2, 3 and 4 m, carry the buff.
        GameHost.Frames(60);
        Assert.Equal(new[] { true, true, true, false, false }, wolves.Select(w => Kit.Effect(w, "TT_Hunter_PackLeader") != null));
        Assert.Equal(1.3f, ((SE_Stats)Kit.Effect(wolves[0], "TT_Hunter_PackLeader")).m_damageModifier, 3);

        // The wolf goes for the leader's target, not for a nearer creature.
        Kit.Destroy(wolves.Skip(1).ToArray());
        var far = Kit.Dummy(new Vector3(0, 0, 12));
        Kit.Shoot();
        // The far dummy is placed and shot first. The near one then appears about 3.6 m from the
        // remaining wolf, against about 12.2 m to the far one, so a wolf choosing by distance
        // would pick the near one.
        var near = Kit.Dummy(new Vector3(-4, 0, 3));
        GameHost.Frames(300);
        // After 300 frames (6 s), the wolf's target is still the far dummy.
        Assert.Equal(far, ((MonsterAI)wolves[0].GetBaseAI()).m_targetCreature);
        Assert.Equal(near.GetMaxHealth(), near.GetHealth());
        Kit.Destroy(wolves[0], near, far);
    }

    [Fact]
    public void DeadeyeLengthensTheDrawAndTheReloadAndPiercesCreatureArmor()
    {
        // A copy of the bow becomes a reloading crossbow with a 1 s reload, and the same item is
        // reused in both passes.
        var crossbow = Kit.Bow();
        crossbow.m_shared.m_skillType = Skills.SkillType.Crossbows;
        crossbow.m_shared.m_attack.m_bowDraw = false;
        crossbow.m_shared.m_attack.m_requiresReload = true;
        crossbow.m_shared.m_attack.m_reloadTime = 1f;
        foreach (bool learned in new[] { false, true })
        {
            Player player = Kit.Archer();
            if (learned) World.Learn("hunter.deadeye");
            ZInput.SetButton("Attack", true);
            // Attack stays down until the draw reaches 100 %, counting the frames it takes.
            int draw = Kit.Until(() => player.GetAttackDrawPercentage() >= 1f);
            ZInput.SetButton("Attack", false);
            GameHost.Frames(30);
            player.GetInventory().AddItem(crossbow);
            player.EquipItem(crossbow);
            // Counts frames until the crossbow reports loaded after it is equipped.
            int reload = Kit.Until(player.IsWeaponLoaded);
            // Twice the draw (0.3 s at full skill) and twice the reload.
            Assert.InRange(draw, learned ? 30 : 15, learned ? 33 : 18);
            Assert.InRange(reload, learned ? 100 : 50, learned ? 102 : 52);

            // Plains creatures turn 24 % of a hit; Deadeye's arrows go through.
            player.EquipItem(player.GetInventory().m_inventory[0]);
            // The biome is a static setting. It is set to Plains just for this shot and put back
            // to Meadows so that later tests see the default.
            Heightmap.s_biome = Heightmap.Biome.Plains;
            float damage = ShotDamage(new Vector3(0, 0, 10));
            Heightmap.s_biome = Heightmap.Biome.Meadows;
            // Plain: 30 × 0.76 = 22.8. Learned: Deadeye doubles the shot to 60 and none of it is
            // turned.
            Assert.Equal(learned ? 60f : 30f * 0.76f, damage, 2);
        }
    }

    [Fact]
    public void HunterMidsCutDrawAndRunStaminaAndPushAndSpeedUpTheArrow()
    {
        // Each pass adds [draw stamina, run stamina, push, flight frames], where index 0 is the
        // plain archer and index 1 the archer with the four mids.
        var results = new List<float[]>();
        foreach (bool learned in new[] { false, true })
        {
            Player player = Kit.Archer();
            if (learned) World.Learn("hunter.n_4387", "hunter.n_4354", "hunter.n_4300", "hunter.n_4435");
            player.m_staminaRegen = 0f;
            // With regen off, the stamina spent drawing and running can be read as 50 minus what
            // is left.
            player.m_stamina = 50f;
            ZInput.SetButton("Attack", true);
            GameHost.Frames(50);
            float drawn = 50f - player.GetStamina();
            // The dummy is placed at 30 m while the bow is still drawn, so the released arrow
            // flies at it.
            var dummy = Kit.Dummy(new Vector3(0, 0, 30));
            ZInput.SetButton("Attack", false);
            // Counts the frames from release to the first loss of health, which stands for arrow
            // speed.
            int flight = Kit.Until(() => dummy.GetHealth() < dummy.GetMaxHealth());
            GameHost.Frames(30);
            // A push shows as movement past z = 30, and with zero attack force the plain arrow
            // leaves it at 0.
            float pushed = dummy.transform.position.z - 30f;
            Kit.Destroy(dummy);
            // Stamina is reset to 50 before 50 frames (1 s) of running forward.
            player.m_stamina = 50f;
            ZInput.SetButton("Run", true);
            Kit.Hold("Forward", 50);
            ZInput.SetButton("Run", false);
            results.Add(new[] { drawn, 50f - player.GetStamina(), pushed, flight });
        }
        // Draw stamina −5.5 %, run stamina −2.75 %, +10 push on the hit, arrows 7.25 % faster.
        Assert.Equal(results[0][0] * 0.945f, results[1][0], 2);
        Assert.Equal(results[0][1] * 0.9725f, results[1][1], 2);
        Assert.Equal(0f, results[0][2]);
        Assert.True(results[1][2] > 0.05f);
        Assert.True(results[1][3] < results[0][3]);
    }
}
