/*
 * Runs the shared talent machinery inside the live game host and checks what every minor depends
 * on. Learned minors raise health, stamina, eitr, carry weight and armor until a console reset.
 * Damage minors scale only their own damage type, and attack speed changes the animator only
 * during a swing. The passives status effect comes back after removal, each patched game method
 * has one dispatcher class, bonus damage text has its own look and range, and hand VFX follows a
 * ZDO flag. All tests share the "Game" collection, so they run one after another on one world and
 * each one starts from World.NewPlayer.
 */
using System.Linq;
using Core;
using Example;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;
using Xunit;

namespace TalentTree.Tests;

/// <summary>What every sector's minors rest on: the passives carrier, DamagePot, AttackSpeedPot, the dispatchers, damage text and hand VFX.</summary>
[Collection("Game")]
public class SharedEffectsTests
{
    /// <summary>The first registered talent whose effect is this minor's.</summary>
    private static string MinorId(MinorType type) => TalentRegistry.All.First(d => d.Effects.Contains(type.Effect)).Id;

    /// <summary>One swing of the equipped weapon at the target; the health it took.</summary>
    private static float Swing(Player player, Character target)
    {
        // Health is read first so the result is only what this swing took; the target must have
        // enough health to survive every swing the caller makes.
        float before = target.GetHealth();
        // Refilling stamina keeps StartAttack from refusing after earlier swings, and the assert
        // turns a refused attack into a failure instead of a reading of zero damage.
        player.m_stamina = player.m_maxStamina;
        Assert.True(player.StartAttack(null, false));
        // Sixty frames let the attack reach its hit and finish, so the next call starts a fresh
        // attack rather than a follow-up.
        GameHost.Frames(60);
        return before - target.GetHealth();
    }

    [Fact]
    public void MinorsRaiseTheGameFiguresUntilTheTalentsAreReset()
    {
        Player player = World.NewPlayer();
        // The food values and the 100-armor chest are chosen so the baseline below comes out as
        // round figures, which makes each minor's percentage easy to read.
        var stew = new ItemDrop.ItemData();
        stew.m_shared.m_name = "Stew";
        stew.m_shared.m_food = 75f;
        stew.m_shared.m_foodStamina = 50f;
        stew.m_shared.m_foodEitr = 40f;
        Assert.True(player.ConsumeItem(null, stew));
        CultistTests.Equip(player, ItemDrop.ItemData.ItemType.Chest, s => s.m_armor = 100f);
        // Two frames let food and equipment feed into the max values before the baseline is read.
        GameHost.Frames(2);
        float health = player.GetMaxHealth(), stamina = player.GetMaxStamina(), eitr = player.GetMaxEitr();
        float carry = player.GetMaxCarryWeight(), armor = player.GetBodyArmor();
        Assert.Equal((100f, 100f, 40f, 300f, 100f), (health, stamina, eitr, carry, armor));

        World.Learn(MinorId(MinorEffects.Hp), MinorId(MinorEffects.Stamina), MinorId(MinorEffects.Eitr),
            MinorId(MinorEffects.CarryWeight), MinorId(MinorEffects.Armor));

        // 100 × 1.0075 = 100.75, so the health, stamina and armor minors each add 0.75 %, while
        // eitr goes from 40 to 42 and carry weight from 300 to 302.
        Assert.Equal(100.75f, player.GetMaxHealth(), 3);
        Assert.Equal(100.75f, player.GetMaxStamina(), 3);
        Assert.Equal(42f, player.GetMaxEitr(), 3);
        Assert.Equal(302f, player.GetMaxCarryWeight(), 3);
        Assert.Equal(100.75f, player.GetBodyArmor(), 3);

        // After the console reset every figure must equal the captured baseline, so the minors
        // leave nothing behind on the player.
        GameHost.Type("talent_resetall");
        Assert.Equal((health, stamina, eitr, carry, armor),
            (player.GetMaxHealth(), player.GetMaxStamina(), player.GetMaxEitr(), player.GetMaxCarryWeight(), player.GetBodyArmor()));
    }

