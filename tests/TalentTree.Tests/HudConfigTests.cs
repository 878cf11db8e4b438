/*
 * Drives the running game through GameHost to check the plug-in's player-facing settings end to
 * end. It covers the written config file and its defaults, talent key bindings on keyboard and
 * gamepad, and the status-effect icons and armor strips on creature bars. It also covers the
 * player's own bar width and status row, buff and debuff particles, and the peer version check.
 * Settings are changed only through With, which restores each entry even when an assertion throws,
 * so other tests in the shared "Game" collection start from defaults. Input is simulated as a
 * press and release across frames, and results are read from the HUD's message list, UI objects
 * and ZDO values.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using Example;
using Integration;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

namespace TalentTree.Tests;

/// <summary>The plug-in's config file, key bindings, what it shows around the game's HUD, and its version check.</summary>
[Collection("Game")]
public sealed class HudConfigTests
{
    /// <summary>
    /// Searches the whole subtree, inactive objects included, and returns the first transform with
    /// exactly that name, or null when none matches. Callers cast or dereference the result
    /// directly, so a missing name fails the test with an exception.
    /// </summary>
    private static Transform Find(Transform root, string name) =>
        root.GetComponentsInChildren<Transform>(true).FirstOrDefault(t => t.name == name);

    /// <summary>Sets a config entry for the action, as a player editing the config would, and puts it back after.</summary>
    private static void With<T>(ConfigEntry<T> entry, T value, Action action)
    {
        // The old value is captured before the new one is written so the finally block can put it
        // back even when the action's assertion throws.
        T before = entry.Value;
        entry.Value = value;
        try { action(); }
        finally { entry.Value = before; }
    }

    [Fact]
    public void TheConfigFileHoldsEveryEntryWithItsDefaultAndIsReadBack()
    {
        // Maps "Section.Key" to the default text expected in the file, for example
        // "HealthBar.CreatureArmorBarHeight" to "3".
        var expected = new Dictionary<string, string>
        {
            ["Debug.LogArmorMitigation"] = "false",
            ["HUD.ShowTalentStatusEffects"] = "true",
            ["VisualEffects.ShowHandEffects"] = "true",
            ["VisualEffects.ShowBuffEffects"] = "true",
            ["VisualEffects.ShowDebuffEffects"] = "true",
            ["HealthBar.ShowStatusEffectsOnPlayers"] = "true",
            ["HealthBar.ShowStatusEffectsOnCreatures"] = "true",
            ["HealthBar.ShowStatusEffectsOnBosses"] = "true",
            ["HealthBar.ShowCreatureArmorBar"] = "true",
            ["HealthBar.CreatureArmorBarHeight"] = "3",
            ["HealthBar.CreatureArmorBarOffsetY"] = "1",
            ["HealthBar.PlayerBarPixelsPer25Health"] = "32",
        };
        // The unprefixed row is for ordinary creatures, and Player and Boss get their own keys.
        // All three share Y offset 45, so the "Boss" row yields
        // HealthBar.BossStatusEffectIconScale = 0.4 and HealthBar.BossStatusEffectIconOffsetY =
        // 45.
        foreach ((string prefix, string scale, string spacing, string x) in new[]
                 { ("", "0.25", "18", "-75"), ("Player", "0.25", "18", "-75"), ("Boss", "0.4", "30", "-65") })
        {
            expected[$"HealthBar.{prefix}StatusEffectIconScale"] = scale;
            expected[$"HealthBar.{prefix}StatusEffectIconSpacing"] = spacing;
            expected[$"HealthBar.{prefix}StatusEffectIconOffsetX"] = x;
            expected[$"HealthBar.{prefix}StatusEffectIconOffsetY"] = "45";
        }
        // Each talent key has three entries: the keyboard key, the gamepad button, and whether
        // that button needs the block button held. For example, HunterExplosiveShotToggle gives G,
        // HideWeapon and true.
        foreach ((string name, string key, string pad, string withBlock) in new[]
                 {
                     ("HunterHawkEyeToggle", "Q", "SecondaryAttack", "false"), ("HunterExplosiveShotToggle", "G", "HideWeapon", "true"),
                     ("BulwarkWardenActivate", "Q", "HideWeapon", "true"), ("HunterQuickshotRelease", "LeftShift", "Run", "false"),
                     ("ValkyrieEvasionToggle", "H", "HideWeapon", "true"), ("CultistBlink", "LeftShift", "Run", "true"),
                 })
        {
            expected[$"Keybinds.{name}"] = key;
            expected[$"Keybinds.{name}Controller"] = pad;
            expected[$"Keybinds.{name}ControllerWithBlock"] = withBlock;
        }

        // Each entry: its description, its default, then the value.
        string path = GameHost.Plugin.Config.ConfigFilePath;
        // The config file, taken relative to the working directory, must sit at
        // BepInEx/config/M2Valheim.TalentTree.cfg.
        Assert.Equal(Path.Combine("BepInEx", "config", "M2Valheim.TalentTree.cfg"), Path.GetRelativePath(Directory.GetCurrentDirectory(), path));
        var written = new Dictionary<string, string>();
        // The parser carries the latest section header, description and default forward until a
        // setting line consumes them.
        string section = null, defaultValue = null, description = null;
        foreach (string line in File.ReadAllLines(path))
        {
            // Section headers set the key prefix, "## " lines are descriptions, and the text after
            // the 17-character "# Default value: " prefix is the default.
            if (line.StartsWith("[")) section = line.Trim('[', ']');
            else if (line.StartsWith("## ")) description = line;
            else if (line.StartsWith("# Default value: ")) defaultValue = line.Substring(17);
            else if (line.Contains(" = ") && section != null)
            {
                // Because the description is cleared after each entry, this assertion requires
                // every setting to have its own description line, and it reports the offending
                // key.
                string key = section + "." + line.Substring(0, line.IndexOf(" = "));
                Assert.False(description == null, key);
                // The stored value is the default line, not the text after " = ", so the
                // comparison checks defaults even if the file's current values were edited.
                written[key] = defaultValue;
                description = null;
            }
        }
        // Sorting both sides makes the comparison independent of file order while still failing on
        // any missing, extra or differing key.
        Assert.Equal(expected.OrderBy(p => p.Key), written.OrderBy(p => p.Key));

        // The next start reads what the file holds.
        string copy = Path.Combine(Path.GetTempPath(), "TalentTree-" + Guid.NewGuid() + ".cfg");
        // Writes a copy under a unique temp name with one binding changed from G to K, leaving the
        // real file untouched.
        File.WriteAllText(copy, File.ReadAllText(path).Replace("HunterExplosiveShotToggle = G", "HunterExplosiveShotToggle = K"));
        try
        {
            // Registering against the copy rebinds the shared KeyBindings entries. The finally
            // block re-registers the plug-in's own config and deletes the copy, and the final
            // assertion confirms G is bound again.
            KeyBindings.Register(new ConfigFile(copy, false));
            Assert.Equal(KeyCode.K, KeyBindings.HunterExplosiveShotToggle.Keyboard.Value);
        }
        finally
        {
            KeyBindings.Register(GameHost.Plugin.Config);
            File.Delete(copy);
        }
        Assert.Equal(KeyCode.G, KeyBindings.HunterExplosiveShotToggle.Keyboard.Value);
    }

    /// <summary>
    /// Counts the HUD messages shown so far, so a test can compare it before and after a press to
    /// prove the key did nothing.
    /// </summary>
    private static int Shown() => MessageHud.instance.m_shown.Count;

    /// <summary>
    /// Holds the key for one frame and releases it for one frame, so the game sees exactly one
    /// press before the next check.
    /// </summary>
    private static void Press(KeyCode key)
    {
        Input.SetKey(key, true);
        GameHost.Frames(1);
        Input.SetKey(key, false);
        GameHost.Frames(1);
    }

    private static void PressPad(string button)
    {
        // Same press-and-release cycle as Press, for a named gamepad button.
        ZInput.SetButton(button, true);
        GameHost.Frames(1);
        ZInput.SetButton(button, false);
        GameHost.Frames(1);
    }

    [Fact]
    public void ATalentKeyTogglesItsTalentAsBoundAndTheTooltipShowsIt()
    {
        Player player = World.NewPlayer();
        BalanceTests.Equip(player, ItemDrop.ItemData.ItemType.Bow, s => s.m_skillType = Skills.SkillType.Bows);
        TalentKey key = KeyBindings.HunterExplosiveShotToggle;
        string on = Localization.instance.Localize("$tt_hunter_explosive_shot_on");
        string off = Localization.instance.Localize("$tt_hunter_explosive_shot_off");

        // Not learned: the key does nothing.
        int before = Shown();
        // Before the talent is learned, G must leave the message count unchanged.
        Press(KeyCode.G);
        Assert.Equal(before, Shown());

        World.Learn("hunter.explosive_shot");
        Press(KeyCode.G);
        // Once the talent is learned, the first press switches the toggle on and shows its "on"
        // text as a center message.
        Assert.Equal((MessageHud.MessageType.Center, on), MessageHud.instance.m_shown.Last());

        // With the binding changed live to K, G is ignored and K toggles the talent back off.
        With(key.Keyboard, KeyCode.K, () =>
        {
            before = Shown();
            Press(KeyCode.G);
            Assert.Equal(before, Shown());
            Press(KeyCode.K);
            Assert.Equal(off, MessageHud.instance.m_shown.Last().text);

            // With the window open the key hint bar shows the window's keys instead of the game's,
            // and the talent's tooltip shows the key bound now in its key row.
            UI.TalentWindow.Toggle();
            GameHost.Frames(2);
            Assert.True(Find(KeyHints.instance.transform, "TalentTree_KeyHints").gameObject.activeSelf);
            Assert.False(KeyHints.instance.m_combatHints.activeSelf);
            var node = (RectTransform)Find(M2Core.UI.UiRoot.Front, "Node_hunter.explosive_shot");
            Vector2 center = node.TransformPoint(node.rect.center);
            // The mouse first moves away from the node and then onto its center, so a new hover
            // begins; the test then waits 40 frames before reading the tooltip rows.
            Input.mousePosition = center + new Vector2(300f, 300f);
            GameHost.Frames(2);
            Input.mousePosition = center;
            GameHost.Frames(40);
            string[] rows = M2Core.UI.UiRoot.Front.GetComponentsInChildren<Text>()
                .Where(t => t.name.StartsWith("RankRow_")).Select(t => t.text).ToArray();
            // A rank row must end with the localized key label, its closing color tag, a newline,
            // and the current binding K.
            Assert.Contains(rows, row => row.EndsWith(TalentLocalization.T("tt_ui_tooltip_key_label") + "</color>\nK"));
            UI.TalentWindow.Toggle();
            GameHost.Frames(2);
        });

        // On a gamepad: its button counts with the block button held, as bound.
        ZInput.SetGamepadActive(true);
        try
        {
            before = Shown();
            // This binding has ControllerWithBlock set to true, so JoyHide alone does nothing.
            // Once JoyAltKeys is held, the button toggles the talent on and then off again,
            // continuing from the off state left by K.
            PressPad("JoyHide");
            Assert.Equal(before, Shown());
            ZInput.SetButton("JoyAltKeys", true);
            PressPad("JoyHide");
            Assert.Equal(on, MessageHud.instance.m_shown.Last().text);
            PressPad("JoyHide");
            Assert.Equal(off, MessageHud.instance.m_shown.Last().text);
        }
        finally
        {
            // Releases the held button and leaves gamepad mode even on failure, so later keyboard
            // input behaves normally.
            ZInput.SetButton("JoyAltKeys", false);
            ZInput.SetGamepadActive(false);
        }
    }

    [Fact]
    public void CreatureBarsShowTalentEffectsAndArmorByTheirSettings()
    {
        Player player = World.NewPlayer();
        BalanceTests.Equip(player, ItemDrop.ItemData.ItemType.Bow, s => s.m_skillType = Skills.SkillType.Bows);
        var creature = BalanceTests.Creature<Character>(100f, Heightmap.Biome.Plains, 5f);
        var boss = BalanceTests.Creature<Character>(100f, Heightmap.Biome.Meadows, 8f, boss: true);
        // Plains is set as the current biome for the armor strips, and the finally block puts
        // Meadows back.
        Heightmap.s_biome = Heightmap.Biome.Plains;
        try
        {
            GameHost.Frames(2);
            Transform bar = EnemyHud.instance.m_huds[creature].m_gui.transform;
            var row = (RectTransform)Find(bar, "TT_StatusEffects");
            // The default offsets apply: (-75, 45) for creatures and (-65, 45) for bosses, each
            // from its own config keys.
            Assert.Equal(new Vector2(-75f, 45f), row.anchoredPosition);
            Assert.Equal(new Vector2(-65f, 45f), ((RectTransform)Find(EnemyHud.instance.m_huds[boss].m_gui.transform, "TT_StatusEffects")).anchoredPosition);
            // Lists the Image named "Icon" under each active child of the row; inactive slots are
            // skipped.
            Image[] Icons() => row.Cast<Transform>().Where(s => s.gameObject.activeSelf).Select(s => s.Find("Icon").GetComponent<Image>()).ToArray();
            Assert.Empty(Icons());

            // Hamstrung for 12 s: every machine reads it from the creature's ZDO, and its icon shows.
            int hash = Talents.Warrior.Effects.SE_Hamstrung.Hash;
            creature.GetSEMan().AddStatusEffect(hash, false, 30, 0.5f);
            GameHost.Frames(1);
            ZDO zdo = creature.m_nview.GetZDO();
            Assert.True(zdo.GetBool("tt_hbse_" + hash));
            // The end time is stored in milliseconds: (now + 12 s) × 1000, accepted within 100 ms.
            Assert.Equal((ZNet.instance.GetTimeSeconds() + 12.0) * 1000.0, zdo.GetLong("tt_hbse_end_" + hash), 100.0);
            Image icon = Assert.Single(Icons());
            Assert.NotNull(icon.sprite);
            Assert.Equal(1f, icon.color.a);

            // The armor strips, 100 px for the highest biome share (0.31): Plains' 24 %, cut in half
            // by the debuff for everyone; with Deadeye and a bow the player's own hits pierce the rest.
            RectTransform lost = (RectTransform)Find(bar, "TT_CreatureArmorLost"), others = (RectTransform)Find(bar, "TT_CreatureArmor"),
                mine = (RectTransform)Find(bar, "TT_CreatureArmorMine");
            // Full strip width is 100 × 0.24 / 0.31 ≈ 77.42 px, and half of it is ≈ 38.71 px.
            float full = 100f * 0.24f / 0.31f;
            // Before Deadeye, the lost and mine strips are shown and others is hidden. After
            // Deadeye, others appears at half width and mine hides.
            Assert.Equal((true, false, true), (lost.gameObject.activeSelf, others.gameObject.activeSelf, mine.gameObject.activeSelf));
            Assert.Equal(full, lost.sizeDelta.x, 2);
            Assert.Equal(full / 2f, mine.sizeDelta.x, 2);
            World.Learn("hunter.deadeye");
            Assert.Equal((true, true, false), (lost.gameObject.activeSelf, others.gameObject.activeSelf, mine.gameObject.activeSelf));
            Assert.Equal(full / 2f, others.sizeDelta.x, 2);
            With(HealthBarStatusEffects.ShowArmorBar, false, () =>
            {
                GameHost.Frames(1);
                Assert.False(lost.gameObject.activeSelf || others.gameObject.activeSelf || mine.gameObject.activeSelf);
            });

            // Settings take effect live: the row moves, and creature icons can be switched off.
            With(HealthBarStatusEffects.IconXOffset, -40f, () => Assert.Equal(new Vector2(-40f, 45f), row.anchoredPosition));
            // Turning creature icons off empties the row after one frame. Once the setting is
            // restored, the icon returns on the next frame.
            With(HealthBarStatusEffects.ShowOnCreatures, false, () =>
            {
                GameHost.Frames(1);
                Assert.Empty(Icons());
            });
            GameHost.Frames(1);
            Assert.Single(Icons());

            // In its last 3 s the icon flashes; when it ends, it goes.
            GameHost.Frames(480);
            // After 480 frames the icon is flashing, seen as alpha below 1. After 120 more, the
            // effect has ended, which clears the ZDO flag and removes the icon.
            Assert.True(Icons().Single().color.a < 1f);
            GameHost.Frames(120);
            Assert.False(zdo.GetBool("tt_hbse_" + hash));
            Assert.Empty(Icons());
        }
        finally
        {
            // Restores the biome and removes both spawned characters even if an assertion failed.
            Heightmap.s_biome = Heightmap.Biome.Meadows;
            BalanceTests.Remove(creature, boss);
        }
    }

    [Fact]
    public void TheOwnBarsAndTalentEffectsFollowTheirSettings()
    {
        Player player = World.NewPlayer();
        RectTransform healthBar = Hud.instance.m_healthBarRoot;
        // At the default of 32 px per 25 health, the new player's bar is 32 px wide.
        Assert.Equal(32f, healthBar.sizeDelta.x, 3);

        // A narrower bar once max health changes: 50 max health at 16 px per 25.
        With(PlayerHealthBarScaling.PixelsPer25Health, 16f, () =>
        {
            var food = new ItemDrop.ItemData();
            food.m_shared.m_food = 25f;
            // The 25-health food changes max health. At 16 px per 25, 50 health gives 50 / 25 × 16
            // = 32 px, so the width is unchanged while the scale differs.
            player.ConsumeItem(null, food);
            GameHost.Frames(2);
            Assert.Equal(32f, healthBar.sizeDelta.x, 3);
        });
        // Sets the cached max health to -1 so it differs from the next value read after the
        // setting is restored.
        Hud.instance.m_lastMaxHealth = -1f;

        // A talent effect on the player: its icon in the own status row, its glow on the weapon hand.
        var rested = ScriptableObject.CreateInstance<SE_Stats>();
        // A non-talent effect is added beside the talent effect so the counts can tell them apart:
        // 2 icons normally, 1 when talent effects are hidden.
        rested.name = "Rested";
        rested.m_icon = IconRegistry.Get("valkyrie.feint");
        player.GetSEMan().AddStatusEffect(rested);
        player.GetSEMan().AddStatusEffect(Talents.Valkyrie.SE_ValkyrieFeint.Hash);
        GameHost.Frames(2);
        int Shown() => Hud.instance.m_statusEffects.Count(s => s.gameObject.activeSelf);
        Transform hand = player.GetComponent<VisEquipment>().m_rightHand;
        Assert.Equal(2, Shown());
        // The single child on the right hand is the talent effect's glow.
        Assert.Equal(1, hand.childCount);

        With(HudStatusEffectVisibility.ShowTalentStatusEffects, false, () =>
        {
            GameHost.Frames(1);
            Assert.Equal(1, Shown());
        });
        With(VfxVisibility.ShowHandEffects, false, () =>
        {
            GameHost.Frames(2);
            Assert.Equal(0, hand.childCount);
        });
        GameHost.Frames(2);
        // After both settings are restored, the talent icon and the hand glow come back.
        Assert.Equal(2, Shown());
        Assert.Equal(1, hand.childCount);
    }

    [Fact]
    public void BuffAndDebuffEffectsFollowTheirSettingsLive()
    {
        Player player = World.NewPlayer();
        Character creature = CultistTests.Creature(new Vector3(0f, 0f, 3f));
        // Finds the spawned effect by its key plus the "(Clone)" suffix and returns its first
        // child, whose active flag shows whether the particles are visible.
        GameObject Particles(Character on, string key) => on.transform.Find(key + "(Clone)").GetChild(0).gameObject;

        With(VfxVisibility.ShowBuffEffects, false, () =>
        {
            // A buff played while buffs are hidden is still created but stays inactive, and
            // restoring the setting reactivates it without replaying it.
            StatusEffectVfx.PlayOnCharacter(StatusEffectVfx.Warden, player);
            Assert.False(Particles(player, StatusEffectVfx.Warden).activeSelf);
        });
        Assert.True(Particles(player, StatusEffectVfx.Warden).activeSelf);

        With(VfxVisibility.ShowDebuffEffects, false, () =>
        {
            // Hiding debuffs affects only the creature's debuff particles; the player's buff
            // particles stay active.
            creature.GetSEMan().AddStatusEffect(Talents.Warrior.Effects.SE_Hamstrung.Hash);
            Assert.False(Particles(creature, StatusEffectVfx.Hamstrung).activeSelf);
            Assert.True(Particles(player, StatusEffectVfx.Warden).activeSelf);
        });
        Assert.True(Particles(creature, StatusEffectVfx.Hamstrung).activeSelf);
        Object.Destroy(creature.gameObject);
    }

    [Fact]
    public void TheVersionCheckRefusesPeersBelowTheMinimum()
    {
        ServerSync.ConfigSync sync = TalentTree.Plugin.Sync;
        Assert.Equal(("3.0.0", "3.0.0"), (sync.CurrentVersion, sync.MinimumRequiredVersion));
        // Peer 3.0.4 is accepted, 2.9.9 is refused with a reason naming that version, and a peer
        // with no version is refused.
        Assert.True(sync.AcceptsPeer("3.0.4", out _));
        Assert.False(sync.AcceptsPeer("2.9.9", out string reason));
        Assert.Contains("TalentTree 2.9.9 is too old", reason);
        Assert.False(sync.AcceptsPeer(null, out _));
    }
}
