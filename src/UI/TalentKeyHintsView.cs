using M2Core.UI;
using Talents;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace UI;

// The talent window's key hint strips, presented Valheim's way: key badges copied from the game's
// own key hint bar, followed by a label. A keyboard mode, a gamepad mode and a builds mode for
// each; every strip is built once on the first show and toggled after, never rebuilt. The strips
// sit on the bar the game already shows above the inventory (KeyHints.m_inventoryHints).
internal static class TalentKeyHintsView
{
    // Root object per input and view state. The strips are fully separate, each with its own
    // labels and layout.
    private static GameObject _root;
    private static GameObject _gamepadRoot;
    private static GameObject _buildsRoot;
    private static GameObject _buildsGamepadRoot;

    // The builds strip's A entry is "actions", so its caption flips with the selection state
    // (SetBuildsKeys).
    private static Text _buildsActionLabel;
    private static string _buildsActionCaption;
    // Which builds-mode entries belong to the list state and which to the inside state — one strip,
    // two capability sets (SetBuildsKeys).
    private static GameObject[] _buildsListEntries;
    private static GameObject[] _buildsInsideEntries;
    private static bool _buildsInside;
    // The gamepad talent strip's stick label, so its caption can flip with the match mode
    // (SetNextMatch).
    private static Text _stickLabel;
    private static bool _nextMatch;

    // Which KeyHints instance the built strips belong to. A different instance drops the strips and
    // builds against the current one.
    private static KeyHints _builtFor;

    // The badge template is missing for this instance — give up for that instance.
    private static bool _templateMissing;

    /// <summary>
    /// Returns true once all four strips exist for this KeyHints instance. Returns false for a null
    /// instance, or when the badge template was already found missing for it.
    /// </summary>
    public static bool EnsureBuilt(KeyHints keyHints)
    {
        if (keyHints == null)
        {
            return false;
        }
        // A different instance drops every reference built for the previous one, including the
        // missing-template flag. The new instance then gets its own single template search and
        // build.
        if (_builtFor != keyHints)
        {
            _root = null;
            _gamepadRoot = null;
            _buildsRoot = null;
            _buildsGamepadRoot = null;
            _buildsActionLabel = null;
            _buildsListEntries = null;
            _buildsInsideEntries = null;
            _templateMissing = false;
            _builtFor = keyHints;
        }
        // _root is assigned first and the four strips are always built together, so this one check
        // stands for all of them.
        if (_root != null)
        {
            return true;
        }
        if (_templateMissing)
        {
            return false;
        }

        // The gamepad strips take no badge, but they are built in the same pass. A missing
        // template therefore leaves all four strips unbuilt.
        GameObject badgeTemplate = FindBadgeTemplate(keyHints);
        if (badgeTemplate == null)
        {
            _templateMissing = true;
            // Remembered instead of retried, so the Hud tree is not scanned again on every refresh.
            TalentTree.Plugin.Log.LogWarning("Could not find the vanilla key hint badge below KeyHints.m_inventoryHints — the talent window's key hint bar stays hidden.");
            return false;
        }

        // BuildGamepad and BuildBuildsGamepad apply the stored match mode and builds state while
        // building. SetNextMatch or SetBuildsKeys calls made before this point still take effect.
        _root = Build(keyHints, badgeTemplate).gameObject;
        _gamepadRoot = BuildGamepad(keyHints).gameObject;
        _buildsRoot = BuildBuilds(keyHints, badgeTemplate).gameObject;
        _buildsGamepadRoot = BuildBuildsGamepad(keyHints).gameObject;
        return true;
    }

    // Drops the built strips; the next EnsureBuilt call (the next window show) rebuilds them
    // against the live key hint bar.
    public static void Invalidate()
    {
        // Destroy only takes effect at the end of the frame. The fields are cleared right away, so
        // the next EnsureBuilt sees _root as null and builds fresh strips. _builtFor and
        // _templateMissing are left as they are.
        foreach (GameObject strip in new[] { _root, _gamepadRoot, _buildsRoot, _buildsGamepadRoot })
        {
            if (strip != null)
            {
                Object.Destroy(strip);
            }
        }

        _root = null;
        _gamepadRoot = null;
        _buildsRoot = null;
        _buildsGamepadRoot = null;
        _buildsActionLabel = null;
        _buildsListEntries = null;
        _buildsInsideEntries = null;
        _stickLabel = null;
    }

    // The stick hint names the current match mode: while it's on, the label reads "next match";
    // otherwise it's the plain talent selection.
    public static void SetNextMatch(bool on)
    {
        // The mode is kept even while no strip exists, so a later build picks it up through
        // ShowStickLabel.
        _nextMatch = on;
        ShowStickLabel();
    }

