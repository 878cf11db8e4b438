// Stand-in for the game Valheim (assembly_valheim): its HUD, inventory, key hints, damage text, camera and text dialog,
// so the plug-in runs here; not the game. Each manager builds the plain UI objects the plug-in reads in its Awake.
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds each UI manager's object tree in its Awake from the GuiParts helpers: named
/// RectTransforms, TextMeshPro labels, images, and 64 px buttons with an icon and a tooltip named
/// after the button. Per-frame Update and LateUpdate methods then toggle, size and fill those
/// objects from Player.m_localPlayer. Hud, InventoryGui, KeyHints, DamageText and GameCamera read
/// each other through their static instance fields, so each one acts only after the others' Awake
/// has set their instance. Gamepad clicks go through UIGamePad, which checks the static list of
/// enabled UIGroupHandler components before invoking a button.
/// </summary>
internal static class GuiParts
{
    public static RectTransform Rect(string name, Transform parent, bool active = true)
    {
        var rt = new GameObject(name, typeof(RectTransform)).GetComponent<RectTransform>();
        rt.SetParent(parent, false);
        rt.gameObject.SetActive(active);
        return rt;
    }

    public static TMP_Text Label(string name, Transform parent, string text)
    {
        var label = Rect(name, parent).gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        return label;
    }

    public static Image Image(string name, Transform parent) => Rect(name, parent).gameObject.AddComponent<Image>();

    public static Button Button(string name, Transform parent, float x)
    {
        Image frame = Image(name, parent);
        frame.rectTransform.anchoredPosition = new Vector2(x, 0f);
        frame.rectTransform.sizeDelta = new Vector2(64f, 64f);
        Image("Icon", frame.transform);
        frame.gameObject.AddComponent<UITooltip>().m_text = name;
        return frame.gameObject.AddComponent<Button>();
    }

    // A gamepad hint: its UIInputHint and the glyph text.
    public static GameObject Hint(Transform parent, string key)
    {
        GameObject hint = Rect("gamepad_hint", parent, false).gameObject;
        hint.AddComponent<UIInputHint>();
        Label("Text", hint.transform, key);
        return hint;
    }
}

public interface TextReceiver
{
    string GetText();
    void SetText(string text);
}

// A chest or other storage the inventory can show beside the player's own.
public class Container : MonoBehaviour { }

// A gamepad binding on a button: while a gamepad is active its hint shows, and its button or key clicks the button,
// unless a blocking element is shown or a higher-priority UI group is active.
public class UIGamePad : MonoBehaviour
{
    public KeyCode m_keyCode = KeyCode.None;
    public string m_zinputKey = "";
    public GameObject m_hint;
    public List<GameObject> m_blockingElements = new();

    private bool Blocked() =>
        m_blockingElements != null && m_blockingElements.Exists(e => e != null && e.activeInHierarchy) ||
        !UIGroupHandler.IsLive(GetComponentInParent<UIGroupHandler>());

    private void Update()
    {
        bool live = ZInput.IsGamepadActive() && !Blocked();
        if (m_hint != null && m_hint.activeSelf != live) m_hint.SetActive(live);
        if (!live) return;
        bool pressed = !string.IsNullOrEmpty(m_zinputKey) && ZInput.GetButtonDown(m_zinputKey) ||
                       m_keyCode != KeyCode.None && ZInput.GetKeyDown(m_keyCode);
        Button button = GetComponent<Button>();
        if (pressed && button != null && button.interactable) button.onClick.Invoke();
    }
}

public class UIInputHint : MonoBehaviour { }

// A gamepad UI group; only the active groups of the highest priority take gamepad input.
public class UIGroupHandler : MonoBehaviour
{
    public int m_groupPriority;
    private static readonly List<UIGroupHandler> s_active = new();

    private void OnEnable() => s_active.Add(this);
    private void OnDisable() => s_active.Remove(this);

    public static bool IsLive(UIGroupHandler group) =>
        group == null || s_active.TrueForAll(other => other == null || other.m_groupPriority <= group.m_groupPriority);
}

