/*
 * Loads the talent plugin and wires its parts in a single pass through Awake. Config-backed UI
 * options and key bindings come first, then effect prefabs, the passives service and the per-class
 * setups. Talent content and the talent-reset hooks on the rebirth and prestige flows follow. Last
 * come the Harmony patches and the handlers registered after patching. OnDestroy removes the
 * patches this plugin applied.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using Core;
using Talents.Berserker;
using Talents.Berserker.Effects;
using Talents.Bulwark;
using Talents.Hunter;
using Talents.Valkyrie;
using Talents.Warcaller;
using Talents.Warrior;
using UnityEngine;
using UI;
using Integration;

namespace TalentTree;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency(Jotunn.Main.ModGuid, BepInDependency.DependencyFlags.HardDependency)]
[BepInDependency("PrileVio.SkillsReworked", BepInDependency.DependencyFlags.HardDependency)]
public class Plugin : BaseUnityPlugin {
    public const string PluginGuid = "PrileVio.TalentTree";
    public const string PluginName = "TalentTree";
    public const string PluginVersion = "2.3.5";

    private static HarmonyLib.Harmony? _harmony;

    void Awake() {
        Integration.JotunnLocalization.Register();
        DebugCommands.Register();
        Integration.KeyBindings.Register(Config);
        HealthBarStatusEffects.Register(Config);
        PlayerHealthBarScaling.Register(Config);
        VfxVisibility.Register(Config);
        HudStatusEffectVisibility.Register(Config);
        Balance.ArmorDebug.Register(Config);
        Patches.EnemyHudStatusEffectsPatch.Init();

        // Prefab registration is wrapped on its own, so a failure there is logged and Awake still
        // goes on to register talents and patches.
        try {
            VfxRegistry.Register();
            StatusEffectVfx.Register();
        }
        catch (Exception ex) {
            Logger.LogError($"Effect prefab registration failed; talents still load, effects may be missing: {ex}");
        }

        TalentPassivesService.Register();

        Talents.Hunter.HunterSetup.Register();
        Talents.Valkyrie.ValkyrieSetup.Register();
        Talents.Warrior.WarriorSetup.Register();
        Talents.Bulwark.BulwarkSetup.Register();
        Talents.Berserker.BerserkerSetup.Register();
        Talents.Warcaller.WarcallerSetup.Register();

        // Icons and the talent window are built only once Jotunn reports that the custom GUI is
        // available, not during Awake itself.
        Jotunn.Managers.GUIManager.OnCustomGUIAvailable += () => {
            Integration.IconRegistry.Register();
            UI.TalentWindow.EnsureBuilt();
        };

        Talents.SectorSetup.Register();

        // Each class's content handler is attached to ContentRegistration in this order, before
        // RegisterAllDefaults is called.
        TalentRegistry.ContentRegistration += Talents.Bulwark.BulwarkTalents.Register;
        TalentRegistry.ContentRegistration += Talents.Warrior.WarriorTalents.Register;
        TalentRegistry.ContentRegistration += Talents.Berserker.BerserkerTalents.Register;
        TalentRegistry.ContentRegistration += Talents.Valkyrie.ValkyrieTalents.Register;
        TalentRegistry.ContentRegistration += Talents.Hunter.HunterTalents.Register;
        TalentRegistry.ContentRegistration += Talents.Warcaller.WarcallerTalents.Register;

        TalentRegistry.RegisterAllDefaults();
        TalentMigrationCatalog.Validate();

        // Both a rebirth and a prestige reset the player's talents through the same service.
        SkillsReworked.Systems.Rebirth.RebirthFlow.OnExecuted += p => Core.TalentResetService.Reset(p);
        SkillsReworked.Systems.Prestige.PrestigeFlow.OnExecuted += p => Core.TalentResetService.Reset(p);

        // Patches are created under PluginGuid, which lets UnpatchSelf remove only this plugin's
        // patches. PatchAll applies every [HarmonyPatch] class in this assembly, including the
        // nested stagger and health patches.
        _harmony = new HarmonyLib.Harmony(PluginGuid);
        _harmony.PatchAll();

        Talents.Valkyrie.ValkyrieBattleWaltzPatch.Register();
        Talents.Valkyrie.ValkyrieCripplePatch.Register();
        Talents.Berserker.BerserkerBloodRushPatch.Register();
        Talents.Warrior.Patches.WarriorRipostePatch.Register();

        Jotunn.Logger.LogInfo($"{PluginName} loaded ({TalentRegistry.Count} talents registered).");
    }


    void OnDestroy() {
        try {
            // Failures here are caught and logged as a warning, so teardown continues.
            _harmony?.UnpatchSelf();
        }
        catch (Exception ex) {
            Jotunn.Logger.LogWarning($"Unpatch failed: {ex}");
        }
    }
}
