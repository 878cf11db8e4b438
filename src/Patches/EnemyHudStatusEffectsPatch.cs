/*
 * Builds a row of status-effect icons the first time EnemyHud.ShowHud shows a character's bar, and
 * records it in _tracked keyed by that Character. For non-player characters with a positive armour
 * share, it also adds three stacked armour strips. Tick is called from the local player's Update.
 * It reads each character's ZDO flags to show, pack and fade the icons, resizes the armour strips,
 * and drops entries whose character or first icon has been destroyed. Layout values come from
 * HealthBarStatusEffects config for each bar kind, and Init subscribes to those settings so
 * existing rows follow edits. Each row holds one slot for each entry present when it was built.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using Integration;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Patches;

/// <summary>Adds a row of status-effect icons and creature armour strips to enemy health bars.</summary>
[HarmonyPatch(typeof(EnemyHud), "ShowHud")]
internal static class EnemyHudStatusEffectsPatch
{
    /// <summary>
    /// When an effect has at most 3 seconds left, its icon alpha swings between 0.15 and 1 along a
    /// cosine at 6 radians per second, a full cycle of about 1.05 seconds.
    /// </summary>
    private const float FlashMinAlpha = 0.15f;
    private const float FlashSpeed = 6f;
    private const float FlashThresholdSeconds = 3f;

    /// <summary>
    /// Colours of the three armour strips, which are drawn over one another. Lost spans the base
    /// share, Others spans the share blocked with no viewer, and Mine spans the share blocked
    /// against the local player and their weapon.
    /// </summary>
    private static readonly Color MineColor = new Color(0.92f, 0.92f, 0.92f, 1f);
    private static readonly Color OthersColor = new Color(0.55f, 0.55f, 0.55f, 1f);
    private static readonly Color LostColor = new Color(0.28f, 0.28f, 0.28f, 1f);

    /// <summary>
    /// Entries are added only by Postfix and removed only by Tick once their character or first
    /// icon is destroyed.
    /// </summary>
    private static readonly Dictionary<Character, TrackedHud> _tracked = new Dictionary<Character, TrackedHud>();

    /// <summary>
    /// Bosses are classified before players, and any character that is neither is treated as a
    /// creature.
    /// </summary>
    private static BarKind KindOf(Character c) =>
        c.IsBoss() ? BarKind.Boss : c.IsPlayer() ? BarKind.Player : BarKind.Creature;

    /// <summary>
    /// Config values are read on every call, so callers always get the current settings.
    /// </summary>
    private static (float Scale, float Spacing, float X, float Y) LayoutFor(BarKind kind) => kind switch
    {
        BarKind.Boss => (HealthBarStatusEffects.BossIconScale.Value, HealthBarStatusEffects.BossIconSpacing.Value,
            HealthBarStatusEffects.BossIconXOffset.Value, HealthBarStatusEffects.BossIconYOffset.Value),
        BarKind.Player => (HealthBarStatusEffects.PlayerIconScale.Value, HealthBarStatusEffects.PlayerIconSpacing.Value,
            HealthBarStatusEffects.PlayerIconXOffset.Value, HealthBarStatusEffects.PlayerIconYOffset.Value),
        _ => (HealthBarStatusEffects.IconScale.Value, HealthBarStatusEffects.IconSpacing.Value,
            HealthBarStatusEffects.IconXOffset.Value, HealthBarStatusEffects.IconYOffset.Value),
    };

    public static void Init()
    {
        HealthBarStatusEffects.IconScale.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.IconSpacing.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.IconXOffset.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.IconYOffset.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.PlayerIconScale.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.PlayerIconSpacing.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.PlayerIconXOffset.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.PlayerIconYOffset.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.BossIconScale.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.BossIconSpacing.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.BossIconXOffset.SettingChanged += OnLayoutConfigChanged;
        HealthBarStatusEffects.BossIconYOffset.SettingChanged += OnLayoutConfigChanged;
    }

    /// <summary>
    /// Re-applies position and scale to existing rows. Spacing is not applied here, but Tick
    /// re-reads it every frame when it places visible icons.
    /// </summary>
    private static void OnLayoutConfigChanged(object sender, EventArgs e)
    {
        foreach (TrackedHud tracked in _tracked.Values)
        {
            var (scale, _, x, y) = LayoutFor(tracked.Kind);
            if (tracked.Row != null) tracked.Row.anchoredPosition = new Vector2(x, y);
            foreach (IconSlot slot in tracked.Slots)
            {
                if (slot.Rect != null) slot.Rect.localScale = Vector3.one * scale;
            }
        }
    }

    /// <summary>
    /// A HUD is built at most once per character. Every early return happens before _tracked is
    /// written, so a later ShowHud call retries the build.
    /// </summary>
    private static void Postfix(EnemyHud __instance, Character c, bool isMount)
    {
        if (isMount || c == null || _tracked.ContainsKey(c)) return;

        IReadOnlyList<HealthBarStatusEffects.Entry> entries = HealthBarStatusEffects.Entries;
        if (entries.Count == 0) return;

        Hud hud = Hud.instance;
        RectTransform template = hud != null ? hud.m_statusEffectTemplate : null;
        if (template == null) return;

        GameObject gui = FindHudGui(__instance, c);
        if (gui == null) return;

        BarKind kind = KindOf(c);
        var (scale, spacing, x, y) = LayoutFor(kind);

        // Falls back to the GUI root when the HUD has no child named Health.
        RectTransform healthAnchor = gui.transform.Find("Health") as RectTransform ?? gui.transform as RectTransform;
        RectTransform row = new GameObject("TT_StatusEffects", typeof(RectTransform)).GetComponent<RectTransform>();
        row.SetParent(healthAnchor, false);
        // Anchoring to the bar's right-middle edge with a left-middle pivot makes the row start at
        // the bar's right edge and grow rightward, offset by x and y.
        row.anchorMin = row.anchorMax = new Vector2(1f, 0.5f);
        row.pivot = new Vector2(0f, 0.5f);
        row.anchoredPosition = new Vector2(x, y);

        var tracked = new TrackedHud { Row = row, Kind = kind };
        if (kind != BarKind.Player)
        {
            // Players never get armour strips, and neither does a character with a zero share.
            // ArmorBar then stays null, and UpdateArmorBar returns immediately for that HUD.
            tracked.BaseArmor = Balance.CreatureArmorDatabase.GetShare(c);
            if (tracked.BaseArmor > 0f)
            {
                tracked.HealthRect = healthAnchor;
                // Creation order is draw order in Unity UI, so the Mine strip renders on top and
                // Lost at the bottom.
                tracked.LostBar = CreateArmorBar(healthAnchor, "TT_CreatureArmorLost", LostColor);
                tracked.ArmorBar = CreateArmorBar(healthAnchor, "TT_CreatureArmor", OthersColor);
                tracked.PiercedBar = CreateArmorBar(healthAnchor, "TT_CreatureArmorMine", MineColor);
            }
        }

        for (int i = 0; i < entries.Count; i++)
        {
            // Each slot is a clone of the player HUD's status-effect template and starts hidden.
            // Its index position here is only provisional, because Tick repacks the active slots.
            RectTransform slotRect = UnityEngine.Object.Instantiate(template, row);
            slotRect.anchoredPosition = new Vector2(i * spacing, 0f);
            slotRect.localScale = Vector3.one * scale;
            slotRect.gameObject.SetActive(false);

            // The true argument also reaches inactive children, so every text element is hidden
            // and only the icon shows.
            foreach (TMP_Text text in slotRect.GetComponentsInChildren<TMP_Text>(true))
                text.gameObject.SetActive(false);

            Transform cooldown = slotRect.Find("Cooldown");
            if (cooldown != null) cooldown.gameObject.SetActive(false);

            Image icon = slotRect.Find("Icon")?.GetComponent<Image>();
            // If the template has no Icon child, icon stays null and Tick skips fading for that
            // slot.
            if (icon != null) icon.sprite = HealthBarStatusEffects.ResolveIcon(entries[i].IconId);

            // The expiry ZDO key is computed once here rather than every frame.
            tracked.Slots.Add(new IconSlot
            {
                Hash = entries[i].Hash,
                ExpiryKey = HealthBarStatusEffects.ExpiryZdoKey(entries[i].Hash),
                Persistent = entries[i].Persistent,
                Rect = slotRect,
                Icon = icon
            });
        }

        _tracked[c] = tracked;
    }

    /// <summary>
    /// Returns null when EnemyHud has no entry for the character.
    /// </summary>
    private static GameObject FindHudGui(EnemyHud instance, Character c)
    {
        return instance.m_huds.TryGetValue(c, out EnemyHud.HudData data) ? data.m_gui : null;
    }

    /// <summary>
    /// Calls made from other players' Update are ignored, so the work runs once per frame.
    /// </summary>
    public static void Tick(Player instance)
    {
        if (instance != Player.m_localPlayer || _tracked.Count == 0) return;

        // Stale keys are collected and removed after the loop, because changing a Dictionary while
        // enumerating it throws.
        List<Character> stale = null;
        bool showArmor = HealthBarStatusEffects.ShowArmorBar.Value;
        // A missing weapon or missing shared data falls back to SkillType.None.
        Skills.SkillType weaponSkill = instance.GetCurrentWeapon()?.m_shared?.m_skillType ?? Skills.SkillType.None;
        bool showOnPlayers = HealthBarStatusEffects.ShowOnPlayers.Value;
        bool showOnCreatures = HealthBarStatusEffects.ShowOnCreatures.Value;
        bool showOnBosses = HealthBarStatusEffects.ShowOnBosses.Value;

        foreach (KeyValuePair<Character, TrackedHud> pair in _tracked)
        {
            Character character = pair.Key;
            TrackedHud tracked = pair.Value;

            // Unity's overloaded equality makes a destroyed character or slot compare equal to
            // null, which marks the entry stale.
            if (character == null || tracked.Slots.Count == 0 || tracked.Slots[0].Rect == null)
            {
                (stale ??= new List<Character>()).Add(character);
                continue;
            }

            // Armour strips are updated before the per-kind icon check, so hiding icons for a kind
            // does not hide its strips; those follow ShowArmorBar alone.
            UpdateArmorBar(tracked, character, instance, weaponSkill, showArmor);

            bool show = tracked.Kind switch
            {
                BarKind.Player => showOnPlayers,
                BarKind.Boss => showOnBosses,
                _ => showOnCreatures,
            };

            // When icons are disabled for this kind, every slot is hidden and the flag reads are
            // skipped.
            if (!show)
            {
                foreach (IconSlot slot in tracked.Slots)
                {
                    if (slot.Rect.gameObject.activeSelf) slot.Rect.gameObject.SetActive(false);
                }
                continue;
            }

            // Without a ZDO, every slot reads as inactive.
            ZDO zdo = character.m_nview != null ? character.m_nview.GetZDO() : null;
            float spacing = LayoutFor(tracked.Kind).Spacing;
            int visible = 0;

            foreach (IconSlot slot in tracked.Slots)
            {
                bool active = zdo != null && zdo.GetBool(HealthBarStatusEffects.ZdoKey(slot.Hash), false);
                // On a visibility change, the flash resets and a hidden icon is restored to opaque
                // white, so it reappears at full alpha.
                if (slot.Rect.gameObject.activeSelf != active)
                {
                    slot.Rect.gameObject.SetActive(active);
                    if (!active && slot.Icon != null) slot.Icon.color = Color.white;
                    slot.FlashStart = -1f;
                }

                if (!active) continue;

                // Active icons are packed left with no gaps. If only slots 0 and 2 are active,
                // slot 2 sits at 1 × spacing.
                slot.Rect.anchoredPosition = new Vector2(visible * spacing, 0f);
                visible++;

                // Persistent effects and slots without an icon never flash.
                if (slot.Persistent || slot.Icon == null) continue;

                // A null remaining time leaves the icon at full alpha.
                float? remaining = HealthBarStatusEffects.RemainingSeconds(zdo, slot.ExpiryKey);
                float alpha = 1f;
                if (remaining.HasValue && remaining.Value <= FlashThresholdSeconds)
                {
                    // The phase starts on the first frame under the threshold, where cos(0) = 1
                    // gives t = 1 and alpha 1. The icon reaches 0.15 after about 0.52 seconds.
                    if (slot.FlashStart < 0f) slot.FlashStart = Time.time;
                    float t = (Mathf.Cos((Time.time - slot.FlashStart) * FlashSpeed) + 1f) * 0.5f;
                    alpha = Mathf.Lerp(FlashMinAlpha, 1f, t);
                }
                else
                {
                    slot.FlashStart = -1f;
                }
                slot.Icon.color = new Color(1f, 1f, 1f, alpha);
            }
        }

        if (stale == null) return;
        foreach (Character character in stale) _tracked.Remove(character);
    }

    /// <summary>
    /// Strips start hidden. The vertical offset is read only here, so later offset edits do not
    /// move existing strips, while the height is re-read on every update.
    /// </summary>
    private static RectTransform CreateArmorBar(RectTransform healthAnchor, string name, Color color)
    {
        RectTransform bar = UI.UiFactory.CreateStrip(healthAnchor, name, color,
            HealthBarStatusEffects.ArmorBarOffsetY.Value, HealthBarStatusEffects.ArmorBarHeight.Value);
        bar.gameObject.SetActive(false);
        return bar;
    }

    /// <summary>
    /// Widths are shares multiplied by pixelsPerShare, where MaxShare fills the whole health bar.
    /// For example, a 100 px bar with MaxShare 0.5 gives 200 px per share, so a base share of 0.3
    /// draws 60 px. A strip shows only when it is wider than the strip drawn above it, and the
    /// viewer strip shows when its width is positive. With show false, all widths are 0 and all
    /// three strips hide.
    /// </summary>
    private static void UpdateArmorBar(TrackedHud tracked, Character character, Player viewer, Skills.SkillType weaponSkill, bool show)
    {
        if (tracked.ArmorBar == null) return;

        // The 0.01 floor keeps a zero or negative MaxShare from dividing by zero or flipping the
        // sign.
        float pixelsPerShare = tracked.HealthRect.rect.width / Mathf.Max(0.01f, Balance.CreatureArmor.MaxShare);
        float height = HealthBarStatusEffects.ArmorBarHeight.Value;
        float baseWidth = show ? tracked.BaseArmor * pixelsPerShare : 0f;
        float blockedWidth = show ? Balance.CreatureArmor.BlockedShare(tracked.BaseArmor, character, null, Skills.SkillType.None) * pixelsPerShare : 0f;
        float mineWidth = show ? Balance.CreatureArmor.BlockedShare(tracked.BaseArmor, character, viewer, weaponSkill) * pixelsPerShare : 0f;

        SetBar(tracked.LostBar, baseWidth > blockedWidth, baseWidth, height);
        SetBar(tracked.ArmorBar, blockedWidth > mineWidth, blockedWidth, height);
        SetBar(tracked.PiercedBar, mineWidth > 0f, mineWidth, height);
    }

    /// <summary>
    /// SetActive is called only on a real change, and the size is written only while the strip is
    /// visible.
    /// </summary>
    private static void SetBar(RectTransform bar, bool visible, float width, float height)
    {
        if (bar.gameObject.activeSelf != visible) bar.gameObject.SetActive(visible);
        if (visible) bar.sizeDelta = new Vector2(width, height);
    }

    /// <summary>
    /// A FlashStart below zero means the slot is not currently flashing.
    /// </summary>
    private class IconSlot
    {
        public int Hash;
        public string ExpiryKey;
        public bool Persistent;
        public RectTransform Rect;
        public Image Icon;
        public float FlashStart = -1f;
    }

    /// <summary>
    /// HealthRect and the three strips stay null for players and for zero-armour characters.
    /// </summary>
    private class TrackedHud
    {
        public RectTransform Row;
        public BarKind Kind;
        public RectTransform LostBar;
        public RectTransform ArmorBar;
        public RectTransform PiercedBar;
        public RectTransform HealthRect;
        public float BaseArmor;
        public List<IconSlot> Slots = new List<IconSlot>();
    }

    private enum BarKind
    {
        Creature = 0,
        Player = 1,
        Boss = 2,
    }
}
