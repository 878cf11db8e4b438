using HarmonyLib;
using UnityEngine;

namespace Talents.Warcaller.Patches;

// ### Divine Favor: hold GP to cycle Guardian Powers ###
//
// With the cycle talent, vanilla's own StartGuardianPower call on a GP press is suppressed. A short press
// fires the bound power when the button is released; holding the button past HoldThreshold switches to the
// next unlocked power, and again every CycleInterval seconds while it stays held.
[HarmonyPatch]
internal static class DivineFavorCyclePatch
{
    /// <summary>
    /// The order here sets the cycle order: vanilla powers come first and modded powers follow in
    /// ObjectDB order.
    /// </summary>
    private static readonly string[] VanillaPowers = new[]
    {
        "GP_Eikthyr", "GP_TheElder", "GP_Bonemass", "GP_Moder", "GP_Yagluth", "GP_Queen", "GP_Fader"
    };

    // Vanilla powers plus every status effect with a cooldown and an activation animation, rebuilt per ObjectDB.
    private static readonly System.Collections.Generic.List<string> _powers = new();
    /// <summary>
    /// The ObjectDB the cached list was built from. When ObjectDB.instance changes, GetPowers
    /// rebuilds the list.
    /// </summary>
    private static ObjectDB _powersFor;

    private static bool CanCycle(Player player) => Core.TalentRuntimeService.HasTalent(player, "warcaller_divine_favor_cycle");

    /// <summary>The GP button going down this frame. On a gamepad with the default layout that is
    /// <c>JoyGP</c>; on other layouts it is a stick click while both sticks are held.</summary>
    private static bool GpDown()
    {
        if (ZInput.GetButtonDown("GP")) return true;
        // While the alt-keys modifier is held, gamepad input never counts as a GP press, so alt
        // combinations on the same buttons are left alone.
        if (!ZInput.IsGamepadActive() || ZInput.GetButton("JoyAltKeys")) return false;

        if (ZInput.InputLayout == InputLayout.Default)
            return ZInput.GetButtonDown("JoyGP");

        return GamepadGpHeld() && (ZInput.GetButtonDown("JoyLStick") || ZInput.GetButtonDown("JoyRStick"));
    }

    /// <summary>The gamepad GP input currently held, according to the active input layout.</summary>
    private static bool GamepadGpHeld() =>
        ZInput.IsGamepadActive() &&
        (ZInput.InputLayout == InputLayout.Default
            ? ZInput.GetButton("JoyGP")
            : ZInput.GetButton("JoyLStick") && ZInput.GetButton("JoyRStick"));

    [HarmonyPrefix]
    [HarmonyPatch(typeof(Player), nameof(Player.StartGuardianPower))]
    private static bool StartGuardianPowerPrefix(Player __instance)
    {
        // Vanilla runs for other players, for the call made on release (_releasing), and when no
        // GP press is going down or being tracked.
        if (__instance != Player.m_localPlayer || _releasing || (!GpDown() && !_pressed))
            return true;

        // The press is suppressed only with the talent. Without it, vanilla fires at once as
        // usual.
        return !CanCycle(__instance);
    }

    private const float HoldThreshold = 0.8f; // how long GP must be held before the first cycle
    private const float CycleInterval = 0.8f; // time between further cycles while GP stays held
    private static bool _pressed, _releasing;
    private static float _heldFor;
    private static int _cycles;

    /// <summary>Runs once per frame for the local player and drives the press, hold and release handling.</summary>
    internal static void OnPlayerUpdatePostfix(Player player)
    {
        if (player != Player.m_localPlayer) return;

        if (GpDown())
        {
            // A press counts only when the player takes input, no radial or piece menu is open and
            // the talent is unlocked. Otherwise later frames ignore it.
            _pressed = player.TakeInput() && !Hud.InRadial() && !Hud.IsPieceSelectionVisible() && CanCycle(player);
            _heldFor = 0;
            _cycles = 0;
            return;
        }

        if (!_pressed) return;

        // Holding alt keys on the gamepad cancels the press without firing.
        if (!ZInput.GetButton("GP") && ZInput.GetButton("JoyAltKeys"))
        {
            _pressed = false;
            return;
        }

        // Released: a press that never cycled fires the bound power now.
        if (!ZInput.GetButton("GP") && !GamepadGpHeld())
        {
            _pressed = false;
            if (_cycles == 0)
            {
                // This flag lets the prefix pass this call through to vanilla. The finally clears
                // it even if the call throws.
                _releasing = true;
                try { player.StartGuardianPower(); }
                finally { _releasing = false; }
            }
            return;
        }

        // If input is taken away mid-hold, for example by opening a menu, the press is dropped and
        // nothing fires.
        if (!player.TakeInput())
        {
            _pressed = false;
            return;
        }

        _heldFor += Time.deltaTime;
        // Cycles happen at fixed points in the hold: 0.8 s, 1.6 s, 2.4 s and so on.
        if (_heldFor >= HoldThreshold + _cycles * CycleInterval)
        {
            _cycles++; // once a hold has cycled, the release no longer fires the power
            CycleGuardianPower(player);
        }
    }

    private static void CycleGuardianPower(Player player)
    {
        var powers = GetPowers();
        int index = powers.IndexOf(player.GetGuardianPowerName());
        // If the current power is listed, steps 1..Count-1 visit every other power and never the
        // current one. If it is not listed (index -1), steps 1..Count visit indices 0..Count-1.
        for (int step = 1; step < powers.Count + (index < 0 ? 1 : 0); step++)
        {
            string power = powers[(index + step) % powers.Count];
            // Locked powers are skipped. If none are unlocked, the power and the HUD stay
            // unchanged.
            if (!player.HaveUniqueKey(power)) continue;

            player.SetGuardianPower(power);
            player.GetGuardianPowerHUD(out StatusEffect hudEffect, out _);
            if (hudEffect) player.Message(MessageHud.MessageType.Center, hudEffect.m_name);
            return;
        }
    }

    /// <summary>Built from <c>ObjectDB.m_StatusEffects</c> instead of a hardcoded list, so modded Guardian
    /// Powers cycle too.</summary>
    private static System.Collections.Generic.List<string> GetPowers()
    {
        if (_powersFor == ObjectDB.instance) return _powers;

        _powersFor = ObjectDB.instance;
        _powers.Clear();
        _powers.AddRange(VanillaPowers);
        foreach (StatusEffect se in ObjectDB.instance.m_StatusEffects)
        {
            // Names already present are skipped, so vanilla entries keep their place and nothing
            // appears twice.
            if (se != null && se.m_cooldown > 0f && !string.IsNullOrEmpty(se.m_activationAnimation)
                && !_powers.Contains(se.name))
                _powers.Add(se.name);
        }

        return _powers;
    }
}

/// <summary>
/// Shortens the local player's Guardian Power cooldown by the Divine Favor percentage after a power is activated.
/// </summary>
[HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
internal static class DivineFavorPatch
{
    private static void Postfix(Player __instance)
    {
        if (__instance != Player.m_localPlayer) return;

        float pct = Core.TalentRuntimeService.GetValue(__instance, "warcaller_divine_favor_pct", 0f);
        if (pct <= 0f) return;

        // The cut is applied after vanilla has set the cooldown. With pct 0.2, a 300 s cooldown
        // becomes 240 s.
        __instance.m_guardianPowerCooldown *= 1f - pct;
    }
}
