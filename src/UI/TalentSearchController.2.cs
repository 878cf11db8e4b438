/*
 * Drives a type-ahead talent search box with a dropdown of clickable rows. RebuildIndex caches id,
 * display name and lowercase forms for each non-Minor definition. Each text change scores that
 * cache, sorts the hits and writes the best ones into a reusable pool of row objects. Choosing a
 * row passes its id to the callback given to Bind. Bind should run before RebuildIndex when names
 * are to come from the callback, because the index keeps the name computed at build time. Tick
 * polls keyboard keys and handles a deferred hide, while TickGamepad opens and scrolls an
 * alphabetical browse list. The flags _selecting, _suppressSearchEvents, _suppressEndEditOnce and
 * _pendingHide stop InputField callbacks raised during a selection or a code-driven text change
 * from reopening or closing the dropdown.
 */
using System;
using System.Collections.Generic;
using Core;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    internal sealed class TalentSearchController
    {
        private const int DefaultIndexCapacity = 256;
        private const int DefaultMatchBufferCapacity = 256;
        private const int DefaultSuggestionsCapacity = 16;
        /// <summary>
        /// Score bands, highest first: name prefix, name substring, id prefix, id substring, then
        /// the combined haystack. Inside a band, ScoreMatch subtracts the string's length, so
        /// shorter strings rank higher: query "fi" on name "fire" gives 1000 - 4 = 996.
        /// </summary>
        private const int ScorePrefixNameBase = 1000;
        private const int ScoreContainsNameBase = 800;
        private const int ScorePrefixIdBase = 600;
        private const int ScoreContainsIdBase = 400;
        private const int ScoreContainsHaystackBase = 200;

        private readonly TalentUiTheme _theme;
        private readonly TalentUiLayout _layout;
        private readonly InputField _input;
        private readonly RectTransform _inputRt;
        private readonly GameObject _dropdown;
        private readonly RectTransform _dropdownRt;

        private readonly List<SearchItem> _index = new List<SearchItem>(DefaultIndexCapacity);
        private readonly List<SearchMatch> _matchBuffer = new List<SearchMatch>(DefaultMatchBufferCapacity);
        private readonly List<SuggestionEntry> _suggestions = new List<SuggestionEntry>(DefaultSuggestionsCapacity);

        /// <summary>
        /// True only while Clear writes the text, so that OnSearchChanged ignores the change.
        /// </summary>
        private bool _suppressSearchEvents;
        /// <summary>
        /// Set by a row's pointer-down so that the next onEndEdit returns without scheduling a
        /// hide.
        /// </summary>
        private bool _suppressEndEditOnce;
        /// <summary>
        /// Position in _suggestions, the row slot rather than the match, and -1 when nothing is
        /// highlighted. In browse mode the absolute item is _browseOffset plus this value.
        /// </summary>
        private int _selectedSuggestionIndex = -1;

        /// <summary>
        /// True only inside TrySelectCurrentSuggestion's try block. onEndEdit and onValueChanged
        /// events raised by hiding, deactivating or the selection callback are then ignored.
        /// </summary>
        private bool _selecting;
        /// <summary>
        /// Set by OnSearchEndEdit and consumed by the next Tick. The hide is delayed by one Tick
        /// instead of happening inside the end-edit event.
        /// </summary>
        private bool _pendingHide;

        /// <summary>
        /// Browse mode: _browse is a name-sorted copy of _index, and _browseOffset is the _browse
        /// index shown in the first row.
        /// </summary>
        private bool _browsing;
        private int _browseOffset;
        private readonly List<SearchItem> _browse = new List<SearchItem>(DefaultIndexCapacity);

        private Func<TalentDefinition, string> _displayName;
        private Action<string> _onSelected;

        public TalentSearchController(InputField input, RectTransform inputRt, GameObject dropdown, RectTransform dropdownRt, TalentUiTheme theme = null, TalentUiLayout layout = null)
        {
            _input = input;
            _inputRt = inputRt;
            _dropdown = dropdown;
            _dropdownRt = dropdownRt;
            _theme = theme ?? TalentUiTheme.Default;
            _layout = layout ?? TalentUiLayout.Default;
        }


        /// <summary>
        /// Removes every listener on both events before adding its own, so calling Bind again does
        /// not register the handlers twice.
        /// </summary>
        public void Bind(Func<TalentDefinition, string> displayName, Action<string> onSelected)
        {
            _displayName = displayName;
            _onSelected = onSelected;

            _input.onValueChanged.RemoveAllListeners();
            _input.onEndEdit.RemoveAllListeners();

            _input.onValueChanged.AddListener(OnSearchChanged);
            _input.onEndEdit.AddListener(OnSearchEndEdit);
        }
        /// <summary>
        /// Skips null and Minor-tier definitions. The name falls back to NameKey and then to the id
        /// when no display-name callback is bound. An open dropdown is not refreshed here.
        /// </summary>
        public void RebuildIndex(IEnumerable<TalentDefinition> defs)
        {
            _index.Clear();

            foreach (var d in defs)
            {
                if (d == null) continue;

                if (d.Tier == NodeTier.Minor)
                    continue;

                var id = d.Id ?? "";
                var name = (_displayName != null) ? _displayName(d) : (d.NameKey ?? id);

                var idLower = id.ToLowerInvariant();
                var nameLower = (name ?? "").ToLowerInvariant();

                _index.Add(new SearchItem
                {
                    Id = id,
                    Name = name,

                    IdLower = idLower,
                    NameLower = nameLower,
                    HaystackLower = idLower + " " + nameLower,
                });
            }
        }

        /// <summary>
        /// The finally block restores the flag even if setting the text throws, so later typing is
        /// still handled.
        /// </summary>
        public void Clear()
        {
            _suppressSearchEvents = true;
            try { _input.text = ""; }
            finally { _suppressSearchEvents = false; }

            HideDropdown();
        }
        /// <summary>
        /// Besides hiding, this cancels any pending hide, clears the highlight and leaves browse
        /// mode.
        /// </summary>
        public void HideDropdown()
        {
            _pendingHide = false;
            if (_dropdown != null) _dropdown.SetActive(false);
            _selectedSuggestionIndex = -1;
            _browsing = false;
        }

        /// <summary>
        /// When not browsing, only a left-stick press does anything: it opens the browse list.
        /// While browsing, the D-pad or stick moves one row, the tab buttons move a page equal to
        /// the visible row count (at least 1), and A selects.
        /// </summary>
        public void TickGamepad()
        {
            if (_input == null || _dropdown == null) return;

            if (!_browsing)
            {
                if (ZInput.GetButtonDown("JoyLStick"))
                    OpenBrowse();
                return;
            }

            int vis = Mathf.Max(1, GetVisibleSuggestionCount());

            if (ZInput.GetButtonDown("JoyDPadDown") || ZInput.GetButtonDown("JoyLStickDown")) MoveBrowse(1);
            else if (ZInput.GetButtonDown("JoyDPadUp") || ZInput.GetButtonDown("JoyLStickUp")) MoveBrowse(-1);
            else if (ZInput.GetButtonDown("JoyTabRight")) MoveBrowse(+vis);
            else if (ZInput.GetButtonDown("JoyTabLeft")) MoveBrowse(-vis);
            else if (ZInput.GetButtonDown("JoyButtonA"))
            {
                ZInput.ResetButtonStatus("JoyButtonA");
                TrySelectCurrentSuggestion();
            }
        }

        /// <summary>
        /// Sorts by display name with a culture-aware, case-insensitive comparison. With an empty
        /// index it returns before browse mode starts and leaves the dropdown as it was.
        /// </summary>
        private void OpenBrowse()
        {
            _browse.Clear();
            _browse.AddRange(_index);
            _browse.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));

            if (_browse.Count == 0) return;

            _browsing = true;
            _browseOffset = 0;
            _selectedSuggestionIndex = 0;

            ShowBrowseRows();
            AlignDropdown();
            _dropdown.SetActive(true);
        }

        /// <summary>
        /// Example with 8 visible rows, offset 0 and row 7 selected (absolute 7): step +1 gives
        /// next 8, which is at or past 0 + 8, so the offset becomes 1 and the selected row stays 7.
        /// The target is clamped to the list bounds, so page jumps stop at the first or last item.
        /// If nothing moves, it returns without redrawing or rumbling.
        /// </summary>
        private void MoveBrowse(int step)
        {
            int vis = GetVisibleSuggestionCount();
            if (vis == 0) return;

            int absIdx = _browseOffset + Mathf.Clamp(_selectedSuggestionIndex, 0, vis - 1);
            int next = Mathf.Clamp(absIdx + step, 0, _browse.Count - 1);
            if (next == absIdx) return;                   

            // The offset only moves as far as needed to keep the target on screen, and it never
            // exceeds _browse.Count minus the visible rows.
            if (next < _browseOffset) _browseOffset = next;
            else if (next >= _browseOffset + vis) _browseOffset = next - vis + 1;

            _selectedSuggestionIndex = next - _browseOffset;
            ShowBrowseRows();

            if (GamepadRumble.instance != null) GamepadRumble.instance.PlayGlobalSelectVibration();
        }

        /// <summary>
        /// Fills the first min(SearchMaxSuggestions, _browse.Count) rows from the current offset
        /// and hides the rest. MoveBrowse keeps offset + rows within _browse.
        /// </summary>
        private void ShowBrowseRows()
        {
            int rows = Mathf.Min(_layout.SearchMaxSuggestions, _browse.Count);
            EnsureSuggestionEntries(rows);

            for (int i = 0; i < _suggestions.Count; i++)
            {
                var entry = _suggestions[i];
                bool show = i < rows;
                if (show)
                {
                    var item = _browse[_browseOffset + i];
                    entry.Id = item.Id;
                    entry.Label.text = item.Name;
                }
                entry.Go.SetActive(show);
            }
            ApplySuggestionHighlight();
        }
        /// <summary>
        /// Puts the dropdown just below the input, separated by SearchDropdownGap. This uses the
        /// same formula the search builder uses for initial placement, and it assumes both rects
        /// share the same anchoring.
        /// </summary>
        private void AlignDropdown()
        {
            if (_dropdownRt == null || _inputRt == null) return;
            _dropdownRt.anchoredPosition = new Vector2(
                _inputRt.anchoredPosition.x,
                _inputRt.anchoredPosition.y - _inputRt.sizeDelta.y - _layout.SearchDropdownGap);
        }
        public bool IsDropdownVisible => _dropdown != null && _dropdown.activeSelf;

        /// <summary>
        /// A pending hide is handled first and ends this call. Arrow keys, Enter and Escape are
        /// read only while the dropdown is shown and the input has focus.
        /// </summary>
        public void Tick()
        {
            if (_input == null || _dropdown == null) return;

            if (_pendingHide)
            {
                _pendingHide = false;
                if (!_selecting) HideDropdown();
                return;
            }

            if (!_dropdown.activeSelf) return;
            if (!_input.isFocused) return;

            if (ZInput.GetKeyDown(KeyCode.DownArrow, true))
            {
                // Clamping keeps the highlight on a shown row: Down on the last row stays there,
                // and Up on row 0 stays at 0.
                _selectedSuggestionIndex = Mathf.Clamp(_selectedSuggestionIndex + 1, 0, GetVisibleSuggestionCount() - 1);
                ApplySuggestionHighlight();
                return;
            }

            if (ZInput.GetKeyDown(KeyCode.UpArrow, true))
            {
                _selectedSuggestionIndex = Mathf.Clamp(_selectedSuggestionIndex - 1, 0, GetVisibleSuggestionCount() - 1);
                ApplySuggestionHighlight();
                return;
            }

            if (IsSubmitKeyDown())
            {
                TrySelectCurrentSuggestion();
                return;
            }

            // Escape closes the list and also removes focus from the input.
            if (ZInput.GetKeyDown(KeyCode.Escape, true))
            {
                HideDropdown();
                _input.DeactivateInputField();
            }
        }

        /// <summary>
        /// If Enter ended the edit and a row could be chosen, the selection replaces the hide.
        /// Otherwise the hide is scheduled for the next Tick.
        /// </summary>
        private void OnSearchEndEdit(string value)
        {
            if (_selecting) return;

            // For clicks on Label/Background raycastTarget: true, onPointerDown on the button fires BEFORE onEndEdit. We set the flag here so that we do not immediately close the dropdown. With false, selection would be impossible.
            if (_suppressEndEditOnce)
            {
                _suppressEndEditOnce = false;
                return;
            }

            if (IsSubmitKeyDown())
            {
                if (TrySelectCurrentSuggestion())
                    return;
            }

            _pendingHide = true;
        }

        private void OnSearchChanged(string raw)
        {
            if (_suppressSearchEvents || _selecting) return;

            // An empty or whitespace-only query closes the list instead of matching every item.
            if (string.IsNullOrWhiteSpace(raw))
            {
                HideDropdown();
                return;
            }

            UpdateSuggestions(raw);
        }

        /// <summary>
        /// Example: query "fi" scores name "fire bolt" as 1000 - 9 = 991 and name "campfire" as 800
        /// - 8 = 792, so "fire bolt" is listed first. List.Sort is not stable, so items with equal
        /// scores may appear in any order.
        /// </summary>
        private void UpdateSuggestions(string raw)
        {
            _matchBuffer.Clear();

            var q = raw.Trim().ToLowerInvariant();
            if (q.Length == 0)
            {
                HideDropdown();
                return;
            }

            for (int i = 0; i < _index.Count; i++)
            {
                var item = _index[i];

                int score = ScoreMatch(item, q);
                if (score <= 0) continue;

                _matchBuffer.Add(new SearchMatch { Item = item, Score = score });
            }

            if (_matchBuffer.Count == 0)
            {
                HideDropdown();
                return;
            }

            _matchBuffer.Sort((a, b) => b.Score.CompareTo(a.Score));


            // Only as many rows as fit the layout limit are filled. Pooled rows beyond that are
            // deactivated below, so GetVisibleSuggestionCount matches what is shown.
            int shown = Mathf.Min(_layout.SearchMaxSuggestions,_matchBuffer.Count);

            EnsureSuggestionEntries(shown);

            for (int i = 0; i < shown; i++)
            {
                var m = _matchBuffer[i];
                var e = _suggestions[i];

                e.Id = m.Item.Id;

                e.Label.text = m.Item.Name;
                e.Go.SetActive(true);
            }

            for (int i = shown; i < _suggestions.Count; i++)
            {
                _suggestions[i].Go.SetActive(false);
            }

            // Typing always leaves browse mode and highlights the first, best-scoring row.
            _browsing = false;
            _selectedSuggestionIndex = 0;
            ApplySuggestionHighlight();
            AlignDropdown();
            _dropdown.SetActive(true);
        }

        /// <summary>
        /// Returns the score of the first band that matches. The haystack band is reached only when
        /// the query spans the space between id and name. A very long string can push the result to
        /// zero or below, and UpdateSuggestions then drops the item.
        /// </summary>
        private int ScoreMatch(SearchItem item, string q)
        {
            if (item.NameLower.StartsWith(q)) return ScorePrefixNameBase - item.NameLower.Length;
            if (item.NameLower.Contains(q)) return ScoreContainsNameBase - item.NameLower.Length;

            if (item.IdLower.StartsWith(q)) return ScorePrefixIdBase - item.IdLower.Length;
            if (item.IdLower.Contains(q)) return ScoreContainsIdBase - item.IdLower.Length;

            if (item.HaystackLower.Contains(q)) return ScoreContainsHaystackBase - item.HaystackLower.Length;
            return 0;
        }


        /// <summary>
        /// Counts active rows. Both fill paths deactivate unused rows, so this equals the number of
        /// rows on screen.
        /// </summary>
        private int GetVisibleSuggestionCount()
        {
            int c = 0;
            for (int i = 0; i < _suggestions.Count; i++)
                if (_suggestions[i].Go.activeSelf) c++;
            return c;
        }

        /// <summary>
        /// Only the background colour changes, and inactive rows are skipped.
        /// </summary>
        private void ApplySuggestionHighlight()
        {
            for (int i = 0; i < _suggestions.Count; i++)
            {
                var e = _suggestions[i];
                if (!e.Go.activeSelf) continue;

                bool selected = (i == _selectedSuggestionIndex);
                if (e.Background != null)
                    e.Background.color = selected ? _theme.SuggestionSelected : _theme.SuggestionNormal;
            }
        }

        /// <summary>
        /// Creates rows on demand up to count and never destroys them. Each row's catcher stores
        /// the row's position in _suggestions as its index. The label ignores raycasts so that
        /// pointer-downs reach the row's Image. The Button has no click handler here; selection
        /// goes through the pointer-down catcher.
        /// </summary>
        private void EnsureSuggestionEntries(int count)
        {
            while (_suggestions.Count < count)
            {
                int idx = _suggestions.Count;

                var go = new GameObject($"Row_{idx}",typeof(RectTransform),typeof(Image),typeof(LayoutElement));

                go.transform.SetParent(_dropdown.transform, false);

                var rt = (RectTransform)go.transform;
                // Height comes from the LayoutElement values below, which the dropdown's
                // VerticalLayoutGroup reads.
                rt.sizeDelta = new Vector2(0, _layout.SuggestionRowHeight);

                var layoutElement = go.GetComponent<LayoutElement>();
                layoutElement.minHeight = _layout.SuggestionRowHeight;
                layoutElement.preferredHeight = _layout.SuggestionRowHeight;
                layoutElement.flexibleHeight = 0f;

                var bg = go.GetComponent<Image>();
                bg.color = _theme.SuggestionNormal;
                bg.raycastTarget = true;

                var button = go.AddComponent<Button>();
                button.transition = Selectable.Transition.None;

                var downCatcher = go.AddComponent<SuggestionPointerDownCatcher>();
                downCatcher.Owner = this;
                downCatcher.Index = idx;

                var labelGo = new GameObject("Label",typeof(RectTransform),typeof(Text));

                labelGo.transform.SetParent(go.transform, false);

                var labelRt = (RectTransform)labelGo.transform;
                UiFactory.SetRectStretch(labelRt,new Vector2(_layout.SuggestionLabelPaddingX, 0),new Vector2(-_layout.SuggestionLabelPaddingX, 0));

                var label = labelGo.GetComponent<Text>();
                label.text = "";
                label.font = GUIManager.Instance.AveriaSerifBold;
                label.fontSize = _layout.SuggestionFontSize;
                label.color = Color.white;
                label.alignment = TextAnchor.MiddleLeft;
                label.supportRichText = false;
                label.raycastTarget = false;

                var entry = new SuggestionEntry
                {
                    Go = go,
                    Button = button,
                    Background = bg,
                    Label = label,
                    Id = null
                };

                _suggestions.Add(entry);
            }
        }

        /// <summary>
        /// Ignores indices outside the pool or pointing at hidden rows, then highlights and selects
        /// the row.
        /// </summary>
        private void SelectByIndex(int index)
        {
            if (index < 0 || index >= _suggestions.Count) return;
            if (!_suggestions[index].Go.activeSelf) return;

            _selectedSuggestionIndex = index;
            ApplySuggestionHighlight();
            TrySelectCurrentSuggestion();
        }

        /// <summary>
        /// Returns false if no row is visible, the dropdown is hidden, or the row has no id yet;
        /// new rows start with a null id. A stale index is clamped to the visible rows first.
        /// </summary>
        private bool TrySelectCurrentSuggestion()
        {
            int visible = GetVisibleSuggestionCount();
            if (visible <= 0 || !IsDropdownVisible) return false;

            _selectedSuggestionIndex = Mathf.Clamp(_selectedSuggestionIndex, 0, visible - 1);

            var entry = _suggestions[_selectedSuggestionIndex];
            if (string.IsNullOrEmpty(entry.Id)) return false;

            // The finally block clears the flag even if the callback throws, so later search
            // events are handled again.
            _selecting = true;
            try
            {
                HideDropdown();
                _input.DeactivateInputField();
                _onSelected?.Invoke(entry.Id);
            }
            finally
            {
                _selecting = false;
            }

            return true;
        }

        /// <summary>
        /// Either Return or keypad Enter counts as submit.
        /// </summary>
        private static bool IsSubmitKeyDown()
            => ZInput.GetKeyDown(KeyCode.Return, true) || ZInput.GetKeyDown(KeyCode.KeypadEnter, true);

        /// <summary>
        /// Lowercase forms are computed once per RebuildIndex so that scoring does not allocate per
        /// keystroke.
        /// </summary>
        private sealed class SearchItem
        {
            public string Id;
            public string Name;

            public string IdLower;
            public string NameLower;
            public string HaystackLower;
        }
        private struct SearchMatch
        {
            public SearchItem Item;
            public int Score;
        }

        /// <summary>
        /// Id stays null until a fill path writes it, and TrySelectCurrentSuggestion rejects an
        /// empty id.
        /// </summary>
        private sealed class SuggestionEntry
        {
            public GameObject Go;
            public Button Button;
            public Image Background;
            public Text Label;
            public string Id;
        }

        /// <summary>
        /// Sets the end-edit suppression flag before selecting, so the end-edit raised when the
        /// input loses focus to this click does not schedule a hide.
        /// </summary>
        private sealed class SuggestionPointerDownCatcher : MonoBehaviour, IPointerDownHandler
        {
            public TalentSearchController Owner;
            public int Index;

            public void OnPointerDown(PointerEventData eventData)
            {
                Owner._suppressEndEditOnce = true;
                Owner.SelectByIndex(Index);
            }
        }
    }
}
