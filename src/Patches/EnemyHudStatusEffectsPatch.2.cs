/*
 * Adds a row of status-effect icons, and for armored non-player targets a three-layer armor strip,
 * to the health bars that EnemyHud shows. A Harmony postfix on EnemyHud.ShowHud builds this UI
 * once per Character and records it in _tracked. Tick runs from the local player's update. It
 * reads each character's ZDO flags to show icons and pack them left, flashes icons that are about
 * to expire, resizes the armor strips, and drops entries whose character or UI has been destroyed.
 * Init subscribes to the twelve layout settings so that rows already built move and rescale live.
 */
using System.Collections.Generic;
using HarmonyLib;
using Integration;
using UnityEngine;
using UnityEngine.UI;

namespace Patches
{
    [HarmonyPatch(typeof(EnemyHud), nameof(EnemyHud.ShowHud))]
    static class EnemyHudStatusEffectsPatch
    {
        /// <summary>
        /// Icons that are about to expire pulse between this alpha and 1. FlashSpeed is the rate in
        /// radians per second passed to Mathf.Cos, so one full pulse takes 2π/6, about 1.05 s.
        /// </summary>
        const float FlashMinAlpha = 0.15f;
        const float FlashSpeed = 6f;

        /// <summary>
        /// Creature armor colors. The dark strip shows base armor beyond the share blocked with no
        /// viewer or skill. The mid-gray strip shows that share beyond the share blocked against
        /// the viewer's weapon skill. The light strip shows the viewer's share.
        /// </summary>
        static readonly Color MineColor = new Color(0.92f, 0.92f, 0.92f, 1f);
        static readonly Color OthersColor = new Color(0.55f, 0.55f, 0.55f, 1f);
        static readonly Color LostColor = new Color(0.28f, 0.28f, 0.28f, 1f);

        /// <summary>
        /// Chooses which config group supplies the layout and the show-on setting for a character.
        /// </summary>
        enum BarKind { Creature, Player, Boss }

        /// <summary>
        /// There is one slot per HealthBarStatusEffects entry. Hash selects the ZDO active flag and
        /// ExpiryKey selects the remaining-time lookup. FlashStart holds the Time.time at which the
        /// current flash began, or -1 when the icon is not flashing.
        /// </summary>
        class IconSlot
        {
            public int Hash;
            public string ExpiryKey;
            public bool Persistent;
            public RectTransform Rect;
            public Image Icon;
            public float FlashStart = -1f;
        }

        /// <summary>
        /// HealthRect and the three armor bars are set only for non-player characters whose base
        /// armor is above zero. Otherwise ArmorBar stays null and UpdateArmorBar returns at once.
        /// </summary>
        class TrackedHud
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

        /// <summary>
        /// Entries are added in Postfix and removed in Tick once the Character compares equal to
        /// null or its first slot's RectTransform is gone.
        /// </summary>
        static readonly Dictionary<Character, TrackedHud> _tracked = new Dictionary<Character, TrackedHud>();

        /// <summary>
        /// Boss is tested first, so a character that is both a boss and a player counts as Boss.
        /// </summary>
        static BarKind KindOf(Character c) => c.IsBoss() ? BarKind.Boss : c.IsPlayer() ? BarKind.Player : BarKind.Creature;

