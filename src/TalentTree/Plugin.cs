/*
 * Loads the talent mod at startup. Awake registers localization, commands, config-bound display
 * options, effect prefabs, each class's setup and its talent content, and links talent resets to
 * rebirth and prestige, then applies the Harmony patches. OnDestroy undoes those patches. Log and
 * Sync are static so other code can reach them.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using Balance;
using Core;
using Integration;
using M2Core.Config;
using ServerSync;
using SkillsReworked.Systems.Prestige;
using SkillsReworked.Systems.Rebirth;
using Talents;
using Talents.Berserker;
using Talents.Bulwark;
using Talents.Cultist;
using Talents.Hunter;
using Talents.Shared;
using Talents.Valkyrie;
using Talents.Warcaller;
using Talents.Warrior;
using UI;

namespace TalentTree;

[BepInPlugin(PluginGuid, PluginName, PluginVersion)]
[BepInDependency("M2Valheim.SkillsReworked", "2.3.0")]
public class Plugin : BaseUnityPlugin
{
    public const string PluginGuid = "M2Valheim.TalentTree";
    public const string PluginName = "TalentTree";
    public const string PluginVersion = "3.0.0";

    private static Harmony _harmony;
    internal static ManualLogSource Log;

    /// <summary>
    /// Server-synced settings under the plugin GUID: the mod must be installed, config is locked to
    /// the server's values, and the lowest accepted version is derived from PluginVersion.
    /// </summary>
    internal static readonly ConfigSync Sync = new(PluginGuid)
    {
        DisplayName = "TalentTree",
        CurrentVersion = PluginVersion,
        MinimumRequiredVersion = ModVersion.SameMinorMinimum(PluginVersion),
        ModRequired = true,
        IsLocked = true
    };

    private void Awake()
    {
        Log = Logger;
        TalentLocalization.Register();
        DebugCommands.Register();
        KeyBindings.Register(Config);
        HealthBarStatusEffects.Register(Config);
        PlayerHealthBarScaling.Register(Config);
        VfxVisibility.Register(Config);
        HudStatusEffectVisibility.Register(Config);
        ArmorDebug.Register(Config);
        Patches.EnemyHudStatusEffectsPatch.Init();
        // Prefab registration is wrapped so a failure is only logged, and the rest of Awake,
        // including talent registration and patching, still runs.
        try {
            VfxRegistry.Register();
            StatusEffectVfx.Register();
            SoundVariants.Register();
        } catch (Exception e) {
            Log.LogError($"Effect prefab registration failed; talents still load, effects may be missing: {e}");
        }
        TalentPassivesService.Register();
        HunterSetup.Register();
        ValkyrieSetup.Register();
        WarriorSetup.Register();
        BulwarkSetup.Register();
        BerserkerSetup.Register();
        WarcallerSetup.Register();
        CultistSetup.Register();
        // Icons and the talent window need the UI root, so they are built when it reports ready
        // rather than here.
        M2Core.UI.UiRoot.Ready += () =>
        {
            IconRegistry.Register();
            TalentWindow.EnsureBuilt();
        };
        SectorSetup.Register();
        // All seven class handlers are attached before RegisterAllDefaults runs.
        TalentRegistry.ContentRegistration += BulwarkTalents.Register;
        TalentRegistry.ContentRegistration += WarriorTalents.Register;
        TalentRegistry.ContentRegistration += BerserkerTalents.Register;
        TalentRegistry.ContentRegistration += ValkyrieTalents.Register;
        TalentRegistry.ContentRegistration += HunterTalents.Register;
        TalentRegistry.ContentRegistration += CultistTalents.Register;
        TalentRegistry.ContentRegistration += WarcallerTalents.Register;
        TalentRegistry.RegisterAllDefaults();
        TalentMigrationCatalog.Validate();

        // Rebirth and prestige both clear the player's talents through the same reset service.
        RebirthFlow.OnExecuted += p => TalentResetService.Reset(p);
        PrestigeFlow.OnExecuted += p => TalentResetService.Reset(p);

        _harmony = new Harmony(PluginGuid);
        // PatchAll applies every HarmonyPatch-attributed class in this assembly, such as the
        // single Character.ApplyDamage owner.
        _harmony.PatchAll();
        AttackSpeedPot.Register();
        ValkyrieCripplePatch.Register();
        CultistSetup.RegisterAnimationSpeed();
        DamagePot.Register();
        Log.LogInfo($"{PluginName} loaded ({TalentRegistry.Count} talents registered).");
    }

    private void OnDestroy()
    {
        // A failure here is only logged as a warning, so shutdown goes on.
        try { _harmony?.UnpatchSelf(); }
        catch (Exception e) { Log.LogWarning($"Unpatch failed: {e}"); }
    }
}
