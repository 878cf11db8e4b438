using System;
using System.Collections.Generic;
using Integration;
using Core;
using Talents.Shared;
using M2Core.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using Object = UnityEngine.Object;
namespace UI
{
    /// <summary>
    /// The talent tree's search box: it holds the search indexes, the
    /// dropdown and the keyboard and gamepad handling. The owner provides
    /// the display names through <see cref="Bind"/> and calls
    /// <see cref="RebuildIndex"/> when the tree's layout changes.
    /// </summary>
    internal sealed class TalentSearchController
    {
        private const int DefaultIndexCapacity = 256;
        private const int DefaultMatchBufferCapacity = 256;
        private const int DefaultSuggestionsCapacity = 16;
        /// <summary>
        /// Scores fall in bands: name prefix, then name substring, then id prefix, then id
        /// substring, then the id-plus-name text. Each band subtracts the matched text's length, so
        /// shorter texts rank higher within a band. Example: with query "fire", a name "fire"
        /// scores 996 and "fireball" scores 992.
        /// </summary>
        private const int ScorePrefixNameBase = 1000;
        private const int ScoreContainsNameBase = 800;
        private const int ScorePrefixIdBase = 600;
        private const int ScoreContainsIdBase = 400;
        private const int ScoreContainsHaystackBase = 200;
        /// <summary>Talents come before stats in the combined list.</summary>
        private const int GroupTalents = 0, GroupStats = 1;
        public readonly struct SearchChoice
        {
            public readonly SearchChoiceKind Kind;
            public readonly string StatId;
            public readonly string Query;
            public SearchChoice(SearchChoiceKind kind, string statId, string query)
            {
                Kind = kind;
                StatId = statId;
                Query = query;
            }
        }
        public enum SearchChoiceKind { Talent, Stat, AllWith, NearbyPlayers, Typed }

        private readonly TalentUiTheme _theme;
        private readonly TalentUiLayout _layout;
        private Text _more;
        private readonly InputField _input;
        private readonly RectTransform _inputRt;
        private readonly GameObject _dropdown;
        private readonly RectTransform _dropdownRt;
        /// <summary>
        /// Set by Bind; without it the name key stands in for the name.
        /// </summary>
        private Func<TalentDefinition, string> _displayName;

        // == the combined index ==============================================
        private readonly List<SearchItem> _index = new List<SearchItem>(DefaultIndexCapacity);
        private readonly List<SearchMatch> _matchBuffer = new List<SearchMatch>(DefaultMatchBufferCapacity);
        private readonly List<SuggestionEntry> _suggestions = new List<SuggestionEntry>(DefaultSuggestionsCapacity);
        private readonly StatSearchIndex _stats = new StatSearchIndex();
        private readonly HashSet<string> _searchableStats = new HashSet<string>();
        // == the dropdown ===================================================
        /// <summary>
        /// Talent names and stats ("Health", "Stamina", ...), one list, fixed
        /// order, selectable by keyboard and gamepad.
        /// </summary>
        private readonly List<ListItem> _items = new List<ListItem>(DefaultIndexCapacity);
        private int _selected = -1;
        private bool _suppressSearchEvents, _suppressEndEditOnce, _selecting, _pendingHide;
        private int _offset;
        private bool _browsing;
        private string _query;
        private IReadOnlyList<string> _matchedStats = Array.Empty<string>();
        /// <summary>
        /// A negative value means no typed search is pending. Otherwise it holds the unscaled time
        /// at which MarkTyped runs.
        /// </summary>
        private float _markTypedAt = -1f;
        public event Action<SearchChoice, IReadOnlyList<string>> Chosen;
        public event Action Emptied;
        public TalentSearchController(
            InputField input,
            RectTransform inputRt,
            GameObject dropdown,
            RectTransform dropdownRt,
            TalentUiTheme theme = null,
            TalentUiLayout layout = null)
        {
            _input = input;
            _inputRt = inputRt;
            _dropdown = dropdown;
            _dropdownRt = dropdownRt;
            _theme = theme ?? TalentUiTheme.Default;
            _layout = layout ?? TalentUiLayout.Default;
            if (_dropdown != null)
                _dropdown.AddComponent<DropdownScrollCatcher>().Owner = this;
        }
        private sealed class DropdownScrollCatcher : MonoBehaviour, IScrollHandler
        {
            public TalentSearchController Owner;
            public void OnScroll(PointerEventData eventData)
            {
                // Wheel up scrolls toward the top. Each event moves one row, whatever the size of
                // the delta.
                if (eventData.scrollDelta.y > 0) Owner.ScrollBy(-1);
                else if (eventData.scrollDelta.y < 0) Owner.ScrollBy(+1);
            }
        }
        private void ScrollBy(int steps)
        {
            int o = ListWindow.Scroll(_offset, steps, _items.Count, RowCount);
            // An unchanged offset leaves nothing to redraw.
            if (o == _offset) return;
            _offset = o;
            ShowRows();
        }