        /// <summary>
        /// Config values are read fresh on every call, so edits apply the next time layout is
        /// requested, with no cached copy to invalidate.
        /// </summary>
        static (float scale, float spacing, float x, float y) LayoutFor(BarKind kind)
        {
            switch (kind)
            {
                case BarKind.Boss:
                    return (HealthBarStatusEffects.BossIconScale.Value, HealthBarStatusEffects.BossIconSpacing.Value,
                            HealthBarStatusEffects.BossIconXOffset.Value, HealthBarStatusEffects.BossIconYOffset.Value);
                case BarKind.Player:
                    return (HealthBarStatusEffects.PlayerIconScale.Value, HealthBarStatusEffects.PlayerIconSpacing.Value,
                            HealthBarStatusEffects.PlayerIconXOffset.Value, HealthBarStatusEffects.PlayerIconYOffset.Value);
                default:
                    return (HealthBarStatusEffects.IconScale.Value, HealthBarStatusEffects.IconSpacing.Value,
                            HealthBarStatusEffects.IconXOffset.Value, HealthBarStatusEffects.IconYOffset.Value);
            }
        }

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
        /// Only the row position and the slot scale are applied here. Slot x positions are
        /// recomputed by Tick every frame using the current spacing.
        /// </summary>
        static void OnLayoutConfigChanged(object sender, System.EventArgs e)
        {
            foreach (var tracked in _tracked.Values)
            {
                var (scale, spacing, x, y) = LayoutFor(tracked.Kind);

                if (tracked.Row != null)
                    tracked.Row.anchoredPosition = new Vector2(x, y);

                for (int i = 0; i < tracked.Slots.Count; i++)
                {
                    var slotRect = tracked.Slots[i].Rect;
                    if (slotRect == null) continue;
                    slotRect.localScale = Vector3.one * scale;
                }
            }
        }

