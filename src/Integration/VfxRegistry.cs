using BepInEx.Configuration;
using UnityEngine;
using Jotunn.Managers;
using Jotunn.Utils;

namespace Integration;

/// <summary>Which visibility setting a talent VFX follows.</summary>
internal enum VfxCategory
{
    /// <summary>Effects on hands and weapons.</summary>
    Hand,
    /// <summary>Effects on players.</summary>
    Buff,
    /// <summary>Effects on enemies.</summary>
    Debuff
}

/// <summary>
/// Client settings that hide talent VFX. They only affect what the local player sees.
/// </summary>
internal static class VfxVisibility
{
    /// <summary>Default true — talent VFX is shown.</summary>
    public static ConfigEntry<bool> ShowHandEffects;
    /// <summary>
    /// Each setting defaults to true, so effects are shown.
    /// </summary>
    public static ConfigEntry<bool> ShowBuffEffects;
    public static ConfigEntry<bool> ShowDebuffEffects;

    /// <summary>Raised when any setting changes so live effects can react.</summary>
    public static event System.Action Changed;

    public static void Register(ConfigFile config)
    {
        ShowHandEffects = config.Bind("VisualEffects", "ShowHandEffects", true,
            "Show talent effects on hands and weapons (e.g. Feint, Flow, Storm Lord). Only affects what you see.");
        ShowBuffEffects = config.Bind("VisualEffects", "ShowBuffEffects", true,
            "Show talent effects on players (e.g. Warden, Last Bastion, Lifeline). Only affects what you see.");
        ShowDebuffEffects = config.Bind("VisualEffects", "ShowDebuffEffects", true,
            "Show talent effects on enemies (e.g. Hamstring, Cripple, Chain Lightning). Only affects what you see.");
        // All three settings share one handler that raises Changed.
        ShowHandEffects.SettingChanged += OnSettingChanged;
        ShowBuffEffects.SettingChanged += OnSettingChanged;
        ShowDebuffEffects.SettingChanged += OnSettingChanged;
    }

    /// <summary>True for an unregistered setting too.</summary>
    public static bool IsVisible(VfxCategory category)
    {
        ConfigEntry<bool> setting = category switch
        {
            VfxCategory.Hand => ShowHandEffects,
            VfxCategory.Buff => ShowBuffEffects,
            _ => ShowDebuffEffects
        };
        // A setting not registered yet counts as visible, so effects show before Register runs.
        return setting == null || setting.Value;
    }

    private static void OnSettingChanged(object sender, System.EventArgs e)
    {
        Changed?.Invoke();
    }
}

/// <summary>
/// Shows or hides a talent VFX instance's child objects according to its category's
/// setting, reacting live via <see cref="VfxVisibility.Changed"/>.
/// </summary>
internal sealed class TalentVfxVisibility : MonoBehaviour
{
    public VfxCategory Category;

    private void Awake()
    {
        Apply();
        // Apply runs before subscribing, so the state is correct from the start.
        VfxVisibility.Changed += Apply;
    }

    private void OnDestroy()
    {
        // Unsubscribing here stops the static event from keeping destroyed instances alive.
        VfxVisibility.Changed -= Apply;
    }

    private void Apply()
    {
        bool visible = VfxVisibility.IsVisible(Category);
        // Only direct children are toggled; the host object stays active so it keeps listening for
        // changes.
        foreach (Transform child in transform)
        {
            if (child.gameObject.activeSelf != visible) child.gameObject.SetActive(visible);
        }
    }
}