public class UITooltip : MonoBehaviour
{
    public string m_topic = "";
    public string m_text = "";

    public void Set(string topic, string text)
    {
        m_topic = topic;
        m_text = text;
    }
}

// The player HUD: health bar, status effect row, piece selection and radial menu.
public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;
    public RectTransform m_healthBarRoot;
    public RectTransform m_statusEffectListRoot;
    public RectTransform m_statusEffectTemplate;
    public GameObject m_pieceSelectionWindow;
    public GameObject m_radialMenu;
    public readonly List<RectTransform> m_statusEffects = new();
    public float m_lastMaxHealth = -1f;
    public float m_eitrFlashTime = -1f;

    private void Awake()
    {
        instance = this;
        m_rootObject = GuiParts.Rect("hudroot", transform).gameObject;
        m_healthBarRoot = GuiParts.Rect("HealthBar", m_rootObject.transform);
        m_statusEffectListRoot = GuiParts.Rect("StatusEffects", m_rootObject.transform);
        m_statusEffectTemplate = GuiParts.Rect("StatusEffectTemplate", m_rootObject.transform, false);
        GuiParts.Image("Icon", m_statusEffectTemplate);
        GuiParts.Image("Cooldown", m_statusEffectTemplate);
        GuiParts.Label("Name", m_statusEffectTemplate, "");
        GuiParts.Label("TimeText", m_statusEffectTemplate, "");
        m_pieceSelectionWindow = GuiParts.Rect("PieceSelection", m_rootObject.transform, false).gameObject;
        m_radialMenu = GuiParts.Rect("RadialMenu", m_rootObject.transform, false).gameObject;
    }

    private void Update()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        UpdateHealth(player);
        UpdateStatusEffects(player);
    }

    // The bar is 32 px per 25 max health.
    public void UpdateHealth(Player player)
    {
        float maxHealth = player.GetMaxHealth();
        if (maxHealth == m_lastMaxHealth) return;
        m_lastMaxHealth = maxHealth;
        SetHealthBarSize(maxHealth / 25f * 32f);
    }

    public void SetHealthBarSize(float size) => m_healthBarRoot.sizeDelta = new Vector2(size, m_healthBarRoot.sizeDelta.y);

    public void UpdateStatusEffects(Player player)
    {
        var effects = new List<StatusEffect>();
        player.GetSEMan().GetHUDStatusEffects(effects);
        while (m_statusEffects.Count < effects.Count) m_statusEffects.Add(Instantiate(m_statusEffectTemplate, m_statusEffectListRoot));
        for (int i = 0; i < m_statusEffects.Count; i++)
        {
            RectTransform slot = m_statusEffects[i];
            slot.gameObject.SetActive(i < effects.Count);
            if (i >= effects.Count) continue;
            slot.anchoredPosition = new Vector2(i * 32f, 0f);
            slot.Find("Icon").GetComponent<Image>().sprite = effects[i].m_icon;
            slot.Find("Name").GetComponent<TMP_Text>().text = Localization.instance.Localize(effects[i].m_name);
        }
    }

    public void EitrBarEmptyFlash() => m_eitrFlashTime = Time.time;
    public static bool InRadial() => instance != null && instance.m_radialMenu.activeSelf;
    public static bool IsPieceSelectionVisible() => instance != null && instance.m_pieceSelectionWindow.activeSelf;
}

// Health bars over the characters near the local player.
public class EnemyHud : MonoBehaviour
{
    public class HudData
    {
        public Character m_character;
        public GameObject m_gui;
        public RectTransform m_healthFill;
        public TMP_Text m_name;
    }

    public static EnemyHud instance;
    public float m_maxShowDistance = 30f;
    public GameObject m_baseHud;
    public RectTransform m_hudRoot;
    public Dictionary<Character, HudData> m_huds = new();

