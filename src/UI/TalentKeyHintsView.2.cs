using System;
using Integration;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Key hint strip of the talent window. Builds copies of the vanilla inventory key-hint badge
    /// next to localized labels; a separate gamepad variant shows button glyphs.
    /// </summary>
    internal static class TalentKeyHintsView
    {
        /// <summary>
        /// _root and _gamepadRoot are built together, so a non-null _root means both bars exist for
        /// the current _builtFor.
        /// </summary>
        private static GameObject _root;
        private static GameObject _gamepadRoot;
        private static KeyHints _builtFor;
        /// <summary>
        /// Remembers a failed template search for the current KeyHints, so the warning is logged
        /// once and the hierarchy isn't rescanned on every call.
        /// </summary>
        private static bool _templateMissing;

        /// <summary>
        /// Builds the strip under <paramref name="keyHints"/> if needed (a no-op afterwards). False
        /// when the vanilla template doesn't exist (an unexpected hierarchy / a mod rebuilt
        /// KeyHints).
        /// </summary>
        public static bool EnsureBuilt(KeyHints keyHints)
        {
            if (keyHints == null) return false;
            // Reference comparison against the cached instance: any other KeyHints (or a destroyed
            // one being replaced) resets all cached state before building again.
            if (_builtFor != keyHints)
            {
                // A new KeyHints instance: the old copies are gone along with the previous one.
                _root = null;
                _gamepadRoot = null;
                _templateMissing = false;
                _builtFor = keyHints;
            }
            if (_root != null) return true;
            // A missing template stays missing until a different KeyHints instance arrives;
            // returning early keeps the search and log from repeating each frame.
            if (_templateMissing) return false;

            GameObject template = FindBadgeTemplate(keyHints);
            if (template == null)
            {
                _templateMissing = true;
                Jotunn.Logger.LogWarning("Could not find the vanilla key hint badge below KeyHints.m_inventoryHints — the talent window's key hint bar stays hidden.");
                return false;
            }

            // The mouse bar needs the vanilla badge template; the gamepad bar does not, but both
            // are only built once the template is found.
            _root = Build(keyHints, template).gameObject;
            _gamepadRoot = BuildGamepad(keyHints).gameObject;
            return true;
        }

        /// <summary>Shows/hides the bar — mouse entries or gamepad entries per the active device.</summary>
        public static void SetVisible(bool visible)
        {
            // The device is read on every call, so the bar follows a switch between mouse and
            // gamepad as long as SetVisible keeps being called.
            bool gamepad = ZInput.IsGamepadActive();
            // At most one of the two bars is active; both are hidden when visible is false.
            SetActive(_root, visible && !gamepad);
            SetActive(_gamepadRoot, visible && gamepad);
        }

        private static void SetActive(GameObject go, bool active)
        {
            // Only calls SetActive when the state changes, so repeated per-frame calls don't
            // toggle the object.
            if (go != null && go.activeSelf != active) go.SetActive(active);
        }

        /// <summary>The badge element with its rounded background: a "keyhint_button..." sprite, else a "key_bkg..." image.</summary>
        private static GameObject FindBadgeTemplate(KeyHints keyHints)
        {
            GameObject container = keyHints.m_inventoryHints;
            if (container == null) return null;

            GameObject rectFallback = null;
            // Inactive children are included (true), since the vanilla hints may be hidden when
            // the talent window builds its bar.
            foreach (Image image in container.GetComponentsInChildren<Image>(true))
            {
                // A sprite match returns immediately and wins over any earlier name match; only
                // the first "key_bkg" image is kept as the fallback.
                if (image.sprite != null && image.sprite.name.StartsWith("keyhint_button"))
                    return image.gameObject;
                if (rectFallback == null && image.name.StartsWith("key_bkg"))
                    rectFallback = image.gameObject;
            }
            // Null when neither pattern matches; EnsureBuilt treats that as a missing template.
            return rectFallback;
        }

        /// <summary>
        /// Mouse/keyboard bar: copied anchors/pivot (so the bar sits where the vanilla hints are)
        /// and a right-aligned HLG.
        /// </summary>
        private static RectTransform Build(KeyHints keyHints, GameObject badgeTemplate)
        {
            TalentUiLayout layout = TalentUiLayout.Default;
            RectTransform bar = BuildStrip(keyHints, "TalentTree_KeyHints", layout);

            AddEntry(bar, badgeTemplate, layout, modifierKey: null, key: VanillaKey("$button_mouse0"), label: JotunnLocalization.T("tt_ui_keyhint_show_talent"));
            AddEntry(bar, badgeTemplate, layout, modifierKey: VanillaKey("$button_lshift"), key: VanillaKey("$button_mouse0"), label: JotunnLocalization.T("tt_ui_keyhint_all_ranks"));
            AddEntry(bar, badgeTemplate, layout, modifierKey: VanillaKey("$button_lctrl"), key: VanillaKey("$button_mouse0"), label: JotunnLocalization.T("tt_ui_keyhint_deselect_all"));
            // The wheel caption is a translated text of its own, not a vanilla key token, so it
            // goes through JotunnLocalization instead of VanillaKey.
            AddEntry(bar, badgeTemplate, layout, modifierKey: null, key: JotunnLocalization.T("tt_ui_keyhint_wheel_key"), label: JotunnLocalization.T("tt_ui_keyhint_zoom")); // custom text, not a vanilla key token

            // Built hidden; SetVisible decides which bar to show.
            bar.gameObject.SetActive(false);
            return bar;
        }

        /// <summary>
        /// Gamepad variant of the bar: glyph+text entries.
        /// </summary>
        private static RectTransform BuildGamepad(KeyHints keyHints)
        {
            TalentUiLayout layout = TalentUiLayout.Default;
            RectTransform bar = BuildStrip(keyHints, "TalentTree_KeyHints_Gamepad", layout);

            AddGamepadEntry(bar, layout, "tt_ui_keyhint_select_talent", "leftStick");
            AddGamepadEntry(bar, layout, "tt_ui_deselect", "JoyButtonY");
            AddGamepadEntry(bar, layout, "tt_ui_keyhint_sector", "JoyTabLeft", "JoyTabRight");
            AddGamepadEntry(bar, layout, "tt_ui_keyhint_pan", "rightStick");
            AddGamepadEntry(bar, layout, "tt_ui_keyhint_zoom", "JoyMapZoomIn", "JoyMapZoomOut");

            bar.gameObject.SetActive(false);
            return bar;
        }

        /// <summary>Shared bar shell (anchors off the vanilla container + right-aligned HLG).</summary>
        private static RectTransform BuildStrip(KeyHints keyHints, string name, TalentUiLayout layout)
        {
            RectTransform bar = UiFactory.CreateRect(name, keyHints.transform);
            // Anchors, pivot and offset copied from the vanilla container: the bar lands in the
            // same place the inventory keeps its key hints.
            CopyRect(keyHints.m_inventoryHints.transform as RectTransform, bar);

            HorizontalLayoutGroup hlg = bar.gameObject.AddComponent<HorizontalLayoutGroup>();
            // Right-aligned with no forced expansion: entries keep their preferred widths and line
            // up from the right edge.
            hlg.childAlignment = TextAnchor.MiddleRight;
            hlg.spacing = layout.KeyHintEntrySpacing;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            return bar;
        }

        /// <summary>One gamepad entry: "[glyph(s)] Label" (glyph = <see cref="GamepadGlyph"/>).</summary>
        private static void AddGamepadEntry(RectTransform parent, TalentUiLayout layout, string labelKey, params string[] glyphs)
        {
            string label = JotunnLocalization.T(labelKey);

            RectTransform entry = UiFactory.CreateRect("Hint_" + label, parent);
            TMP_Text glyphText = GamepadHints.CreateText(entry, "Glyph");
            // Without a glyph text the entry would be a bare label, so it is removed entirely and
            // the bar simply has one entry fewer.
            if (glyphText == null)
            {
                UnityEngine.Object.Destroy(entry.gameObject);
                return;
            }

            HorizontalLayoutGroup hlg = entry.gameObject.AddComponent<HorizontalLayoutGroup>();
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.spacing = layout.KeyHintPartSpacing;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            glyphText.textWrappingMode = TextWrappingModes.NoWrap;
            // Several glyph names (e.g. tab left + tab right) are all handed to one GamepadGlyph,
            // shown in a single text.
            glyphText.gameObject.AddComponent<GamepadGlyph>().Set(string.Empty, glyphs);

            AddLabel(entry, layout, "Label", label);
        }

        /// <summary>Position copied from the source rect.</summary>
        private static void CopyRect(RectTransform source, RectTransform target)
        {
            if (source == null) return;
            target.anchorMin = source.anchorMin;
            target.anchorMax = source.anchorMax;
            target.pivot = source.pivot;
            target.anchoredPosition = source.anchoredPosition;
            target.sizeDelta = source.sizeDelta;
            target.localScale = source.localScale;
        }

        /// <summary>One entry: [Modifier +] Key + Label — the key may also be a custom caption.</summary>
        private static void AddEntry(RectTransform parent, GameObject badgeTemplate, TalentUiLayout layout, string modifierKey, string key, string label)
        {
            RectTransform entry = UiFactory.CreateRect("Hint_" + label, parent);
            HorizontalLayoutGroup hlg = entry.gameObject.AddComponent<HorizontalLayoutGroup>();
            hlg.childAlignment = TextAnchor.MiddleLeft;
            hlg.spacing = layout.KeyHintPartSpacing;
            hlg.childControlWidth = true;
            hlg.childControlHeight = true;
            hlg.childForceExpandWidth = false;
            hlg.childForceExpandHeight = false;

            // A null modifier means a single-key entry with no "+" separator.
            if (modifierKey != null)
            {
                AddBadge(entry, badgeTemplate, modifierKey);
                AddLabel(entry, layout, "Plus", "+");
            }
            AddBadge(entry, badgeTemplate, key);
            AddLabel(entry, layout, "Label", label);
        }

        private static void AddBadge(RectTransform parent, GameObject badgeTemplate, string caption)
        {
            // worldPositionStays false keeps the template's local layout under the new parent;
            // SetActive(true) matters because the template may come from a hidden hierarchy.
            GameObject badge = UnityEngine.Object.Instantiate(badgeTemplate, parent, false);
            badge.name = "Key";
            badge.SetActive(true);

            TMP_Text tmp = badge.GetComponentInChildren<TMP_Text>(true);
            // A badge without TMP text keeps the template's caption.
            if (tmp != null) tmp.text = caption;
        }

        private static void AddLabel(RectTransform parent, TalentUiLayout layout, string name, string caption)
        {
            Text text = UiFactory.CreateText(parent, name, caption, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), Vector2.zero, Vector2.zero,
                GUIManager.Instance.AveriaSerifBold, layout.KeyHintFontSize, Color.white, true, Color.black).Item2;
            text.alignment = TextAnchor.MiddleLeft;
            text.horizontalOverflow = HorizontalWrapMode.Overflow;
        }

        /// <summary>Keys come from Valheim's own localization tokens.</summary>
        private static string VanillaKey(string token) => Localization.instance != null ? Localization.instance.Localize(token) : token;
    }
}