    [Fact]
    public void DamageMinorsScaleTheirOwnSliceOnceAndAttackSpeedRaisesTheSwing()
    {
        Player player = World.NewPlayer();
        // With 5000 health the creature survives every swing in this test, so each swing's loss
        // can be measured.
        Character target = CultistTests.Creature(new Vector3(0f, 0f, 1f), 5000f);
        // At the top the skill no longer rises between swings, so each swing rolls the same.
        player.GetSkills().SetSkillLevel(Skills.SkillType.Swords, 100f);
        var sword = CultistTests.Equip(player, ItemDrop.ItemData.ItemType.OneHandedWeapon, s => s.m_damages.m_slash = 50f);
        var frostSword = new ItemDrop.ItemData();
        frostSword.m_shared.m_itemType = ItemDrop.ItemData.ItemType.OneHandedWeapon;
        // Zero attack force means the frost swings do not push the target away, so every later
        // swing lands the same way.
        frostSword.m_shared.m_attackForce = 0f;
        frostSword.m_shared.m_damages.m_frost = 50f;
        float slash = Swing(player, target);
        player.EquipItem(frostSword);
        float frost = Swing(player, target);

        World.Learn(MinorId(MinorEffects.PhysDamage));
        // The physical minor leaves a pure frost weapon unchanged, showing it touches only the
        // physical part of the hit.
        Assert.Equal(frost, Swing(player, target), 3);
        player.EquipItem(sword);
        // Slash is scaled by 1.0075 exactly once; applying it twice would give slash × 1.0075².
        Assert.Equal(slash * 1.0075f, Swing(player, target), 3);

        World.Learn(MinorId(MinorEffects.ElementalDamage), MinorId(MinorEffects.AttackSpeed));
        player.EquipItem(frostSword);
        float health = target.GetHealth();
        Assert.True(player.StartAttack(null, false));
        GameHost.Frames(3);
        // Three frames into the attack the animator runs at 1.004; after the swing it must fall
        // back to 1.
        Assert.Equal(1.004f, player.m_animator.speed, 4);
        GameHost.Frames(57);
        Assert.Equal(frost * 1.0075f, health - target.GetHealth(), 3);
        Assert.Equal(1f, player.m_animator.speed);
        // The creature is destroyed so it does not stay in the shared world for later tests.
        Object.Destroy(target.gameObject);
    }

    [Fact]
    public void PassivesCarrierIsOnAfterSpawnAndComesBackOnTheTwoSecondHeartbeat()
    {
        Player player = World.NewPlayer();
        // Status effects are looked up by the stable hash of their name, not by the name string.
        int carrier = SE_TalentPassives.EffectName.GetStableHashCode();
        Assert.True(player.GetSEMan().HaveStatusEffect(carrier));
        World.Learn(MinorId(MinorEffects.CarryWeight));

        player.GetSEMan().RemoveStatusEffect(carrier);
        // As soon as the carrier is removed, carry weight drops back to 300, which shows the bonus
        // lives in that status effect.
        Assert.Equal(300f, player.GetMaxCarryWeight());
        // 110 frames cover at least one heartbeat, which puts the carrier back and restores 302.
        GameHost.Frames(110);
        Assert.True(player.GetSEMan().HaveStatusEffect(carrier));
        Assert.Equal(302f, player.GetMaxCarryWeight());
    }