    private void Awake()
    {
        instance = this;
        m_hudRoot = GuiParts.Rect("huds", transform);
        m_baseHud = GuiParts.Rect("BaseHud", transform, false).gameObject;
        GuiParts.Label("Name", m_baseHud.transform, "");
        RectTransform health = GuiParts.Rect("Health", m_baseHud.transform);
        health.sizeDelta = new Vector2(100f, 8f);
        GuiParts.Image("health_fast", health).rectTransform.sizeDelta = health.sizeDelta;
    }

    private void LateUpdate()
    {
        Player player = Player.m_localPlayer;
        if (player == null) return;
        foreach (Character c in Character.GetAllCharacters())
            if (c != player && !c.IsDead() && InRange(player, c)) ShowHud(c, false);

        foreach (Character c in new List<Character>(m_huds.Keys))
        {
            HudData hud = m_huds[c];
            if (c == null || c.IsDead() || !InRange(player, c))
            {
                Destroy(hud.m_gui);
                m_huds.Remove(c);
                continue;
            }
            hud.m_healthFill.sizeDelta = new Vector2(100f * c.GetHealthPercentage(), 8f);
        }
    }

    private bool InRange(Player player, Character c) =>
        Vector3.Distance(player.transform.position, c.transform.position) <= m_maxShowDistance;

    public void ShowHud(Character c, bool isMount)
    {
        if (m_huds.ContainsKey(c)) return;
        GameObject gui = Instantiate(m_baseHud, m_hudRoot);
        gui.SetActive(true);
        var hud = new HudData
        {
            m_character = c,
            m_gui = gui,
            m_healthFill = (RectTransform)gui.transform.Find("Health/health_fast"),
            m_name = gui.transform.Find("Name").GetComponent<TMP_Text>(),
        };
        hud.m_name.text = Localization.instance.Localize(c.m_name);
        m_huds[c] = hud;
    }
}

public class SkillsDialog : MonoBehaviour { }

// The inventory: the player panel with its Info row of buttons (Texts, Skills, Trophies, Achievements, PVP),
// the armor text, and the skills dialog.
public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;
    public GameObject m_inventoryRoot;
    public TMP_Text m_armor;
    public SkillsDialog m_skillsDialog;
    public Container m_currentContainer;
    public int m_activeGroup;

    private void Awake()
    {
        instance = this;
        m_inventoryRoot = GuiParts.Rect("root", transform, false).gameObject;
        m_inventoryRoot.AddComponent<UIGroupHandler>();
        Transform playerPanel = GuiParts.Rect("Player", m_inventoryRoot.transform);
        Transform info = GuiParts.Rect("Info", playerPanel);
        string[] row = { "Texts", "Skills", "Trophies", "Achievements", "PVP" };
        for (int i = 0; i < row.Length; i++) GuiParts.Button(row[i], info, (i - 2) * 90f);
        m_armor = GuiParts.Label("Armor", playerPanel, "0");
        m_armor.rectTransform.anchoredPosition = new Vector2(0f, 120f);   // above the Info row

        m_skillsDialog = GuiParts.Rect("SkillsDialog", m_inventoryRoot.transform, false).gameObject.AddComponent<SkillsDialog>();
        Button close = GuiParts.Button("Close", m_skillsDialog.transform, 0f);
        UIGamePad pad = close.gameObject.AddComponent<UIGamePad>();
        pad.m_zinputKey = "JoyButtonB";
        pad.m_hint = GuiParts.Hint(close.transform, "JoyButtonB");
        close.onClick.AddListener(() => m_skillsDialog.gameObject.SetActive(false));
        info.Find("Skills").GetComponent<Button>().onClick.AddListener(() => m_skillsDialog.gameObject.SetActive(true));
    }

    private void Update()
    {
        if (IsVisible() && Player.m_localPlayer != null) UpdateCharacterStats(Player.m_localPlayer);
    }

    public static bool IsVisible() => instance != null && instance.m_inventoryRoot.activeSelf;

    public void Show(Container container, int activeGroup = 1)
    {
        m_currentContainer = container;
        m_activeGroup = activeGroup;
        m_inventoryRoot.SetActive(true);
    }

    public void Hide()
    {
        m_skillsDialog.gameObject.SetActive(false);
        m_inventoryRoot.SetActive(false);
        m_currentContainer = null;
    }

    public void UpdateCharacterStats(Player player) => m_armor.text = player.GetBodyArmor().ToString();
}