        /// <summary>
        /// Skips mounts, null characters and characters already tracked, so the UI is built once
        /// per character. It also returns early, without tracking, when there are no entries, no
        /// Hud icon template, or no EnemyHud gui for the character yet.
        /// </summary>
        static void Postfix(EnemyHud __instance, Character c, bool isMount)
        {
            if (isMount || c == null || _tracked.ContainsKey(c)) return;

            var entries = HealthBarStatusEffects.Entries;
            if (entries.Count == 0) return;

            var hud = Hud.instance;
            var iconTemplate = hud != null ? hud.m_statusEffectTemplate : null;
            if (iconTemplate == null) return;

            var barGui = FindHudGui(__instance, c);
            if (barGui == null) return;

            var kind = KindOf(c);
            var layout = LayoutFor(kind);
            float scale = layout.scale, spacing = layout.spacing, x = layout.x, y = layout.y;

            // Prefers the child named Health and falls back to the gui root. The `as` cast gives
            // null for a child without a RectTransform, which also leads to the fallback.
            var healthAnchor = barGui.transform.Find("Health") as RectTransform ?? barGui.transform as RectTransform;

            var row = new GameObject("TT_StatusEffects", typeof(RectTransform)).GetComponent<RectTransform>();
            row.SetParent(healthAnchor, false);
            // With the anchor at the right middle and the pivot at the left middle, the row starts
            // just past the bar's right edge and grows to the right. x and y are offsets from that
            // point.
            row.anchorMin = row.anchorMax = new Vector2(1f, 0.5f);
            row.pivot = new Vector2(0f, 0.5f);
            row.anchoredPosition = new Vector2(x, y);

            var tracked = new TrackedHud { Row = row, Kind = kind };

            // Players never get armor strips. Creatures and bosses get them only when the database
            // reduction is positive.
            if (kind != BarKind.Player)
            {
                tracked.BaseArmor = Balance.CreatureArmorDatabase.GetReduction(c);
                if (tracked.BaseArmor > 0f)
                {
                    tracked.HealthRect = healthAnchor;
                    // Creation order sets the draw order, with later siblings drawn on top:
                    // Pierced over Armor over Lost. All three share one left edge, so only the
                    // differences in width show.
                    tracked.LostBar = CreateArmorBar(healthAnchor, "TT_CreatureArmorLost", LostColor);
                    tracked.ArmorBar = CreateArmorBar(healthAnchor, "TT_CreatureArmor", OthersColor);
                    tracked.PiercedBar = CreateArmorBar(healthAnchor, "TT_CreatureArmorMine", MineColor);
                }
            }

            // Each slot is cloned from the vanilla status-effect icon and starts hidden. Its text
            // and cooldown children are switched off so only the sprite is shown.
            for (int i = 0; i < entries.Count; i++)
            {
                var slotRect = Object.Instantiate(iconTemplate, row);
                slotRect.anchoredPosition = new Vector2(i * spacing, 0f);
                slotRect.localScale = Vector3.one * scale;
                slotRect.gameObject.SetActive(false);

                foreach (var text in slotRect.GetComponentsInChildren<TMPro.TMP_Text>(true))
                    text.gameObject.SetActive(false);

                var cooldown = slotRect.Find("Cooldown");
                if (cooldown != null) cooldown.gameObject.SetActive(false);

                // If the clone has no Icon child with an Image, Icon stays null. Tick still shows
                // and hides that slot but never tints it.
                var icon = slotRect.Find("Icon")?.GetComponent<Image>();
                if (icon != null)
                    icon.sprite = HealthBarStatusEffects.ResolveIcon(entries[i].IconId);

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
        /// Returns null when EnemyHud has no entry for the character, and Postfix then stops
        /// without tracking it.
        /// </summary>
        static GameObject FindHudGui(EnemyHud instance, Character c)
        {
            return instance.m_huds.TryGetValue(c, out var data) ? data.m_gui : null;
        }

        public static void Tick(Player instance)
        {
            // Player.Update runs for every player, but _tracked is shared, so only the local
            // player's update drives it.
            if (instance != Player.m_localPlayer || _tracked.Count == 0) return;

            List<Character> dead = null;

            bool armorConfigured = HealthBarStatusEffects.ShowArmorBar.Value;
            // With no weapon or no shared data, SkillType.None is used, the same skill the
            // others-share calculation uses.
            var weaponSkill = instance.GetCurrentWeapon()?.m_shared?.m_skillType ?? Skills.SkillType.None;

            bool showPlayers = HealthBarStatusEffects.ShowOnPlayers.Value;
            bool showCreatures = HealthBarStatusEffects.ShowOnCreatures.Value;
            bool showBosses = HealthBarStatusEffects.ShowOnBosses.Value;

            foreach (var kv in _tracked)
            {
                var character = kv.Key;
                var tracked = kv.Value;
                // A destroyed character or a destroyed first slot marks the entry for removal.
                // Removal waits until after the loop, because changing a Dictionary during foreach
                // throws.
                if (character == null || tracked.Slots.Count == 0 || tracked.Slots[0].Rect == null)
                {
                    (dead ?? (dead = new List<Character>())).Add(character);
                    continue;
                }

                // Armor strips are updated before the show-on check, so they stay visible even
                // when icons for this kind are turned off.
                UpdateArmorBar(tracked, character, instance, weaponSkill, armorConfigured);

                bool show;
                switch (tracked.Kind)
                {
                    case BarKind.Player: show = showPlayers; break;
                    case BarKind.Boss: show = showBosses; break;
                    default: show = showCreatures; break;
                }

                if (!show)
                {
                    foreach (var s in tracked.Slots)
                        if (s.Rect.gameObject.activeSelf) s.Rect.gameObject.SetActive(false);
                    continue;
                }

                // Without a ZDO every slot reads as inactive, which hides all the icons.
                var nview = character.m_nview != null ? character.m_nview.GetZDO() : null;
                // Active icons are packed left with no gaps. For example, with spacing 30 and only
                // entries 0 and 2 active, they sit at x 0 and 30, not at 0 and 60.
                var (_, spacing, _, _) = LayoutFor(tracked.Kind);
                int slot = 0;

                foreach (var s in tracked.Slots)
                {
                    bool active = nview != null && nview.GetBool(HealthBarStatusEffects.ZdoKey(s.Hash));

                    // State changes only when the flag flips. Hiding a slot restores an opaque
                    // white tint and clears FlashStart, so an icon that reappears starts without a
                    // flash.
                    if (s.Rect.gameObject.activeSelf != active)
                    {
                        s.Rect.gameObject.SetActive(active);

                        if (!active && s.Icon != null)
                            s.Icon.color = Color.white;

                        s.FlashStart = -1f;
                    }

                    if (!active) continue;

                    s.Rect.anchoredPosition = new Vector2(slot * spacing, 0f);
                    slot++;

                    // Persistent entries never flash. Other entries flash once 3 s or less remain,
                    // and a null remaining time counts as no flash. The cosine starts at its peak,
                    // so alpha begins at 1. For example, 0.26 s in, cos(1.57) ≈ 0 gives phase 0.5
                    // and alpha ≈ 0.575.
                    if (!s.Persistent && s.Icon != null)
                    {
                        var left = HealthBarStatusEffects.RemainingSeconds(nview, s.ExpiryKey);
                        float alpha = 1f;

                        if (left.HasValue && left.Value <= 3f)
                        {
                            if (s.FlashStart < 0f) s.FlashStart = Time.time;
                            float phase = (Mathf.Cos((Time.time - s.FlashStart) * FlashSpeed) + 1f) * 0.5f;
                            alpha = Mathf.Lerp(FlashMinAlpha, 1f, phase);
                        }
                        else
                        {
                            s.FlashStart = -1f;
                        }

                        s.Icon.color = new Color(1f, 1f, 1f, alpha);
                    }
                }
            }

            if (dead == null) return;
            foreach (var key in dead) _tracked.Remove(key);
        }

        /// <summary>
        /// Builds a hidden strip that ignores raycasts, anchored to the health rect's bottom-left
        /// corner with a top-left pivot. ArmorBarOffsetY therefore places the strip's top edge
        /// relative to the health bar's bottom edge. The offset is read only here, while the height
        /// is applied again by SetBar.
        /// </summary>
        static RectTransform CreateArmorBar(RectTransform healthAnchor, string name, Color color)
        {
            var bar = new GameObject(name, typeof(RectTransform), typeof(Image)).GetComponent<RectTransform>();
            bar.SetParent(healthAnchor, false);
            bar.anchorMin = bar.anchorMax = new Vector2(0f, 0f);
            bar.pivot = new Vector2(0f, 1f);
            bar.anchoredPosition = new Vector2(0f, HealthBarStatusEffects.ArmorBarOffsetY.Value);
            bar.sizeDelta = new Vector2(0f, HealthBarStatusEffects.ArmorBarHeight.Value);

            var image = bar.GetComponent<Image>();
            image.color = color;
            image.raycastTarget = false;

            bar.gameObject.SetActive(false);
            return bar;
        }

        static void UpdateArmorBar(TrackedHud tracked, Character character, Player viewer, Skills.SkillType weaponSkill, bool show)
        {
            if (tracked.ArmorBar == null) return;

            // The ratio makes an armor share equal to MaxShare span the full health width, and Max
            // prevents division by zero. For example, a width of 200 and MaxShare 0.5 give a ratio
            // of 400, so BaseArmor 0.25 draws 100 px.
            float ratio = tracked.HealthRect.rect.width / Mathf.Max(0.01f, Balance.CreatureArmor.MaxShare);
            float height = HealthBarStatusEffects.ArmorBarHeight.Value;
            // With the setting off, all three widths are 0, so every visibility test below fails
            // and all the strips hide.
            float totalWidth = show ? tracked.BaseArmor * ratio : 0f;
            float othersWidth = show ? Balance.CreatureArmor.BlockedShare(tracked.BaseArmor, character, null, Skills.SkillType.None) * ratio : 0f;
            float minesWidth = show ? Balance.CreatureArmor.BlockedShare(tracked.BaseArmor, character, viewer, weaponSkill) * ratio : 0f;

            SetBar(tracked.LostBar, totalWidth > othersWidth, totalWidth, height);
            SetBar(tracked.ArmorBar, othersWidth > minesWidth, othersWidth, height);
            SetBar(tracked.PiercedBar, minesWidth > 0f, minesWidth, height);
        }

        /// <summary>
        /// Changes the active state only when it differs, and resizes only visible strips. The
        /// height is applied on every call, so ArmorBarHeight edits take effect live.
        /// </summary>
        static void SetBar(RectTransform bar, bool visible, float width, float height)
        {
            if (bar.gameObject.activeSelf != visible)
                bar.gameObject.SetActive(visible);

            if (visible)
                bar.sizeDelta = new Vector2(width, height);
        }
    }
}