        /// <summary>
        /// Sets the display name source used when indexing and hooks the
        /// search box's change and end-edit events.
        /// </summary>
        public void Bind(Func<TalentDefinition, string> displayName)
        {
            _displayName = displayName;
            // Clearing first lets Bind run again without doubling the handlers. It also drops any
            // other listeners on these two events.
            _input.onValueChanged.RemoveAllListeners();
            _input.onEndEdit.RemoveAllListeners();
            _input.onValueChanged.AddListener(OnSearchChanged);
            _input.onEndEdit.AddListener(OnSearchEndEdit);
        }
        public void RebuildIndex(IEnumerable<TalentDefinition> defs)
        {
            _index.Clear();

            // The stat index gets every node from this one pass, including
            // the talents that are not searchable by name.
            var nodes = new List<IndexedNode>(1024);

            foreach (var def in defs)
            {
                if (def == null)
                    continue;
                // A locked node still enters the stat index, flagged as locked, but it is never
                // searchable by name.
                var locked = SectorRegistry.IsLocked(def.SectorId);

                nodes.Add(ToIndexedNode(def, locked));

                // Only keystones are added to the name index.
                if (def.Tier != NodeTier.Keystone)
                    continue;
                if (locked)
                    continue;

                var id = def.Id ?? string.Empty;
                // Without a display-name source, the name key is used, and the id when that is
                // null as well.
                var name = _displayName == null ? def.NameKey ?? id : _displayName(def);
                var idL = id.ToLowerInvariant();
                var nameL = (name ?? string.Empty).ToLowerInvariant();
                // The id-plus-name text is reached only when neither part contains the query
                // alone, as with a query that spans the space between them.
                _index.Add(new SearchItem
                {
                    Id = id,
                    Name = name,
                    IdLower = idL,
                    NameLower = nameL,
                    // Id in front, with a separator between id and name
                    HaystackLower = idL + " " + nameL
                });
            }

            _searchableStats.Clear();
            foreach (var s in StatCatalog.Stats)
                if (s.Searchable)
                    _searchableStats.Add(s.Id);
            _stats.Rebuild(nodes, TalentStatLabels.StatName, _searchableStats);
        }

        private static IndexedNode ToIndexedNode(TalentDefinition def, bool locked)
        {
            var stats = new List<string>(2);
            var affectsOthers = false;
            foreach (var effect in def.Effects)
            {
                if (!(effect is IStatProgressionProvider provider))
                    continue;
                foreach (var row in StatCatalog.RowsFor(provider.CacheKey))
                {
                    stats.Add(row.StatId);
                    affectsOthers |= row.AffectsOthers;
                }
            }

            var sector = SectorRegistry.Get(def.SectorId);
            return new IndexedNode(
                def.Id,
                sector?.Order ?? 0,
                def.PosRing,
                def.PosOffset,
                stats,
                locked,
                affectsOthers);
        }

        // == search box ======================================================
        // Empties the box without raising the change events and hides the
        // dropdown.
        public void Clear()
        {
            // The flag makes OnSearchChanged ignore this programmatic clear. The finally block
            // restores it even if the setter throws.
            _suppressSearchEvents = true;
            try
            {
                _input.text = string.Empty;
            }
            finally
            {
                _suppressSearchEvents = false;
            }

            // Cancels a pending typed search so that a cleared box reports nothing later.
            _markTypedAt = -1f;
            HideDropdown();
        }

        /// <summary>
        /// Gives the search box focus.
        /// </summary>
        public void Focus()
        {
            if (_input == null)
                return;

            _input.Select();
            _input.ActivateInputField();

            // An existing search brings its dropdown back up
            if (!string.IsNullOrWhiteSpace(_input.text))
                UpdateSuggestions(_input.text);
        }

        public void HideDropdown()
        {
            _pendingHide = false;
            if (_dropdown != null)
                _dropdown.SetActive(false);

            _selected = -1;
            _browsing = false;
        }