    private static void ShowStickLabel()
    {
        if (_stickLabel != null)
        {
            _stickLabel.text = Integration.TalentLocalization.T(_nextMatch ? "tt_ui_keyhint_next_match" : "tt_ui_keyhint_select_talent");
        }
    }

    // Hides all strips and shows whichever one matches the live input and view — switching input
    // with the window open is the same as switching states.
    public static void SetVisible(bool visible)
    {
        // The input mode and the builds panel state are read on every call. The four conditions
        // exclude each other, so at most one strip is active, and visible = false hides all of
        // them.
        bool gamepad = ZInput.IsGamepadActive();
        bool buildsOpen = TalentWindow.IsBuildsPanelOpen;
        SetActive(_root, visible && !gamepad && !buildsOpen);
        SetActive(_gamepadRoot, visible && gamepad && !buildsOpen);
        SetActive(_buildsRoot, visible && !gamepad && buildsOpen);
        SetActive(_buildsGamepadRoot, visible && gamepad && buildsOpen);
    }

    // The builds view's list state and inside state are two capability sets, and the action caption
    // follows the selection state. Which entries show is toggled, so the strip is built once.
    public static void SetBuildsKeys(string mainActionCaption, bool inside)
    {
        // Both values outlive a rebuild. ShowBuildsKeys applies them now if the strip exists, and
        // BuildBuildsGamepad applies them when it is built.
        _buildsActionCaption = mainActionCaption;
        _buildsInside = inside;
        ShowBuildsKeys();
    }

    // The action entry hides while there is no caption.
    private static void ShowBuildsKeys()
    {
        if (_buildsActionLabel != null)
        {
            // A null or empty caption hides the whole entry instead of showing a bare badge. The
            // hidden label keeps its previous text.
            bool hasAction = !string.IsNullOrEmpty(_buildsActionCaption);
            if (hasAction)
            {
                _buildsActionLabel.text = _buildsActionCaption;
            }

            // The label's parent is the entry object that AddGamepadEntry created.
            SetActive(_buildsActionLabel.transform.parent.gameObject, hasAction);
        }

        // Before the strip is built both arrays are null, and the array overload returns without
        // doing anything.
        SetActive(_buildsListEntries, !_buildsInside);
        SetActive(_buildsInsideEntries, _buildsInside);
    }

    private static void SetActive(GameObject go, bool active)
    {
        if (go != null && go.activeSelf != active)
        {
            go.SetActive(active);
        }
    }

    private static void SetActive(GameObject[] gos, bool active)
    {
        // Tolerates null arrays and null elements, because an entry whose glyph text could not be
        // created is missing from the array as null.
        if (gos == null)
        {
            return;
        }

        foreach (GameObject go in gos)
        {
            SetActive(go, active);
        }
    }

    private static GameObject FindBadgeTemplate(KeyHints keyHints)
    {
        GameObject hintBar = keyHints.m_inventoryHints;
        if (hintBar == null)
        {
            return null;
        }

        GameObject backdrop = null;
        // Inactive children are searched too. An image whose sprite name starts with
        // keyhint_button wins immediately. Otherwise the first image named key_bkg is used, and
        // the result is null when neither exists.
        foreach (Image image in hintBar.GetComponentsInChildren<Image>(true))
        {
            if (image.sprite != null && image.sprite.name.StartsWith("keyhint_button"))
            {
                return image.gameObject;
            }

            if (backdrop == null && image.name.StartsWith("key_bkg"))
            {
                backdrop = image.gameObject;
            }
        }

        return backdrop;
    }

    private static RectTransform Build(KeyHints keyHints, GameObject badgeTemplate)
    {
        TalentUiLayout layout = TalentUiLayout.Default;
        RectTransform strip = BuildStrip(keyHints, "TalentTree_KeyHints", layout);

        // In the talent window a plain click shows the talent under the pointer.
        AddEntry(strip, badgeTemplate, layout, null, VanillaKey("$button_mouse0"), Integration.TalentLocalization.T("tt_ui_keyhint_show_talent"));
        AddEntry(strip, badgeTemplate, layout, VanillaKey("$button_lshift"), VanillaKey("$button_mouse0"), Integration.TalentLocalization.T("tt_ui_keyhint_all_ranks"));
        AddEntry(strip, badgeTemplate, layout, VanillaKey("$button_lctrl"), VanillaKey("$button_mouse0"), Integration.TalentLocalization.T("tt_ui_keyhint_deselect_all"));
        AddEntry(strip, badgeTemplate, layout, null, Integration.TalentLocalization.T("tt_ui_keyhint_wheel_key"), Integration.TalentLocalization.T("tt_ui_keyhint_zoom"));
        // "F" and "S" are written onto the badge as literal captions. The $button_ tokens go
        // through the game's localization instead.
        AddEntry(strip, badgeTemplate, layout, VanillaKey("$button_lctrl"), "F", Integration.TalentLocalization.T("tt_ui_keyhint_search"));
        AddEntry(strip, badgeTemplate, layout, VanillaKey("$button_lctrl"), "S", Integration.TalentLocalization.T("tt_ui_builds_save_tree"));

        // Every strip is created hidden. SetVisible alone decides which strip shows.
        strip.gameObject.SetActive(false);
        return strip;
    }

