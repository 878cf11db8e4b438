using Core;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    /// <summary>
    /// Puts a <see cref="UIGamePad"/> on a button, with a gamepad glyph hint cloned
    /// from the container the vanilla skills dialog uses for its own hints.
    /// </summary>
    internal static class GamepadHints
    {
        /// <summary>
        /// Binds <paramref name="zinputKey"/> to <paramref name="button"/> and shows its
        /// glyph beside it.
        /// </summary>
        public static UIGamePad Bind(Button button, string zinputKey, string glyph = null,
            KeyCode keyCode = KeyCode.None)
        {
            // A null button gives no pad, so callers get null back rather than an exception.
            if (button == null) return null;

            // An existing UIGamePad is reused, so binding the same button twice never adds a
            // second component.
            var pad = button.GetComponent<UIGamePad>();
            if (pad == null) pad = button.gameObject.AddComponent<UIGamePad>();

            // A null key is stored as an empty string.
            pad.m_zinputKey = zinputKey ?? string.Empty;
            pad.m_keyCode = keyCode;

            // The hint is only made once, so a later Bind with a different glyph keeps the first
            // hint's glyphs.
            if (pad.m_hint == null)
                pad.m_hint = CreateHint(button.transform, glyph ?? zinputKey);

            return pad;
        }

        /// <summary>
        /// A clone of vanilla's glyph container, holding the named inputs.
        /// </summary>
        public static GameObject CreateHint(Transform parent, params string[] glyphs)
        {
            var template = FindTemplate();
            if (template == null || parent == null) return null;

            // With worldPositionStays false the clone takes its placement from the new parent.
            var hint = Object.Instantiate(template, parent, false);
            hint.name = "gamepad_hint";

            // The hint's contents are set here, so the template's own UIInputHint goes.
            var owned = hint.GetComponent<UIInputHint>();
            if (owned != null) Object.DestroyImmediate(owned);

            // Children the template kept hidden are shown, and no graphic takes raycasts, so the
            // hint never swallows clicks meant for the button.
            foreach (Transform child in hint.transform) child.gameObject.SetActive(true);
            foreach (var graphic in hint.GetComponentsInChildren<Graphic>(true))
                graphic.raycastTarget = false;

            hint.AddComponent<GamepadGlyph>().Set(string.Empty, glyphs);
            // Going inactive here runs GamepadGlyph's OnDisable, so it stays unsubscribed from
            // layout changes until the hint is shown.
            hint.SetActive(false);
            return hint;
        }

        /// <summary>
        /// Text in vanilla's font, for hints that are words rather than glyphs.
        /// </summary>
        public static TMP_Text CreateText(Transform parent, string name)
        {
            var template = FindTemplate();
            // The text is cloned from the first TMP text under the template, inactive ones
            // included.
            var source = template != null ? template.GetComponentInChildren<TMP_Text>(true) : null;
            if (source == null || parent == null) return null;

            var text = Object.Instantiate(source, parent, false);
            text.name = name;
            text.raycastTarget = false;
            text.gameObject.SetActive(true);
            return text;
        }

        /// <summary>
        /// Joins one glyph per name; a null or empty list gives an empty string, and an empty name
        /// gives an empty entry.
        /// </summary>
        public static string Glyphs(string separator, params string[] names)
        {
            if (names == null || names.Length == 0) return string.Empty;

            var glyphs = new string[names.Length];
            for (int i = 0; i < names.Length; i++) glyphs[i] = Glyph(names[i]);
            return string.Join(separator, glyphs);
        }

        /// <summary>The sprite for an action on the active device.</summary>
        public static string Glyph(string name)
        {
            if (ZInput.instance == null || string.IsNullOrEmpty(name)) return string.Empty;

            // Names without a gamepad sprite fall back to the bound key's text.
            if (!ZInput.s_gamepadSpriteMap.TryGetValue(name, out var sprites))
                return ZInput.instance.GetBoundKeyString(name, true);

            // The sprite asset in use is read from how JoyButtonA is drawn.
            string[] parts = ZInput.instance.GetBoundKeyString("JoyButtonA", true).Split('"');
            return parts.Length > 1 && sprites.TryGetValue(parts[1], out string sprite)
                ? "<sprite=\"" + parts[1] + "\" name=\"" + sprite + "\">"
                : string.Empty;
        }

        /// <summary>
        /// Returns null until InventoryGui exists, so hints asked for earlier come back null.
        /// </summary>
        private static GameObject FindTemplate()
        {
            var skills = InventoryGui.instance != null ? InventoryGui.instance.m_skillsDialog : null;
            if (skills == null) return null;

            // The first hint with both a UIInputHint and a TMP text is taken; inactive ones count.
            foreach (var pad in skills.GetComponentsInChildren<UIGamePad>(true))
            {
                var hint = pad.m_hint;
                if (hint != null &&
                    hint.GetComponent<UIInputHint>() != null &&
                    hint.GetComponentInChildren<TMP_Text>(true) != null)
                    return hint;
            }
            return null;
        }
    }

    /// <summary>
    /// Keeps a hint's text on the glyphs it was given, refreshing it whenever the
    /// input layout changes.
    /// </summary>
    internal sealed class GamepadGlyph : MonoBehaviour
    {
        private string _separator = string.Empty;
        private string[] _glyphs;
        private TMP_Text _text;

        public void Set(string separator, params string[] glyphs)
        {
            _separator = separator ?? string.Empty;
            _glyphs = glyphs;
            Refresh();
        }

        private void OnEnable()
        {
            // Subscribing only while enabled keeps disabled hints from being refreshed, and the
            // refresh here catches layout changes made while it was off.
            ZInput.OnInputLayoutChanged += Refresh;
            Refresh();
        }

        private void OnDisable() => ZInput.OnInputLayoutChanged -= Refresh;

        private void Refresh()
        {
            // Nothing is written before Set has given the glyphs.
            if (_glyphs == null) return;

            // The text is looked up once and cached, inactive children included.
            if (_text == null) _text = GetComponentInChildren<TMP_Text>(true);
            if (_text != null) _text.text = GamepadHints.Glyphs(_separator, _glyphs);
        }
    }
}