        public void TickGamepad()
        {
            if (_input == null || _dropdown == null)
                return;

            if (!_browsing)
            {
                // A stick press opens browse mode only while it is closed. After that the stick
                // and d-pad navigate.
                if (ZInput.GetButtonDown("JoyLStick"))
                    OpenBrowse();
                return;
            }

            if (ZInput.GetButtonDown("JoyDPadDown") || ZInput.GetButtonDown("JoyLStickDown"))
                Move(+1, rumble: true);
            else if (ZInput.GetButtonDown("JoyDPadUp") || ZInput.GetButtonDown("JoyLStickUp"))
                Move(-1, rumble: true);
            else if (ZInput.GetButtonDown("JoyTabRight"))
                SwitchGroup(+1);
            else if (ZInput.GetButtonDown("JoyTabLeft"))
                SwitchGroup(-1);
            else if (ZInput.GetButtonDown("JoyButtonA"))
            {
                // GetKeyDown (see `IsSubmitKeyDown`) can never see a gamepad
                // button, so A is handled here.
                ZInput.ResetButtonStatus("JoyButtonA");
                TrySelectCurrent();
            }
        }

        /// <summary>
        /// Opens what typing would have: every searchable talent and every
        /// stat, text box still empty.
        /// </summary>
        private void OpenBrowse()
        {
            // Sorting a copy leaves the index order unchanged.
            var all = new List<SearchItem>(_index);
            all.Sort((a, b) => string.Compare(a.Name, b.Name, StringComparison.CurrentCultureIgnoreCase));

            _items.Clear();
            AddTalentGroup(all);
            _matchedStats = _stats.AllStats();
            // Browse has no query, so there is no "all with" row. The nearby-players row appears
            // whenever it has nodes.
            AddStatGroup(_matchedStats, withAllWith: false, query: null, nearbyPlayers: true);
            // With nothing to list, browse mode is not entered.
            if (_items.Count == 0)
                return;

            // Browse mode is set before ShowList so the rows are drawn without query highlighting,
            // since _query may be left from an earlier search.
            _browsing = true;
            ShowList();
        }
        /// <summary>
        /// Moves the selection to the first selectable row of the next or
        /// previous group. A no-op when that group has no selectable row.
        /// </summary>
        private void SwitchGroup(int direction)
        {
            if (_selected < 0)
                return;
            // A wanted group outside the list matches no row, so switching past the first or last
            // group does nothing.
            int wanted = _items[_selected].Group + direction;
            for (int i = 0; i < _items.Count; i++)
            {
                if (_items[i].Group != wanted || !_items[i].Selectable)
                    continue;
                Select(i);
                if (GamepadRumble.instance != null)
                    GamepadRumble.instance.PlayGlobalSelectVibration();
                return;
            }
        }

        //-------------------dropdown placement-------------------

        /// <summary>
        /// Places the dropdown below the search box.
        /// </summary>
        private void AlignDropdown()
        {
            if (_dropdownRt == null || _inputRt == null)
                return;

            // Example: a box at y -40, 30 high, with a gap of 4 puts the dropdown at y -74.
            _dropdownRt.anchoredPosition = new Vector2(
                _inputRt.anchoredPosition.x,
                _inputRt.anchoredPosition.y - _inputRt.sizeDelta.y - _layout.SearchDropdownGap);
        }

        public bool IsDropdownVisible => _dropdown != null && _dropdown.activeSelf;

