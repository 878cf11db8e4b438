/*
 * Plays the Warcaller talents against creatures, allies and items built on the spot. The static
 * constructor registers a hidden fx_radiation_hit prefab whose component counts its copies, so
 * chain-lightning arcs can be counted. Item builds polearm-skill gear with a 360° attack angle and
 * no push, so one swing hits every creature in reach and leaves it in place. Spawn and Ally create
 * creatures and players owned by another peer, Fighter adds food for a 200 max-health player,
 * Swing runs one full attack at skill 0, and Remove destroys objects and waits a frame.
 */
using System.Linq;
using Example;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

namespace TalentTree.Tests;

/// <summary>The Warcaller talents, learned through the console and played out in the stand-in game.</summary>
[Collection("Game")]
public class WarcallerTests
{
    /// <summary>Counts the game's lightning hit effect where a chain-lightning arc lands.</summary>
    private sealed class ArcHit : MonoBehaviour
    {
        /// <summary>
        /// The count is static and never reset, so tests compare it against the value read before
        /// acting.
        /// </summary>
        public static int Count;
        /// <summary>
        /// Awake runs for each active copy, so every arc effect spawned in the world adds one.
        /// </summary>
        public void Awake() => Count++;
    }

    static WarcallerTests()
    {
        var holder = new GameObject("prefabs");
        // Under an inactive holder the prefab never wakes, so only the spawned copies are counted.
        holder.SetActive(false);
        var arcHit = new GameObject("fx_radiation_hit");
        arcHit.transform.SetParent(holder.transform, false);
        arcHit.AddComponent<ArcHit>();
        // Registering it in ZNetScene's prefab list lets talent code find it by name.
        ZNetScene.instance.m_prefabs.Add(arcHit);
    }

    private static ItemDrop.ItemData Item(ItemType type, float slash = 30f)
    {
        var item = new ItemDrop.ItemData();
        item.m_shared.m_itemType = type;
        // Swing sets Polearms to 0 before each attack, so these items hit the same every time.
        item.m_shared.m_skillType = Skills.SkillType.Polearms;
        item.m_shared.m_damages.m_slash = slash;
        item.m_shared.m_attackForce = 0f;
        // A 360° angle lets a swing hit creatures on every side, not only straight ahead.
        item.m_shared.m_attack.m_attackAngle = 360f;
        return item;
    }

    private static T Spawn<T>(Vector3 position, float health = 1000f) where T : Character
    {
        var go = new GameObject("creature");
        go.transform.position = position;
        // The ZNetView is added before the character so the character finds it when it is added.
        go.AddComponent<ZNetView>();
        var creature = go.AddComponent<T>();
        creature.m_health = health;
        // One frame lets the new creature finish starting up before use.
        GameHost.Frames(1);
        return creature;
    }

    /// <summary>Another peer's player: its object here is owned, and run, by that peer.</summary>
    private static Player Ally(Vector3 position)
    {
        var go = new GameObject("ally");
        go.transform.position = position;
        // Owner 2 is not the local peer, so this player's object is run by someone else.
        go.AddComponent<ZNetView>().GetZDO().m_owner = 2L;
        return go.AddComponent<Player>();
    }

    private static Player Fighter()
    {
        Player player = World.NewPlayer();
        // The long food time keeps the 175 health and 150 stamina food active for the whole test.
        player.m_foods.Add(new Player.Food { m_time = 10000f, m_health = 175f, m_stamina = 150f });
        GameHost.Frames(1);
        // Health is set after a frame so it fills the max that already counts the food.
        player.SetHealth(player.GetMaxHealth());
        return player;
    }

    /// <summary>One swing of the player's weapon at skill 0, run to its end.</summary>
    private static void Swing(Player player)
    {
        player.AddStamina(999f);
        player.GetSkills().SetSkillLevel(Skills.SkillType.Polearms, 0f);
        // Attack is pressed for one frame and released, then the loop waits until the attack is
        // over.
        ZInput.SetButton("Attack", true);
        GameHost.Frames(1);
        ZInput.SetButton("Attack", false);
        GameHost.Frames(1);
        while (player.InAttack()) GameHost.Frames(1);
    }

    private static float LossOf(Character target, System.Action action)
    {
        float before = target.GetHealth();
        action();
        return before - target.GetHealth();
    }