    private static RectTransform BuildGamepad(KeyHints keyHints)
    {
        TalentUiLayout layout = TalentUiLayout.Default;
        RectTransform strip = BuildStrip(keyHints, "TalentTree_KeyHints_Gamepad", layout);
        // The stick label is kept so SetNextMatch can retitle it later. ShowStickLabel runs right
        // away so a mode set before the build is already shown. AddGamepadEntry returns null when
        // the glyph text cannot be created, and ShowStickLabel and EntryOf both accept null.
        _stickLabel = AddGamepadEntry(strip, layout, "tt_ui_keyhint_select_talent", "leftStick");
        ShowStickLabel();
        AddGamepadEntry(strip, layout, "tt_ui_deselect", "JoyButtonY");
        AddGamepadEntry(strip, layout, "tt_ui_keyhint_sector", "JoyTabLeft", "JoyTabRight");
        AddGamepadEntry(strip, layout, "tt_ui_keyhint_pan", "rightStick");
        AddGamepadEntry(strip, layout, "tt_ui_keyhint_zoom", "JoyMapZoomIn", "JoyMapZoomOut");

        strip.gameObject.SetActive(false);
        return strip;
    }

    private static RectTransform BuildBuilds(KeyHints keyHints, GameObject badgeTemplate)
    {
        TalentUiLayout layout = TalentUiLayout.Default;
        RectTransform strip = BuildStrip(keyHints, "TalentTree_KeyHints_Builds", layout);

        // Badges for named keys, a description for the rest; the vanilla LCtrl badge on every entry
        // that uses it.
        AddEntry(strip, badgeTemplate, layout, null, VanillaKey("$button_mouse0"), Integration.TalentLocalization.T("tt_ui_keyhint_choose"));
        AddEntry(strip, badgeTemplate, layout, null, Integration.TalentLocalization.T("tt_ui_keyhint_double_click_key"), Integration.TalentLocalization.T("tt_ui_builds_apply"));
        AddEntry(strip, badgeTemplate, layout, VanillaKey("$button_lctrl"), "C", Integration.TalentLocalization.T("tt_ui_builds_copy_code"));
        AddEntry(strip, badgeTemplate, layout, VanillaKey("$button_lctrl"), "V", Integration.TalentLocalization.T("tt_ui_builds_paste"));
        AddEntry(strip, badgeTemplate, layout, null, Integration.TalentLocalization.T("tt_ui_keyhint_wheel_key"), Integration.TalentLocalization.T("tt_ui_keyhint_zoom"));

        strip.gameObject.SetActive(false);
        return strip;
    }

    private static RectTransform BuildBuildsGamepad(KeyHints keyHints)
    {
        TalentUiLayout layout = TalentUiLayout.Default;
        RectTransform strip = BuildStrip(keyHints, "TalentTree_KeyHints_BuildsGamepad", layout);

        // One strip, two capability sets: the list state shows select/actions/pan/zoom; inside a
        // build it shows choose/actions/back. Entries toggle with the state.
        GameObject listSelect = EntryOf(AddGamepadEntry(strip, layout, "tt_ui_keyhint_select_build", "leftStick"));
        GameObject insideSelect = EntryOf(AddGamepadEntry(strip, layout, "tt_ui_keyhint_choose", "leftStick"));
        // The action entry belongs to neither capability set, so it shows in both states. Only an
        // empty caption hides it.
        _buildsActionLabel = AddGamepadEntry(strip, layout, "tt_ui_builds_actions", "JoyButtonA");
        GameObject back = EntryOf(AddGamepadEntry(strip, layout, "tt_ui_keyhint_back", "JoyButtonB"));
        GameObject pan = EntryOf(AddGamepadEntry(strip, layout, "tt_ui_keyhint_pan", "rightStick"));
        GameObject zoom = EntryOf(AddGamepadEntry(strip, layout, "tt_ui_keyhint_zoom", "JoyMapZoomIn", "JoyMapZoomOut"));
        _buildsListEntries = new[] { listSelect, pan, zoom };
        _buildsInsideEntries = new[] { insideSelect, back };
        // With nothing stored yet, the caption is null, so the action entry hides and the list
        // state (_buildsInside false) shows.
        ShowBuildsKeys();

        strip.gameObject.SetActive(false);
        return strip;
    }

    // The entry object carrying a label Text (its direct parent).
    private static GameObject EntryOf(Text label)
    {
        return label != null ? label.transform.parent.gameObject : null;
    }