        public void Tick()
        {
            if (_input == null || _dropdown == null)
                return;

            // Tick must run every frame for the delayed typed search to fire. Unscaled time keeps
            // it working while the time scale is zero.
            if (_markTypedAt >= 0f && UnityEngine.Time.unscaledTime >= _markTypedAt)
            {
                _markTypedAt = -1f;
                MarkTyped();
            }

            // A click landed outside the box: the dropdown got one frame
            // of life, now it goes unless a selection is underway
            if (_pendingHide)
            {
                _pendingHide = false;
                if (!_selecting)
                    HideDropdown();
                // On the frame a deferred hide is handled, no keyboard navigation runs.
                return;
            }

            bool active = _dropdown.activeSelf;
            if (!active)
                return;

            // Keyboard navigation works only while the search box itself has
            // focus
            if (_input.isFocused)
            {
                if (ZInput.GetKeyDown(KeyCode.DownArrow))
                    Move(+1);
                else if (ZInput.GetKeyDown(KeyCode.UpArrow))
                    Move(-1);
                else if (IsSubmitKeyDown())
                    TrySelectCurrent();
            }
        }
        private void OnSearchEndEdit(string value)
        {
            // TrySelectCurrent deactivates the input field, which raises end-edit. That event, and
            // any text change made by a Chosen handler, must not schedule a hide or a new search.
            if (_selecting)
                return;
            // A pointer-down on a row sets this flag. The next end-edit consumes it instead of
            // scheduling a hide.
            if (_suppressEndEditOnce)
            {
                _suppressEndEditOnce = false;
            }
            else
            {
                // Enter ended the edit: the highlighted row is the one meant
                if (IsSubmitKeyDown())
                {
                    if (TrySelectCurrent())
                        return;
                }

                // Every other way out (a click outside among them) gives the
                // dropdown one frame of life instead: hiding right now would
                // take the click with it
                _pendingHide = true;
            }
        }
        private void OnSearchChanged(string raw)
        {
            if (_suppressSearchEvents || _selecting)
                return;

            // Whitespace-only text counts as empty. It cancels the pending search, hides the
            // dropdown and raises Emptied.
            if (string.IsNullOrWhiteSpace(raw))
            {
                _markTypedAt = -1f;
                HideDropdown();
                Emptied?.Invoke();
                return;
            }

            UpdateSuggestions(raw);
            // Each change pushes the deadline back. The typed search fires only once typing has
            // paused for SearchMarkTypedDelay seconds.
            _markTypedAt = Time.unscaledTime + _layout.SearchMarkTypedDelay;
        }
        private void MarkTyped()
        {
            // This reads the box's current text, not the text from when it was scheduled.
            var text = (_input.text ?? string.Empty).Trim();
            if (text.Length == 0)
                return;

            // The searchable talents with this in their name
            var t = text.ToLowerInvariant();
            // Here talents match by name substring only. Ids and scoring play no part, unlike in
            // the dropdown.
            var talents = new List<string>();
            foreach (var e in _index)
                if (e.NameLower.Contains(t))
                    talents.Add(e.Id);

            // The nearby-players entry is a suggestion row, not a stat, so
            // its nodes are added here rather than through MatchStats
            if (TalentLocalization.T("tt_ui_search_nearby_players").IndexOf(text, StringComparison.CurrentCultureIgnoreCase) >= 0)
                talents.AddRange(_stats.NodesForNearbyPlayers());

            Chosen?.Invoke(
                new SearchChoice(SearchChoiceKind.Typed, statId: null, query: text),
                _stats.NodesForAll(_stats.MatchStats(text), talents));
        }

        private void UpdateSuggestions(string raw)
        {
            var query = raw.Trim();
            // The lowercase form scores talents. The trimmed original goes to the stat match and
            // the highlighting.
            var q = query.ToLowerInvariant();
            if (q.Length == 0)
            {
                HideDropdown();
                return;
            }

            _matchBuffer.Clear();

            foreach (var entry in _index)
            {
                int score = ScoreMatch(entry, q);
                // A score of zero or below counts as no match. This includes a text at least as
                // long as its band's base.
                if (score <= 0)
                    continue;

                _matchBuffer.Add(new SearchMatch
                {
                    Item = entry, Score = score
                });
            }

            // Best matches first
            _matchBuffer.Sort((a, b) => b.Score.CompareTo(a.Score));

            var talents = new List<SearchItem>(_matchBuffer.Count);
            foreach (var match in _matchBuffer)
                talents.Add(match.Item);

            _items.Clear();
            AddTalentGroup(talents);
            // Kept for the row highlighting and for the "all with" choice.
            _query = query;
            _matchedStats = _stats.MatchStats(query);
            // The nearby-players entry belongs below the stat rows
            var nearbyPlayers = TalentLocalization
                .T("tt_ui_search_nearby_players")
                .IndexOf(query, StringComparison.CurrentCultureIgnoreCase) >= 0;
            AddStatGroup(_matchedStats, withAllWith: true, query: query,
                nearbyPlayers: nearbyPlayers);

            if (_items.Count == 0)
                HideDropdown();
            else
            {
                // Typing leaves browse mode so the matched text gets highlighted.
                _browsing = false;
                ShowList();
            }
        }