// The key hint bars; each frame the one that fits the current state shows.
public class KeyHints : MonoBehaviour
{
    public static KeyHints instance;
    public bool m_keyHintsEnabled = true;
    public GameObject m_combatHints;
    public GameObject m_buildHints;
    public GameObject m_inventoryHints;
    public GameObject m_inventoryWithContainerHints;
    public GameObject m_fishingHints;
    public GameObject m_barberHints;
    public GameObject m_radialHints;

    // A hint bar holding one key badge.
    private GameObject Bar(string name)
    {
        RectTransform bar = GuiParts.Rect(name, transform, false);
        GuiParts.Label("Key", GuiParts.Image("key_bkg", GuiParts.Rect("Hint", bar)).transform, "");
        return bar.gameObject;
    }

    private void Awake()
    {
        instance = this;
        // The bars sit at the screen's bottom right, clear of the inventory.
        var rt = (RectTransform)transform;
        rt.anchorMin = rt.anchorMax = new Vector2(1f, 0f);
        rt.anchoredPosition = new Vector2(-200f, 60f);
        m_combatHints = Bar("CombatHints");
        m_buildHints = Bar("BuildHints");
        m_inventoryHints = Bar("InventoryHints");
        m_inventoryWithContainerHints = Bar("InventoryWithContainerHints");
        m_fishingHints = Bar("FishingHints");
        m_barberHints = Bar("BarberHints");
        m_radialHints = Bar("RadialHints");
    }

    private void Update() => UpdateHints();

    public void UpdateHints()
    {
        bool on = m_keyHintsEnabled && Player.m_localPlayer != null;
        bool inventory = InventoryGui.IsVisible();
        bool container = inventory && InventoryGui.instance.m_currentContainer != null;
        m_inventoryHints.SetActive(on && inventory && !container);
        m_inventoryWithContainerHints.SetActive(on && container);
        m_combatHints.SetActive(on && !inventory);
        // The build, fishing and barber bars always stay hidden here, unlike the game, which shows
        // them while building, fishing or at the barber.
        m_buildHints.SetActive(false);
        m_fishingHints.SetActive(false);
        m_barberHints.SetActive(false);
        m_radialHints.SetActive(on && Hud.InRadial());
    }
}

// Numbers over hits: each text lives for its duration, then goes.
public class DamageText : MonoBehaviour
{
    public enum TextType { Normal, Resistant, Weak, Immune, Heal, TooHard, Blocked, Bonus }

    public class WorldTextInstance
    {
        public Vector3 m_worldPos;
        public GameObject m_gui;
        public TMP_Text m_textField;
        public float m_timer;
        public float m_duration;
    }

    public static DamageText instance;
    public float m_textDuration = 1.5f;
    public float m_maxTextDistance = 30f;
    public float m_smallFontDistance = 10f;
    public int m_largeFontSize = 18;
    public int m_smallFontSize = 14;
    public List<WorldTextInstance> m_worldTexts = new();

    private void Awake() => instance = this;

    public void ShowText(HitData.DamageModifier type, Vector3 pos, float dmg, bool player = false) =>
        ShowText(type switch
        {
            HitData.DamageModifier.Immune => TextType.Immune,
            HitData.DamageModifier.Resistant or HitData.DamageModifier.VeryResistant or HitData.DamageModifier.SlightlyResistant => TextType.Resistant,
            HitData.DamageModifier.Weak or HitData.DamageModifier.VeryWeak or HitData.DamageModifier.SlightlyWeak => TextType.Weak,
            _ => TextType.Normal,
        }, pos, dmg, player);

    public void ShowText(TextType type, Vector3 pos, float dmg, bool player = false) =>
        ShowText(type, pos, Mathf.CeilToInt(dmg).ToString(), player);