    [Fact]
    public void EachGameEventHasOneDispatcher()
    {
        var methods = new[]
        {
            AccessTools.Method(typeof(Character), "Damage"), AccessTools.Method(typeof(Character), "ApplyDamage"),
            AccessTools.Method(typeof(SEMan), "OnDamaged"), AccessTools.Method(typeof(Character), "OnDeath"),
            AccessTools.Method(typeof(Character), "Heal"), AccessTools.Method(typeof(Humanoid), "BlockAttack"),
            AccessTools.Method(typeof(Player), "Update"), AccessTools.Method(typeof(Player), "GetTotalFoodValue"),
        };
        foreach (var method in methods)
        {
            HarmonyLib.Patches info = Harmony.GetPatchInfo(method);
            // A patch counts as a dispatcher when its declaring class sits in the "Patches"
            // namespace; patches from other namespaces are ignored.
            bool Dispatcher(Patch p) => p.PatchMethod.DeclaringType.Namespace == "Patches";
            // Every dispatcher patch on a method must come from one class.
            Assert.Single(info.Prefixes.Concat(info.Postfixes).Where(Dispatcher).Select(p => p.PatchMethod.DeclaringType).Distinct());
            // At most one dispatcher prefix and exactly one postfix per method; the method name is
            // the failure message, so it shows which hook broke.
            Assert.True(info.Prefixes.Count(Dispatcher) <= 1 && info.Postfixes.Count(Dispatcher) == 1, method.Name);
        }
    }

    [Fact]
    public void BonusTextIsWarmGoldLargerAndLonger_AndDamageTextReaches100m()
    {
        World.NewPlayer();
        DamageText text = DamageText.instance;
        Vector3 eye = GameCamera.instance.transform.position;
        int before = text.m_worldTexts.Count;

        DamageTextHelper.ShowBonusPercent(eye + Vector3.forward * 5f, 1.004f);
        // A 1.004 bonus (0.4 %) adds no text at all.
        Assert.Equal(before, text.m_worldTexts.Count);
        DamageTextHelper.ShowBonusPercent(eye + Vector3.forward * 5f, 1.25f);
        // The newest world text is the last entry of the list.
        DamageText.WorldTextInstance bonus = text.m_worldTexts.Last();
        Assert.Equal("+25%", bonus.m_textField.text);
        Assert.Equal(new Color(0.96f, 0.82f, 0.42f, 1f), bonus.m_textField.color);
        // The bonus font is 1.15 times the large font size, and it stays on screen for 0.9 s.
        Assert.Equal(text.m_largeFontSize * 1.15f, bonus.m_textField.fontSize, 3);
        Assert.Equal(0.9f, bonus.m_duration);

        text.ShowText(DamageText.TextType.Normal, eye + Vector3.forward * 80f, 12f);
        // Normal damage text at 80 m keeps the usual duration.
        Assert.Equal(text.m_textDuration, text.m_worldTexts.Last().m_duration);
        Assert.Equal(before + 2, text.m_worldTexts.Count);
        text.ShowText(DamageText.TextType.Normal, eye + Vector3.forward * 120f, 12f);
        // At 120 m, beyond 100 m, no text is added, so the count stays at before + 2.
        Assert.Equal(before + 2, text.m_worldTexts.Count);
    }

    [Fact]
    public void HandVfxFollowsTheZdoFlag()
    {
        Player player = World.NewPlayer();
        // The VFX is parented under the left-hand transform, so its child count is what the test
        // watches.
        Transform hand = player.GetComponent<VisEquipment>().m_leftHand;
        Assert.Equal(0, hand.childCount);

        TalentHandVfx.SetActive(player, "hunter_staggering_shot_vfx_active", true);
        // Two frames give the player's update time to read the flag and spawn or remove the
        // effect.
        GameHost.Frames(2);
        Assert.Equal(1, hand.childCount);
        // The spawned object's name starts with the prefab name, so StartsWith is used instead of
        // an exact match.
        Assert.StartsWith("vfx_hunter_staggering_shot", hand.GetChild(0).name);

        TalentHandVfx.SetActive(player, "hunter_staggering_shot_vfx_active", false);
        GameHost.Frames(2);
        Assert.Equal(0, hand.childCount);
    }
}