        /// <summary>
        /// One group of the combined list, under its header line. `talents`
        /// is already in output order.
        /// </summary>
        private void AddTalentGroup(List<SearchItem> talents)
        {
            // An empty group gets no header.
            if (talents.Count == 0)
                return;

            _items.Add(new
                ListItem
                {
                    Kind = ItemKind.Header,
                    Group = GroupTalents,
                    Label = TalentLocalization.T("tt_ui_search_group_talents")
                });

            foreach (var t in talents)
                _items.Add(new
                    ListItem
                    {
                        Kind = ItemKind.Talent, Group = GroupTalents, Label = t.Name, TalentId = t.Id
                    });
        }
        private void AddStatGroup(IReadOnlyList<string> stats, bool withAllWith, string query,
            bool nearbyPlayers)
        {
            // The nearby-players node count is taken only when that row is wanted. A count of zero
            // leaves the row out.
            var nearby = nearbyPlayers ? _stats.NodesForNearbyPlayers().Count : 0;
            // Likewise, the stat header appears only when the group has at least one row.
            if (stats.Count == 0 && nearby == 0)
                return;

            _items.Add(new
                ListItem
                {
                    Kind = ItemKind.Header,
                    Group = GroupStats,
                    Label = TalentLocalization.T("tt_ui_search_group_stats")
                });

            // The "all with" row only makes sense when more than one stat
            // matched
            if (withAllWith && stats.Count > 1)
                _items.Add(new
                    ListItem
                    {
                        Kind = ItemKind.AllWith,
                        Group = GroupStats,
                        Label = StatFormat.Apply(TalentLocalization.T("tt_ui_search_all_with"), query),
                        Count = _stats.NodesForAll(stats, null).Count.ToString()
                    });

            foreach (var s in stats)
                _items.Add(new
                    ListItem
                    {
                        Kind = ItemKind.Stat,
                        Group = GroupStats,
                        Label = TalentStatLabels.StatName(s),
                        StatId = s,
                        Count = _stats.NodesFor(s).Count.ToString()
                    });

            // Last stat row on purpose
            if (nearby > 0)
                _items.Add(new
                    ListItem
                    {
                        Kind = ItemKind.NearbyPlayers,
                        Group = GroupStats,
                        Label = TalentLocalization.T("tt_ui_search_nearby_players"),
                        Count = nearby.ToString()
                    });
        }

        private void ShowList()
        {
            // A new list always starts scrolled to the top.
            _offset = 0;
            // First selectable row, counting from outside the list
            _selected = NextSelectable(-1, +1);
            ShowRows();
            // ShowRows must run first. It creates the row slots that FitDropdownWidth measures
            // with, and on the first show there are none before it.
            FitDropdownWidth();
            AlignDropdown();
            _dropdown.SetActive(true);
        }

        /// <summary>
        /// Widens the dropdown to fit its widest row, never narrower than
        /// the search box.
        /// </summary>
        private void FitDropdownWidth()
        {
            if (_suggestions.Count == 0 || _dropdownRt == null || _inputRt == null)
                return;

            // The first row's Text is the measuring tool. Only the font size is switched per row,
            // and the width is taken from the plain label, not from the highlighted markup.
            var measurer = _suggestions[0].Label;
            var settings = measurer.GetGenerationSettings(Vector2.zero);

            float widest = 0f;
            foreach (var it in _items)
            {
                settings.fontSize = it.Kind == ItemKind.Header
                    ? _layout.SearchGroupHeaderFontSize
                    : _layout.SuggestionFontSize;
                var preferred = measurer.cachedTextGeneratorForLayout.GetPreferredWidth(it.Label ?? string.Empty,
                                    settings) /
                                measurer.pixelsPerUnit;
                widest = Mathf.Max(widest, preferred);
            }

            // Example: a widest label of 180, label padding 8, count column 40 and dropdown
            // padding 6 give 180 + 16 + 40 + 12 = 248. The result is never narrower than the
            // search box.
            var want = widest + _layout.SuggestionLabelPaddingX * 2f + _layout.SuggestionCountWidth
                       + _layout.SearchDropdownPadding * 2f;
            _dropdownRt.sizeDelta = new Vector2(Mathf.Max(_inputRt.sizeDelta.x, Mathf.Ceil(want)),
                _dropdownRt.sizeDelta.y);
        }

        private int ScoreMatch(SearchItem item, string q)
        {
            // Display names first, then ids, then the combined text
            if (item.NameLower.StartsWith(q))
                return ScorePrefixNameBase - item.NameLower.Length;

            if (item.NameLower.Contains(q))
                return ScoreContainsNameBase - item.NameLower.Length;

            if (item.IdLower.StartsWith(q))
                return ScorePrefixIdBase - item.IdLower.Length;

            if (item.IdLower.Contains(q))
                return ScoreContainsIdBase - item.IdLower.Length;

            if (item.HaystackLower.Contains(q))
                return ScoreContainsHaystackBase - item.HaystackLower.Length;

            return 0;
        }