    private static RectTransform BuildStrip(KeyHints keyHints, string name, TalentUiLayout layout)
    {
        RectTransform strip = UiFactory.CreateRect(name, keyHints.transform);
        // The strip copies the inventory hint bar's rect so it takes that bar's exact place.
        // m_inventoryHints is non-null here because EnsureBuilt only builds after
        // FindBadgeTemplate found a badge beneath it.
        UiFactory.CopyRect(keyHints.m_inventoryHints.transform as RectTransform, strip);
        HorizontalLayoutGroup row = strip.gameObject.AddComponent<HorizontalLayoutGroup>();
        // Entries pack against the right edge. Each entry is sized to its preferred width and none
        // is stretched.
        row.childAlignment = TextAnchor.MiddleRight;
        row.spacing = layout.KeyHintEntrySpacing;
        row.childControlWidth = true;
        row.childControlHeight = true;
        row.childForceExpandWidth = false;
        row.childForceExpandHeight = false;
        return strip;
    }

    // One gamepad entry — glyphs then label. Returns the label Text so the caller can flip its
    // caption with the window state.
    private static Text AddGamepadEntry(RectTransform parent, TalentUiLayout layout, string labelKey, params string[] glyphs)
    {
        string label = Integration.TalentLocalization.T(labelKey);

        RectTransform entry = UiFactory.CreateRect("Hint_" + label, parent);
        TMP_Text glyphText = GamepadHints.CreateText(entry, "Glyph");
        // The half-built entry is removed and null is returned, so callers must cope with a
        // missing entry.
        if (glyphText == null)
        {
            Object.Destroy(entry.gameObject);
            return null;
        }

        HorizontalLayoutGroup entryRow = entry.gameObject.AddComponent<HorizontalLayoutGroup>();
        entryRow.childAlignment = TextAnchor.MiddleLeft;
        entryRow.spacing = layout.KeyHintPartSpacing;
        entryRow.childControlWidth = true;
        entryRow.childControlHeight = true;
        entryRow.childForceExpandWidth = false;
        entryRow.childForceExpandHeight = false;

        // Wrapping is turned off before Set, which lays the glyphs out.
        glyphText.textWrappingMode = TextWrappingModes.NoWrap;
        glyphText.gameObject.AddComponent<GamepadGlyph>().Set(string.Empty, glyphs);
        return AddLabel(entry, layout, "Label", label);
    }

    private static void AddEntry(RectTransform parent, GameObject badgeTemplate, TalentUiLayout layout, string modifierKey, string key, string label)
    {
        RectTransform entry = UiFactory.CreateRect("Hint_" + label, parent);
        HorizontalLayoutGroup entryRow = entry.gameObject.AddComponent<HorizontalLayoutGroup>();
        entryRow.childAlignment = TextAnchor.MiddleLeft;
        entryRow.spacing = layout.KeyHintPartSpacing;
        entryRow.childControlWidth = true;
        entryRow.childControlHeight = true;
        entryRow.childForceExpandWidth = false;
        entryRow.childForceExpandHeight = false;

        if (modifierKey != null)
        {
            AddBadge(entry, badgeTemplate, modifierKey);
            AddLabel(entry, layout, "Plus", "+");
        }

        AddBadge(entry, badgeTemplate, key);
        AddLabel(entry, layout, "Label", label);
    }

    // The badge is a copy of the game's keyhint button — its own frame, background and glyph text,
    // with the caption written into its text.
    private static void AddBadge(RectTransform parent, GameObject badgeTemplate, string caption)
    {
        // The copy keeps the template's local layout under its new parent. It is activated because
        // the template may have been found inactive.
        GameObject badge = Object.Instantiate(badgeTemplate, parent, false);
        badge.name = "Key";
        badge.SetActive(true);
        // The text is searched among inactive children as well. Without a TMP_Text, the badge
        // keeps the template's own caption.
        TMP_Text glyph = badge.GetComponentInChildren<TMP_Text>(true);
        if (glyph != null)
        {
            glyph.text = caption;
        }
    }

    private static Text AddLabel(RectTransform parent, TalentUiLayout layout, string name, string caption)
    {
        Text text = UiFactory.CreateText(parent, name, caption, new Vector2(0f, 0.5f), new Vector2(0f, 0.5f), Vector2.zero,
            Vector2.zero, UiTheme.Fonts.Body, layout.KeyHintFontSize, Color.white, true, Color.black).Item2;
        text.alignment = TextAnchor.MiddleLeft;
        // The label never wraps, so its preferred width is the full caption and the entry row
        // sizes itself to it.
        text.horizontalOverflow = HorizontalWrapMode.Overflow;
        return text;
    }

    private static string VanillaKey(string token)
    {
        // Until Localization.instance exists, the raw token itself is shown as the badge caption.
        return Localization.instance != null ? Localization.instance.Localize(token) : token;
    }
}
