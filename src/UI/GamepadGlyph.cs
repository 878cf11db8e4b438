/*
 * Writes gamepad glyphs, joined by a separator through GamepadHints.Glyphs, into the first
 * TMP_Text under this object, rebuilding on Set, on enable, and on each ZInput layout change while
 * enabled.
 */
using TMPro;
using UnityEngine;

namespace UI;

// Shows gamepad button glyphs in a child text, refreshed whenever the input layout changes.
internal sealed class GamepadGlyph : MonoBehaviour
{
    private string[] _glyphs;
    private TMP_Text _text;
    private string _separator = string.Empty;

    public void Set(string separator, params string[] glyphs)
    {
        _separator = separator ?? string.Empty;
        _glyphs = glyphs;
        Refresh();
    }

    private void OnEnable()
    {
        ZInput.OnInputLayoutChanged += Refresh;
        Refresh();
    }

    private void OnDisable()
    {
        ZInput.OnInputLayoutChanged -= Refresh;
    }

    private void Refresh()
    {
        // Before Set supplies glyphs, enabling leaves the existing text untouched.
        if (_glyphs == null) return;
        // The lookup includes inactive children and is cached once found.
        if (_text == null) _text = GetComponentInChildren<TMP_Text>(true);
        if (_text != null) _text.text = GamepadHints.Glyphs(_separator, _glyphs);
    }
}