        /// <summary>
        /// Rows the dropdown currently has: bounded by its height, and by the
        /// list being shorter than that.
        /// </summary>
        private int RowCount => Mathf.Min(_layout.SearchMaxSuggestions, _items.Count);

        /// <summary>
        /// The nearest row that can be selected, stepping from `from` in
        /// `direction`; -1 when there is none. Headers are shown but never
        /// stopped on.
        /// </summary>
        private int NextSelectable(int from, int direction)
        {
            // Direction must be +1 or -1. Starting from -1 with +1 checks row 0 first.
            for (int i = from + direction; i >= 0 && i < _items.Count; i += direction)
                if (_items[i].Selectable)
                    return i;
            return -1;
        }

        /// <summary>
        /// The up/down movement, with or without rumble so the keyboard
        /// does not buzz on every keystroke.
        /// </summary>
        private void Move(int direction, bool rumble = false)
        {
            int next = NextSelectable(_selected, direction);
            // There is no wrap-around: at either end the selection stays put.
            if (next < 0)
                return;

            Select(index: next);
            if (rumble && GamepadRumble.instance != null)
                GamepadRumble.instance.PlayGlobalSelectVibration();
        }

        private void Select(int index)
        {
            _selected = index;

            // A header right above the selected row is scrolled into view
            // with it
            int rows = RowCount;
            // When the row just above the new selection is a header, the window aligns to that
            // header so the group title scrolls into view with its first row. Example: offset 5, 8
            // rows, index 3 below a header at 2 gives offset 2. Moving down to index 14 gives 14 -
            // 8 + 1 = 7.
            int target = index > 0 && !_items[index - 1].Selectable ? index - 1 : index;
            if (target < _offset)
                _offset = target;
            else if (index >= _offset + rows)
                _offset = index - rows + 1;

            // The clamp keeps the window full. The offset never passes Count - rows, so the last
            // row never sits above empty slots.
            _offset = Mathf.Clamp(_offset, 0, Mathf.Max(0, _items.Count - rows));
            ShowRows();
        }
        private void ShowRows()
        {
            int rows = RowCount;
            // Row slots are created on demand and never destroyed. Slots beyond the row count are
            // only hidden.
            EnsureSuggestionEntries(rows);

            // Example: 20 items, offset 4 and 8 rows leave 8 below.
            ShowMore(_items.Count - (_offset + rows));

            for (int i = 0; i < _suggestions.Count; i++)
            {
                var slot = _suggestions[i];
                bool visible = i < rows;
                slot.Go.SetActive(visible);
                if (!visible)
                    continue;

                var item = _items[_offset + i];
                var header = item.Kind == ItemKind.Header;
                // Typed: the search text lights up where it occurs
                slot.Label.text = !header && !_browsing ? WithMatch(item.Label, _query) : item.Label;
                slot.Label.fontSize = header ? _layout.SearchGroupHeaderFontSize : _layout.SuggestionFontSize;
                slot.Label.color = header ? UiTheme.Colors.Orange : Color.white;
                slot.Count.text = item.Count ?? string.Empty;
                // Headers catch no clicks, and SelectByRow rejects them anyway.
                slot.Background.raycastTarget = !header;
                slot.Background.color = header
                    ? Color.clear
                    : _offset + i == _selected ? _theme.SuggestionSelected : _theme.SuggestionNormal;
            }
        }