    public void ShowText(TextType type, Vector3 pos, string text, bool player = false)
    {
        Transform eye = GameCamera.instance != null ? GameCamera.instance.transform : Player.m_localPlayer != null ? Player.m_localPlayer.transform : null;
        float distance = eye != null ? Vector3.Distance(eye.position, pos) : 0f;
        if (distance > m_maxTextDistance) return;
        AddInworldText(type, pos, distance, text, player);
    }

    public void AddInworldText(TextType type, Vector3 pos, float distance, string text, bool mySelf)
    {
        TMP_Text field = GuiParts.Label("WorldText", transform, text);
        field.raycastTarget = false;   // a floating number never takes the pointer from the UI under it
        field.fontSize = distance <= m_smallFontDistance ? m_largeFontSize : m_smallFontSize;
        field.color = type switch
        {
            TextType.Heal => Color.green,
            TextType.Weak => Color.yellow,
            TextType.Immune or TextType.Resistant or TextType.TooHard or TextType.Blocked => Color.gray,
            _ => mySelf ? Color.red : Color.white,
        };
        m_worldTexts.Add(new WorldTextInstance { m_worldPos = pos, m_gui = field.gameObject, m_textField = field, m_duration = m_textDuration });
    }

    /// <summary>
    /// Only the timer and m_worldPos change here; the label is never placed at its world point on
    /// screen or faded. The game's DamageText projects each text through the camera every frame.
    /// </summary>
    private void LateUpdate()
    {
        for (int i = m_worldTexts.Count - 1; i >= 0; i--)
        {
            WorldTextInstance text = m_worldTexts[i];
            text.m_timer += Time.deltaTime;
            text.m_worldPos += Vector3.up * Time.deltaTime;
            if (text.m_timer < text.m_duration) continue;
            Destroy(text.m_gui);
            m_worldTexts.RemoveAt(i);
        }
    }
}

// The player camera: follows the local player and applies the field of view each frame.
public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;
    public Camera m_camera;
    public Camera m_skyCamera;
    public float m_fov = 65f;
    public float m_distance = 4f;

    private void Awake()
    {
        instance = this;
        m_camera = gameObject.AddComponent<Camera>();
        var sky = new GameObject("SkyCamera");
        sky.transform.SetParent(transform, false);
        m_skyCamera = sky.AddComponent<Camera>();
    }

    private void LateUpdate() => UpdateCamera(Time.unscaledDeltaTime);

    /// <summary>
    /// dt is ignored, and the camera sits at a fixed offset behind and above the player, with no
    /// orbit, zoom or collision, unlike the game's camera.
    /// </summary>
    public void UpdateCamera(float dt)
    {
        Player player = Player.m_localPlayer;
        if (player != null) transform.position = player.transform.position + Vector3.up * 2f - player.transform.forward * m_distance;
        m_camera.fieldOfView = m_fov;
        m_skyCamera.fieldOfView = m_fov;
    }
}

// The game's text entry dialog: asks a receiver's text; OnEnter hands the typed text to it.
public class TextInput : MonoBehaviour
{
    public static TextInput instance;
    public GameObject m_panel;
    public TMP_Text m_topic;
    public TextReceiver m_queuedSign;
    public bool m_visibleFrame;
    public int m_charLimit;
    public string m_text = "";

    private void Awake()
    {
        instance = this;
        m_panel = GuiParts.Rect("panel", transform, false).gameObject;
        m_topic = GuiParts.Label("topic", m_panel.transform, "");
    }

    public void RequestText(TextReceiver sign, string topic, int charLimit)
    {
        m_queuedSign = sign;
        m_charLimit = charLimit;
        m_topic.text = Localization.instance.Localize(topic);
        m_text = sign.GetText();
        m_panel.SetActive(true);
        m_visibleFrame = true;
    }

    public void OnEnter(string text)
    {
        TextReceiver sign = m_queuedSign;
        Hide();
        if (sign != null) sign.SetText(m_charLimit > 0 && text.Length > m_charLimit ? text.Substring(0, m_charLimit) : text);
    }

    public void Hide()
    {
        m_queuedSign = null;
        m_panel.SetActive(false);
        m_visibleFrame = false;
    }
}
