// Stand-in for the game Valheim (assembly_valheim): its input layer and small effect components, so the plug-in runs here; not the game.
// The host presses named buttons with ZInput.SetButton and switches the gamepad with ZInput.SetGamepadActive.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum InputLayout { Default, Alternative1, Alternative2 }

public class ZInput
{
    public class ButtonState
    {
        public bool m_pressed;
        public bool IsPressed() => m_pressed;
    }

    public class ButtonDef
    {
        public string Name;
        public ButtonState ButtonAction = new();
        // The frame until which the press edge reads true.
        public int m_downFrame = -1;
    }

    // The sprite asset the gamepad glyphs come from.
    public const string GamepadSpriteAsset = "gamepad";
    private static readonly string[] s_gamepadInputs =
    {
        "JoyButtonA", "JoyButtonB", "JoyButtonX", "JoyButtonY", "JoyLBumper", "JoyRBumper", "JoyLTrigger", "JoyRTrigger",
        "JoyLStick", "JoyRStick", "JoyDPadUp", "JoyDPadDown", "JoyDPadLeft", "JoyDPadRight", "JoyBack", "JoyStart",
        "JoyTabLeft", "JoyTabRight", "JoyMapZoomIn", "JoyMapZoomOut", "JoyRun", "JoyHide", "JoyAltKeys",
        "JoySecondaryAttack", "JoyLStickLeft", "JoyLStickRight", "JoyLStickUp", "JoyLStickDown", "leftStick", "rightStick",
    };

    public static ZInput m_instance = new();
    public static ZInput instance => m_instance;
    public static Action OnInputLayoutChanged;
    public static readonly Dictionary<string, Dictionary<string, string>> s_gamepadSpriteMap = new();
    public static Vector2 s_leftStick;
    public static Vector2 s_rightStick;
    private static InputLayout s_inputLayout;
    private static bool s_gamepadActive;
    public Dictionary<string, ButtonDef> m_buttons = new();

    static ZInput()
    {
        foreach (string input in s_gamepadInputs)
            s_gamepadSpriteMap[input] = new Dictionary<string, string> { [GamepadSpriteAsset] = input.ToLowerInvariant() };
    }

    public static InputLayout InputLayout
    {
        get => s_inputLayout;
        set
        {
            s_inputLayout = value;
            OnInputLayoutChanged?.Invoke();
        }
    }

    public static void SetGamepadActive(bool active) => s_gamepadActive = active;

    public static void SetButton(string name, bool down)
    {
        if (!m_instance.m_buttons.TryGetValue(name, out ButtonDef def)) m_instance.m_buttons[name] = def = new ButtonDef { Name = name };
        if (down == def.ButtonAction.m_pressed) return;
        def.ButtonAction.m_pressed = down;
        if (down) def.m_downFrame = Time.frameCount + 1;
    }

    private static ButtonDef Def(string name) => m_instance.m_buttons.TryGetValue(name, out ButtonDef def) ? def : null;
    public static bool GetButton(string name) => Def(name)?.ButtonAction.IsPressed() ?? false;
    public static bool GetButtonDown(string name) => Def(name) is ButtonDef def && Time.frameCount <= def.m_downFrame;

    public static void ResetButtonStatus(string name)
    {
        if (Def(name) is ButtonDef def) def.m_downFrame = -1;
    }

    public static bool GetKey(KeyCode key, bool logWarning = true) => Input.GetKey(key);
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);

    public static bool IsGamepadActive() => s_gamepadActive;
    public static bool IsExclusiveGamepadActive() => s_gamepadActive;
    // No touch screen here.
    public static bool IsTouchActive() => false;

    public static Vector2 GetJoyLeftStick() => s_leftStick;
    public static float GetJoyLeftStickX() => s_leftStick.x;
    public static Vector2 GetJoyRightStick() => s_rightStick;

    // A gamepad input reads as its glyph; other names have no key bound here.
    public string GetBoundKeyString(string name, bool emptyStringOnMissing = false) =>
        s_gamepadSpriteMap.TryGetValue(name, out var sprites)
            ? "<sprite=\"" + GamepadSpriteAsset + "\" name=\"" + sprites[GamepadSpriteAsset] + "\">"
            : emptyStringOnMissing ? "" : name;
}

// Gamepad vibration; counts the select pulses played while a gamepad is active.
public class GamepadRumble
{
    public static GamepadRumble instance { get; } = new();
    public int m_selectVibrations;

    public void PlayGlobalSelectVibration()
    {
        if (ZInput.IsGamepadActive()) m_selectVibrations++;
    }
}

// Per-object material values (such as snow cover) set over the objects' own materials.
public class MaterialMan : MonoBehaviour
{
    public static MaterialMan instance;
    public readonly Dictionary<(GameObject, int), float> m_values = new();

    private void Awake() => instance = this;
    public void SetValue(GameObject go, int nameID, float value) => m_values[(go, nameID)] = value;
    public void ResetValue(GameObject go, int nameID) => m_values.Remove((go, nameID));
}

// Music; the fight theme plays while an alerted enemy is near the local player.
public class MusicMan : MonoBehaviour
{
    public static MusicMan instance;
    public float m_combatRange = 30f;

    private void Awake() => instance = this;

    public bool InCombat()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return false;
        foreach (Character c in Character.GetAllCharacters())
            if (!c.IsDead() && c.GetBaseAI() != null && c.GetBaseAI().IsAlerted() && BaseAI.IsEnemy(c, player) &&
                Vector3.Distance(c.transform.position, player.transform.position) <= m_combatRange)
                return true;
        return false;
    }
}

// A sound effect's settings; there is no audio output here.
public class ZSFX : MonoBehaviour
{
    public AudioClip[] m_audioClips = new AudioClip[0];
    public float m_minPitch = 1f;
    public float m_maxPitch = 1f;
    public float m_minVol = 1f;
    public float m_maxVol = 1f;
    public float m_minDelay;
    public float m_maxDelay;
    public bool m_fadeOutOnAwake;
    public float m_fadeOutDelay;
    public float m_fadeOutDuration;
    public ZDOID m_soundEffectCreator;

    public void SetSoundEffectCreator(ZDOID creator) => m_soundEffectCreator = creator;
}

// Destroys its object m_timeout seconds after it wakes (m_triggerOnAwake) or is triggered.
public class TimedDestruction : MonoBehaviour
{
    public float m_timeout = 1f;
    public bool m_triggerOnAwake;

    private void Awake()
    {
        if (m_triggerOnAwake) Trigger();
    }

    public void Trigger() => Destroy(gameObject, m_timeout);
}

// A light that goes out once its time to live (m_ttl, 0 = forever) has passed.
public class LightFlicker : MonoBehaviour
{
    public float m_ttl;
    public float m_time;
    public float m_fadeDuration = 0.2f;

    private void Update()
    {
        m_time += Time.deltaTime;
        Light light = GetComponent<Light>();
        if (light != null) light.enabled = m_ttl <= 0f || m_time < m_ttl;
    }
}

public class SmokeSpawner : MonoBehaviour { }

public class CamShaker : MonoBehaviour { }