        /// <summary>
        /// The typed query lighting up in the suggestion it found. Labels
        /// that already hold markup are left alone.
        ///
        /// <para>A match that starts at a word boundary wins, else the
        /// first one anywhere; compared with
        /// <see cref="string.IndexOf(string,StringComparison)"/> ordinal
        /// and case-insensitive.</para>
        /// </summary>
        private static string WithMatch(string label, string query)
        {
            // A label containing '<' is returned as it is, so the inserted color tag never mixes
            // with existing markup.
            if (string.IsNullOrEmpty(label) || string.IsNullOrEmpty(query) || label.IndexOf('<') >= 0)
                return label;

            var needle = query.Trim();
            int at = -1;
            for (int i = label.IndexOf(needle, StringComparison.OrdinalIgnoreCase);
                 i >= 0;
                 i = i + 1 < label.Length ? label.IndexOf(needle, i + 1, StringComparison.OrdinalIgnoreCase) : -1)
            {
                if (at < 0)
                    at = i;
                // A hit at the label's start or after a non-alphanumeric character wins at once.
                // Otherwise the first hit is kept. Example: in "Bonfire Fire" the query "fire"
                // first hits at 3, after 'n', but 8, after a space, is chosen.
                if (i == 0 || !char.IsLetterOrDigit(label[i - 1]))
                {
                    at = i;
                    break;
                }
            }

            if (at < 0)
                return label;

            var yellow = ColorUtility.ToHtmlStringRGB(UiTheme.Colors.Yellow);
            // An ordinal case-insensitive hit is exactly as long as the needle, so the needle's
            // length marks where the match ends.
            return label.Substring(0, at)
                   + "<color=#" + yellow + ">" + label.Substring(at, needle.Length) + "</color>"
                   + label.Substring(at + needle.Length);
        }
        private void EnsureSuggestionEntries(int count)
        {
            while (_suggestions.Count < count)
            {
                var index = _suggestions.Count;
                var row = new GameObject($"Row_{index}",
                    typeof(RectTransform),
                    typeof(Image),
                    typeof(LayoutElement));
                row.transform.SetParent(_dropdown.transform, worldPositionStays: false);

                var rt = (RectTransform)row.transform;
                rt.sizeDelta = new Vector2(0f, _layout.SuggestionRowHeight);
                var layout = row.GetComponent<LayoutElement>();
                layout.minHeight = _layout.SuggestionRowHeight;
                layout.preferredHeight = _layout.SuggestionRowHeight;
                layout.flexibleHeight = 0f;

                var image = row.GetComponent<Image>();
                image.color = _theme.SuggestionNormal;
                image.raycastTarget = true;

                // Clicks are taken through the pointer-down catcher. The button's onClick is not
                // hooked here.
                var button = row.AddComponent<Button>();

                // The row colors are set by ShowRows, not by the button's
                // own transition
                button.transition = Selectable.Transition.None;
                var catcher = row.AddComponent<SuggestionPointerDownCatcher>();
                catcher.Owner = this;
                // Index is the slot's position in the visible window. SelectByRow adds the scroll
                // offset.
                catcher.Index = index;

                var label = MakeRowText(row.transform, "Label", TextAnchor.MiddleLeft,
                    new Vector2(_layout.SuggestionLabelPaddingX, 0f),
                    new Vector2(-_layout.SuggestionLabelPaddingX - _layout.SuggestionCountWidth, 0f));
                // MakeRowText turns rich text off, so only the label renders markup. The count and
                // the "more" line show their text literally.
                label.supportRichText =
                    true; // the typed query lights up (`WithMatch`)

                var countText = MakeRowText(row.transform, "Count", TextAnchor.MiddleRight,
                    new Vector2(_layout.SuggestionLabelPaddingX, 0f), new Vector2(-_layout.SuggestionLabelPaddingX, 0f));
                countText.color = _theme.StatsZeroTextColor;

                _suggestions.Add(new SuggestionEntry
                {
                    Go = row, Button = button, Background = image, Label = label, Count = countText
                });
            }
        }

        /// <summary>
        /// "... N more" line at the dropdown's bottom while the list
        /// continues past the visible rows; hidden otherwise.
        /// </summary>
        private void ShowMore(int below)
        {
            // The "more" line is created once, on first use.
            if (_more == null)
            {
                var row = new GameObject("More", typeof(RectTransform), typeof(LayoutElement));
                row.transform.SetParent(_dropdown.transform, worldPositionStays: false);

                var layout = row.GetComponent<LayoutElement>();
                layout.minHeight = layout.preferredHeight = _layout.SearchMoreHeight;

                _more = MakeRowText(row.transform, "Text", TextAnchor.MiddleCenter, Vector2.zero, Vector2.zero);
                _more.fontSize = _layout.SearchGroupHeaderFontSize;
                _more.color = _theme.StatsZeroTextColor;
            }

            var go = _more.transform.parent.gameObject;
            bool show = below > 0;
            if (show)
            {
                _more.text = StatFormat.Apply(TalentLocalization.T("tt_ui_search_more"), below.ToString());

                // Rows are created later than this line, so it is moved
                // back to the bottom
                go.transform.SetAsLastSibling();
            }

            if (go.activeSelf != show)
                go.SetActive(show);
        }

