/*
 * Builds the search box and its dropdown as children of the panel. The box is a hand-assembled
 * InputField on a sliced text_field image, with a Text child for typed input and a second Text for
 * the localized placeholder. The dropdown is a sibling placed just under the box, at the box's
 * width. A VerticalLayoutGroup stacks its rows, and a ContentSizeFitter grows its height to fit
 * them. The dropdown starts hidden, and the four references are returned in a Result for the
 * caller to fill and show.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using M2Core.UI;
using Integration;

namespace UI
{
    internal static class TalentWindowSearchBuilder
    {
        public static Result Build(Transform panel, TalentUiLayout layout, TalentUiTheme theme)
        {
            var result = new Result();

            var inputGo = new GameObject("SearchBox", typeof(RectTransform), typeof(Image), typeof(InputField));
            inputGo.transform.SetParent(panel, false);
            result.SearchInputRt = (RectTransform)inputGo.transform;
            // The dropdown's position is derived later from this rect's anchoredPosition and
            // sizeDelta, so the box must be placed before that.
            UiFactory.SetTopRight(result.SearchInputRt, layout.SearchOffset, layout.SearchSize);

            var inputImg = inputGo.GetComponent<Image>();
            inputImg.sprite = UiSprites.Get("text_field");
            inputImg.type = Image.Type.Sliced;
            inputImg.color = theme.SearchBoxBackground;
            // The background takes raycasts so clicks anywhere on the box, not just on the text,
            // reach the InputField.
            inputImg.raycastTarget = true;

            result.SearchInput = inputGo.GetComponent<InputField>();
            result.SearchInput.lineType = InputField.LineType.SingleLine;
            // Single-line, capped at the layout's limit; with SingleLine a press of Enter ends
            // editing instead of adding a line break.
            result.SearchInput.characterLimit = layout.SearchCharacterLimit;

            var textRt = UiFactory.CreateRect("Text", inputGo.transform);
            UiFactory.SetRectStretch(textRt, new Vector2(layout.SearchTextPaddingX, layout.SearchTextPaddingY), new Vector2(-layout.SearchTextPaddingX, -layout.SearchTextPaddingY));
            var text = textRt.gameObject.AddComponent<Text>();
            text.text = "";
            text.font = UiTheme.Fonts.Body;
            text.fontSize = layout.SearchFontSize;
            text.color = Color.white;
            text.alignment = TextAnchor.MiddleLeft;
            // Rich text is off so any angle-bracket markup the player types shows literally
            // instead of being formatted.
            text.supportRichText = false;
            result.SearchInput.textComponent = text;

            var placeholderRt = UiFactory.CreateRect("Placeholder", inputGo.transform);
            // Reuses the text rect's offsets so the placeholder sits exactly where typed text will
            // appear.
            UiFactory.SetRectStretch(placeholderRt, textRt.offsetMin, textRt.offsetMax);
            var placeholder = placeholderRt.gameObject.AddComponent<Text>();
            placeholder.text = TalentLocalization.T("tt_ui_search_placeholder");
            placeholder.font = UiTheme.Fonts.Body;
            placeholder.fontSize = layout.SearchFontSize;
            placeholder.color = theme.SearchPlaceholderColor;
            placeholder.alignment = TextAnchor.MiddleLeft;
            // The placeholder ignores raycasts so it never sits between a click and the field.
            placeholder.raycastTarget = false;
            result.SearchInput.placeholder = placeholder;

            result.SearchDropdown = new GameObject("SearchDropdown", typeof(RectTransform), typeof(Image), typeof(VerticalLayoutGroup), typeof(ContentSizeFitter));
            result.SearchDropdown.transform.SetParent(panel, false);
            result.SearchDropdownRt = (RectTransform)result.SearchDropdown.transform;
            // The dropdown takes the box's x and the box's y lowered by its height plus the gap,
            // so its top edge sits just below the box at the same width. For example, a box at
            // (-10, -20) sized 200x30 with a gap of 4 gives a dropdown at (-10, -54), 200 wide.
            // The initial height only holds until the size fitter runs.
            UiFactory.SetTopRight(result.SearchDropdownRt, new Vector2(result.SearchInputRt.anchoredPosition.x, result.SearchInputRt.anchoredPosition.y - result.SearchInputRt.sizeDelta.y - layout.SearchDropdownGap), new Vector2(result.SearchInputRt.sizeDelta.x, layout.SearchDropdownInitialHeight));

            var dropImg = result.SearchDropdown.GetComponent<Image>();
            dropImg.sprite = UiSprites.Get("text_field");
            dropImg.type = Image.Type.Sliced;
            dropImg.color = theme.SearchDropdownBackground;
            dropImg.raycastTarget = true;

            var v = result.SearchDropdown.GetComponent<VerticalLayoutGroup>();
            v.padding = new RectOffset(layout.SearchDropdownPadding, layout.SearchDropdownPadding, layout.SearchDropdownPadding, layout.SearchDropdownPadding);
            v.spacing = layout.SearchDropdownSpacing;
            v.childControlHeight = true;
            v.childForceExpandHeight = false;
            v.childForceExpandWidth = true;
            v.childAlignment = TextAnchor.UpperLeft;

            var fitter = result.SearchDropdown.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Width stays as set above, while height follows the rows' preferred sizes, so the
            // dropdown grows and shrinks with its entries.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            // Hidden until there is something to suggest.
            result.SearchDropdown.SetActive(false);

            return result;
        }

        internal sealed class Result
        {
            public InputField SearchInput;
            public RectTransform SearchInputRt;
            public GameObject SearchDropdown;
            public RectTransform SearchDropdownRt;
        }
    }
}