    private static void Remove(params Component[] things)
    {
        foreach (Component thing in things) Object.Destroy(thing.gameObject);
        // Destroy takes effect at the end of the frame, so waiting one frame makes the objects
        // really gone.
        GameHost.Frames(1);
    }

    private static StatusEffect Effect(Character character, string name) =>
        character.GetSEMan().GetStatusEffect(name.GetStableHashCode());

    [Fact]
    public void LearnedKeystonesAndMinorChangeHealthArmorAndTheDamageTaken()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.TwoHandedWeapon));
        var creature = Spawn<Humanoid>(new Vector3(0f, 0f, 1.2f));
        creature.EquipItem(Item(ItemType.OneHandedWeapon, 10f));
        // The biome is saved and set to Black Forest so the creature gets that biome's armor, and
        // it is set back at the end.
        Heightmap.Biome biome = Heightmap.s_biome;
        Heightmap.s_biome = Heightmap.Biome.BlackForest;
        // The timer is pushed far back so the player's health does not regenerate between
        // measurements.
        player.m_healthRegenTimer = -1000f;
        float Swung() => LossOf(creature, () => Swing(player));
        // 45 frames give the creature's attack time to land.
        float Taken() => LossOf(player, () => { creature.StartAttack(player, false); GameHost.Frames(45); });

        float plainHit = Swung(), plainTaken = Taken();
        // A second plain swing must equal the first, so the baseline is repeatable.
        Assert.Equal(plainHit, Swung(), 2);

        World.Learn("warcaller.n_4286");
        // 200 × 1.0075 = 201.5: the minor adds 0.75 % to the fighter's 200 health.
        Assert.Equal(201.5f, player.GetMaxHealth(), 2);
        // Chain lightning shocks the creature: its armor lets 30 % less of the next hit through.
        World.Learn("warcaller.chain_lightning");
        // The first swing applies the shock, and the second is the measured one.
        Swung();
        // plainHit / 0.91 is the hit before 9 % armor; with the shock only 9 % × 0.7 = 6.3 % is
        // turned.
        Assert.Equal(plainHit / 0.91f * (1f - 0.09f * 0.7f), Swung(), 2);
        // Demoralize: the creature's own hits do 10 % less for 12 s.
        World.Learn("warcaller.demoralize");
        Swung();
        Assert.Equal(plainTaken * 0.9f, Taken(), 2);
        // 600 frames outlast Demoralize, so the creature's hits are back to full.
        GameHost.Frames(600);
        Assert.Equal(plainTaken, Taken(), 2);

        Heightmap.s_biome = biome;
        Remove(creature);
    }

    [Fact]
    public void ChainLightningLinksTheSwingsTargetsAndStormLordDetonatesAtEightStacks()
    {
        Player player = Fighter();
        player.EquipItem(Item(ItemType.TwoHandedWeapon));
        var left = Spawn<Character>(new Vector3(-0.5f, 0f, 1.2f));
        var right = Spawn<Character>(new Vector3(0.5f, 0f, 1.2f));
        // The creature 8 m away stays out of the swing's reach.
        var apart = Spawn<Character>(new Vector3(0f, 0f, 8f));
        World.Learn("warcaller.chain_lightning", "warcaller.storm_lord");

        int arcs = ArcHit.Count;
        // One swing hits left and right and draws one arc between them.
        float first = LossOf(right, () => Swing(player));
        Assert.Equal(arcs + 1, ArcHit.Count);
        // The swing that hit two creatures gave two stacks; three more such swings reach 2 + 3 × 2
        // = 8 and show "MAX".
        Assert.Equal("2/8", Effect(player, "TT_Warcaller_StormLord_Overcharge").GetIconText());
        for (int i = 0; i < 3; i++) Swing(player);
        Assert.Equal("MAX", Effect(player, "TT_Warcaller_StormLord_Overcharge").GetIconText());
        Assert.True(player.m_nview.GetZDO().GetBool("warcaller_storm_lord_vfx_active"));

        // The next swing spends the charge: 0.5 s later every shocked creature takes 20 % of the
        // player's max health as lightning, and the swing draws no arc.
        Assert.Equal(first + 40f, LossOf(right, () => Swing(player)), 1);
        Assert.Equal(apart.GetMaxHealth(), apart.GetHealth());
        // Four arcs from the four charging swings, none from the detonating one.
        Assert.Equal(arcs + 4, ArcHit.Count);
        Assert.Null(Effect(player, "TT_Warcaller_StormLord_Overcharge"));
        Assert.False(player.m_nview.GetZDO().GetBool("warcaller_storm_lord_vfx_active"));

        // A combo weapon's opening strike shocks too; its continued strike does not.
        ItemDrop.ItemData combo = Item(ItemType.TwoHandedWeapon);
        // Three chain levels make this a combo weapon, so repeated swings go through its strike
        // chain.
        combo.m_shared.m_attack.m_attackChainLevels = 3;
        player.EquipItem(combo);
        var fresh = Spawn<Character>(new Vector3(0f, 0f, 1.2f));
        Swing(player);
        Assert.NotNull(Effect(fresh, "TT_Warcaller_ChainLightning"));
        // The shock is removed so the next strike shows whether it applies one again.
        fresh.GetSEMan().RemoveStatusEffect("TT_Warcaller_ChainLightning".GetStableHashCode());
        Swing(player);
        Assert.Null(Effect(fresh, "TT_Warcaller_ChainLightning"));
        Remove(left, right, apart, fresh);
    }

    [Fact]
    public void WarbandAndBattleMarchBuffThePlayersAroundAndBannerBearerAmplifiesThem()
    {
        Player player = Fighter();
        ItemDrop.ItemData chest = Item(ItemType.Chest);
        chest.m_shared.m_armor = 40f;
        player.EquipItem(chest);
        // The near ally stands 3 m away and the far one 40 m away.
        Player near = Ally(new Vector3(3f, 0f, 0f)), far = Ally(new Vector3(40f, 0f, 0f));
        float Regen()
        {
            // Regen empties stamina and resets the regen timer, then returns what came back in 50
            // frames.
            player.m_stamina = 0f;
            player.m_staminaRegenTimer = 0f;
            GameHost.Frames(50);
            return player.GetStamina();
        }
        float Speed()
        {
            // Speed holds Forward for two frames and reads the current velocity.
            ZInput.SetButton("Forward", true);
            GameHost.Frames(2);
            ZInput.SetButton("Forward", false);
            return player.m_currentVel.magnitude;
        }
        float plainRegen = Regen(), plainSpeed = Speed();

        World.Learn("warcaller.warband", "warcaller.battle_march");
        // Five frames let the auras reach the allies.
        GameHost.Frames(5);
        Assert.Equal(plainRegen * 1.1f, Regen(), 1);
        Assert.NotNull(Effect(near, "TT_Warcaller_Warband"));
        Assert.Null(Effect(far, "TT_Warcaller_Warband"));
        // Allies count up to three.
        Player[] crowd = { Ally(new Vector3(0f, 0f, 3f)), Ally(new Vector3(0f, 0f, -3f)), Ally(new Vector3(-3f, 0f, 0f)) };
        GameHost.Frames(100);
        Assert.Equal(plainRegen * 1.2f, Regen(), 1);
        // The crowd is removed before the speed check.
        Remove(crowd);
        Assert.Equal(plainSpeed * 1.1f, Speed(), 2);
        Assert.NotNull(Effect(near, "TT_Warcaller_MarchBuff"));
        Assert.Null(Effect(far, "TT_Warcaller_MarchBuff"));

        // A shield with an empty right hand raises armor by half and the march by half again.
        World.Learn("warcaller.banner_bearer");
        player.EquipItem(Item(ItemType.Shield));
        // 110 frames give the buffs time to refresh after the equipment change.
        GameHost.Frames(110);
        // 40 × 1.5 = 60 armor, and the march bonus goes from 10 % to 15 %.
        Assert.Equal(60f, player.GetBodyArmor(), 2);
        Assert.Equal(plainSpeed * 1.15f, Speed(), 2);
        // A one-handed weapon fills the right hand, so armor and speed drop back.
        player.EquipItem(Item(ItemType.OneHandedWeapon));
        GameHost.Frames(110);
        Assert.Equal(40f, player.GetBodyArmor(), 2);
        Assert.Equal(plainSpeed * 1.1f, Speed(), 2);
        Remove(near, far);
    }

    [Fact]
    public void FrostEmperorSlowsEnemiesInReachAndLifelineHealsTheMostWounded()
    {
        Player player = Fighter();
        var close = Spawn<Character>(new Vector3(0f, 0f, 5f));
        var distant = Spawn<Character>(new Vector3(0f, 0f, 20f));
        Player hurt = Ally(new Vector3(3f, 0f, 0f));
        // 15 health puts the ally at 60 %; 80 of 200 puts the fighter at 40 %, the lowest below 70
        // %.
        hurt.SetHealth(15f);
        player.m_healthRegenTimer = -100f;
        player.SetHealth(80f);

        World.Learn("warcaller.frost_emperor", "warcaller.lifeline");
        GameHost.Frames(5);
        // Movement is set, then one frame lets the velocity show the slow.
        close.SetMoveDir(Vector3.forward);
        distant.SetMoveDir(Vector3.forward);
        GameHost.Frames(1);
        // The creature at 5 m moves at 75 % speed; the one at 20 m is outside the aura and moves
        // at full speed.
        Assert.Equal(close.m_speed * 0.75f, close.m_currentVel.magnitude, 2);
        Assert.Equal(distant.m_speed, distant.m_currentVel.magnitude, 2);
        Assert.NotNull(Effect(player, "TT_Warcaller_FrostEmperor_Aura"));

        // Lifeline goes to the lowest below 70 % (the player at 40 %, not the ally at 60 %), is not
        // restarted while it runs, and heals 10 % of the max health over 10 s.
        Assert.NotNull(Effect(player, "TT_Warcaller_Lifeline"));
        GameHost.Frames(160);
        Assert.Null(Effect(hurt, "TT_Warcaller_Lifeline"));
        // After 160 frames, 6 to 7 s of the 10 s heal are left, so it was not restarted.
        Assert.InRange(Effect(player, "TT_Warcaller_Lifeline").GetRemaningTime(), 6f, 7f);
        GameHost.Frames(350);
        // 80 + 10 % of 200 = 100.
        Assert.Equal(100f, player.GetHealth(), 0);
        Remove(close, distant, hurt);
    }

    [Fact]
    public void DivineFavorCutsTheCooldownAndHoldingTheKeyCyclesUnlockedPowers()
    {
        Player player = Fighter();
        player.AddUniqueKey("GP_Eikthyr");
        player.AddUniqueKey("GP_Moder");
        // Two powers are unlocked and Eikthyr's is selected first.
        player.SetGuardianPower("GP_Eikthyr");
        World.Learn("warcaller.divine_favor");
        void Press(int frames)
        {
            ZInput.SetButton("GP", true);
            GameHost.Frames(frames);
            ZInput.SetButton("GP", false);
            GameHost.Frames(2);
        }

        // A 50-frame hold switches to the next unlocked power, shows its name in the centre and
        // starts no cooldown.
        Press(50);
        Assert.Equal("GP_Moder", player.GetGuardianPowerName());
        Assert.Equal((MessageHud.MessageType.Center, "[se_gp_moder]"), MessageHud.instance.m_shown.Last());
        Assert.Equal(0f, player.m_guardianPowerCooldown);

        // A short press uses the power, which applies GP_Moder and sets the cooldown to 900.
        Press(5);
        Assert.Equal(900f, player.m_guardianPowerCooldown, 0);
        Assert.NotNull(Effect(player, "GP_Moder"));
    }

    [Fact]
    public void SeafarerSpeedsOnlyTheOwnShipAndTurnsWetIntoSeaborn()
    {
        Player player = Fighter();
        World.Learn("warcaller.seafarer");
        var ship = new GameObject("ship").AddComponent<Ship>();
        Assert.Equal(5f, ship.GetSailForce(1f, 0.02f).magnitude, 2);
        ship.m_players.Add(player);
        // With the player aboard, the sail force goes from 5 to 7.5, a 50 % rise; without the
        // player it stays at 5.
        Assert.Equal(7.5f, ship.GetSailForce(1f, 0.02f).magnitude, 2);

        player.GetSEMan().AddStatusEffect(SEMan.s_statusEffectWet, true);
        // Wet is turned away and Seaborn applies in its place, with a 0.1 speed modifier.
        Assert.Null(Effect(player, "Wet"));
        Assert.Equal(0.1f, ((SE_Stats)Effect(player, "TT_Warcaller_SeafarerSeaborn")).m_speedModifier, 3);
        Remove(ship);
    }

    [Fact]
    public void NecromancerRaisesAFallenCreatureAsAFollowerForThirtySeconds()
    {
        Player player = Fighter();
        var holder = new GameObject("prefabs");
        // Under an inactive holder the Greyling prefab does not wake; registered in ZNetScene, it
        // can be found by name.
        holder.SetActive(false);
        var prefab = new GameObject("Greyling");
        prefab.transform.SetParent(holder.transform, false);
        prefab.AddComponent<ZNetView>();
        prefab.AddComponent<Character>();
        prefab.AddComponent<MonsterAI>();
        ZNetScene.instance.m_prefabs.Add(prefab);
        World.Learn("warcaller.necromancer");
        // The raise chance is stored on the player's ZDO.
        Assert.Equal(0.2f, player.m_nview.GetZDO().GetFloat("warcaller_necromancer_chance", 0f), 3);

        // A fixed seed makes the 20 % rolls repeatable; up to 30 kills are tried until a raise
        // happens.
        Random.InitState(11);
        Character raised = null;
        for (int i = 0; i < 30 && raised == null; i++)
        {
            var victim = Object.Instantiate(prefab, new Vector3(0f, 0f, 3f), Quaternion.identity).GetComponent<Character>();
            GameHost.Frames(1);
            var hit = new HitData();
            hit.m_damage.m_damage = 9999f;
            hit.SetAttacker(player);
            victim.Damage(hit);
            GameHost.Frames(1);
            // The raised creature is found as the only tamed character.
            raised = Character.GetAllCharacters().FirstOrDefault(c => c != null && c.IsTamed());
        }
        // The random generator is seeded again so later tests do not repeat this sequence.
        Random.InitState(System.Environment.TickCount);
        ZNetScene.instance.m_prefabs.Remove(prefab);

        Assert.NotNull(raised);
        Assert.Equal(player.gameObject, raised.GetComponent<MonsterAI>().GetFollowTarget());
        GameHost.Frames(1550);
        // 1550 frames outlast the 30 s, and Unity's equality shows the follower was destroyed.
        Assert.True(raised == null);
    }

    [Fact]
    public void MidsSpeedUpRidingCutElementalDamageAndRaiseRegenAndCarryWeight()
    {
        Player player = Fighter();
        var mount = Spawn<Character>(new Vector3(5f, 0f, 0f));
        var saddle = mount.gameObject.AddComponent<Sadle>();
        float Riding()
        {
            // Steering the saddle forward once updates its speed, which is returned.
            saddle.ApplyControlls(Vector3.forward, Vector3.forward, false, false, false);
            return saddle.m_speed;
        }
        float Regen()
        {
            player.m_stamina = 0f;
            player.m_staminaRegenTimer = 0f;
            GameHost.Frames(50);
            return player.GetStamina();
        }
        float Frost() => LossOf(player, () =>
        {
            var hit = new HitData();
            hit.m_damage.m_frost = 40f;
            player.Damage(hit);
        });
        float riding = Riding(), regen = Regen(), frost = Frost(), carry = player.GetMaxCarryWeight();

        World.Learn("warcaller.n_4291", "warcaller.n_4409", "warcaller.n_4292", "warcaller.n_4321");
        // The four mids add 1.25 % riding speed, 2 % stamina regen, 1.75 % less frost damage and 6
        // carry weight.
        Assert.Equal(riding * 1.0125f, Riding(), 3);
        Assert.Equal(regen * 1.02f, Regen(), 2);
        Assert.Equal(frost * (1f - 0.0175f), Frost(), 3);
        Assert.Equal(carry + 6f, player.GetMaxCarryWeight(), 2);
        Remove(mount);
    }

    [Fact]
    public void BannerBearerTakesATorchBesideTheShieldForABanner()
    {
        Player player = Fighter();
        World.Learn("warcaller.banner_bearer");
        ItemDrop.ItemData shield = Item(ItemType.Shield), torch = Item(ItemType.Torch);
        player.EquipItem(shield);
        // The torch goes in the right hand beside the shield, and the banner buff still applies.
        player.EquipItem(torch);
        GameHost.Frames(110);
        Assert.Equal(shield, player.GetLeftItem());
        Assert.Equal(torch, player.GetRightItem());
        Assert.NotNull(Effect(player, "TT_Warcaller_BannerBearer_Buff"));
    }
}