        private Text MakeRowText(Transform row, string name, TextAnchor alignment, Vector2 offsetMin,
            Vector2 offsetMax)
        {
            var go = new GameObject(name, typeof(RectTransform), typeof(Text));
            go.transform.SetParent(row, worldPositionStays: false);
            UiFactory.SetRectStretch((RectTransform)go.transform, offsetMin, offsetMax);

            var txt = go.GetComponent<Text>();
            txt.text = "";
            txt.font = UiTheme.Fonts.Body;
            txt.fontSize = _layout.SuggestionFontSize;
            txt.color = Color.white;
            txt.alignment = alignment;
            txt.supportRichText = false;
            txt.raycastTarget = false; // the row's Image owns the clicks

            return txt;
        }
        private void SelectByRow(int row)
        {
            int index = _offset + row;
            // A slot can be stale relative to the current list, so the row, the window and the
            // item are all checked.
            if (row < 0 || row >= RowCount || index >= _items.Count || !_items[index].Selectable)
                return;

            _selected = index;
            ShowRows();
            TrySelectCurrent();
        }

        /// <summary>
        /// Commits the highlighted row of the combined list: a header or
        /// an empty list has nothing to commit.
        /// </summary>
        private bool TrySelectCurrent()
        {
            if (_selected < 0 || _selected >= _items.Count)
                return false;

            var item = _items[_selected];
            if (!item.Selectable)
                return false;

            _markTypedAt =
                -1f; // the explicit choice replaces the pending typed search
            // The flag stays set through HideDropdown, DeactivateInputField and the Chosen
            // handlers, so the events they raise are ignored. The finally block clears it even if
            // a handler throws.
            _selecting = true;
            try
            {
                HideDropdown();
                // Deactivating raises end-edit, which the _selecting flag makes OnSearchEndEdit
                // ignore.
                _input.DeactivateInputField();
                // Headers never get here, because the Selectable check above rejects them.
                switch (item.Kind)
                {
                    case ItemKind.Talent:
                        Chosen?.Invoke(new SearchChoice(SearchChoiceKind.Talent, statId: null, query: null),
                            new[] { item.TalentId });
                        break;
                    case ItemKind.Stat:
                        Chosen?.Invoke(new SearchChoice(SearchChoiceKind.Stat, item.StatId, null),
                            _stats.NodesFor(item.StatId));
                        break;
                    case ItemKind.AllWith:
                        Chosen?.Invoke(new SearchChoice(SearchChoiceKind.AllWith, statId: null, query: _query),
                            _stats.NodesForAll(_matchedStats, null));
                        break;
                    case ItemKind.NearbyPlayers:
                        Chosen?.Invoke(new SearchChoice(SearchChoiceKind.NearbyPlayers, null, null),
                            _stats.NodesForNearbyPlayers());
                        break;
                }
            }
            finally
            {
                _selecting = false;
            }

            return true;
        }

        private static bool IsSubmitKeyDown()
        {
            // Both Enter keys submit. GetKeyDown sees only keyboard keys.
            return ZInput.GetKeyDown(KeyCode.Return) || ZInput.GetKeyDown(KeyCode.KeypadEnter);
        }

        private sealed class SearchItem
        {
            public string Id;
            public string Name;

            public string
                IdLower; // lowercase forms precomputed at rebuild, not per keystroke

            public string NameLower;
            public string HaystackLower;
        }

        private sealed class SuggestionEntry
        {
            public GameObject Go;
            public Button Button;
            public Image Background;
            public Text Label;
            public Text Count;
        }

        private sealed class SuggestionPointerDownCatcher : MonoBehaviour, IPointerDownHandler
        {
            public TalentSearchController Owner;
            public int Index;

            public void OnPointerDown(PointerEventData eventData)
            {
                // The end-edit this click causes must not schedule a hide
                Owner._suppressEndEditOnce = true;
                // Index is the row's position in the visible window
                Owner.SelectByRow(Index);
            }
        }

        // == stat + talent search, one dropdown ==============================
        private enum ItemKind
        {
            Header,
            Talent,
            Stat,
            AllWith,
            NearbyPlayers
        }

        private struct ListItem
        {
            public ItemKind Kind;
            public int Group;
            public string Label;

            // Right-hand column: a result count for stat rows; empty otherwise
            public string Count;

            // One of the two, by Kind
            public string TalentId;
            public string StatId;

            /// <summary>
            /// Only headers are unselectable.
            /// </summary>
            public bool Selectable => Kind != ItemKind.Header;
        }

        private struct SearchMatch
        {
            public SearchItem Item;
            public int Score;
        }
    }
}
