/*
 * Builds the search input and its dropdown container on the panel, and returns the four references
 * that TalentSearchController takes in its constructor. The input is a single-line InputField on a
 * sliced sprite, with padded child objects for text and placeholder. The dropdown is a separate
 * child of the panel, placed below the input. Its VerticalLayoutGroup and ContentSizeFitter make
 * it grow with the rows the controller adds. It starts inactive.
 */
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    internal static class TalentWindowSearchBuilder
    {
        internal sealed class Result
        {
            public InputField SearchInput;
            public RectTransform SearchInputRt;

            public GameObject SearchDropdown;
            public RectTransform SearchDropdownRt;
        }

        public static Result Build(Transform panel, TalentUiLayout layout, TalentUiTheme theme)
        {
            var result = new Result();

            var searchGo = new GameObject("SearchBox",typeof(RectTransform),typeof(Image),typeof(InputField));
            searchGo.transform.SetParent(panel, false);

            result.SearchInputRt = (RectTransform)searchGo.transform;
            UiFactory.SetTopRight(result.SearchInputRt,layout.SearchOffset,layout.SearchSize);

            var searchBg = searchGo.GetComponent<Image>();
            searchBg.sprite = GUIManager.Instance.GetSprite("text_field");
            searchBg.type = Image.Type.Sliced;
            searchBg.color = theme.SearchBoxBackground;
            // The background receives clicks, which is what lets the InputField gain focus.
            searchBg.raycastTarget = true;

            result.SearchInput = searchGo.GetComponent<InputField>();
            result.SearchInput.lineType = InputField.LineType.SingleLine;
            // The character limit comes from the layout.
            result.SearchInput.characterLimit = layout.SearchCharacterLimit;

            var searchText = UiFactory.CreateRect("Text", searchGo.transform);
            UiFactory.SetRectStretch(searchText,new Vector2(layout.SearchTextPaddingX, layout.SearchTextPaddingY),new Vector2(-layout.SearchTextPaddingX, -layout.SearchTextPaddingY));

            var searchTextComponent = searchText.gameObject.AddComponent<Text>();
            searchTextComponent.text = "";
            searchTextComponent.font = GUIManager.Instance.AveriaSerifBold;
            searchTextComponent.fontSize = layout.SearchFontSize;
            searchTextComponent.color = Color.white;
            searchTextComponent.alignment = TextAnchor.MiddleLeft;
            searchTextComponent.supportRichText = false;
            // The InputField renders typed text through this component, so without it nothing
            // typed would appear.
            result.SearchInput.textComponent = searchTextComponent;

            var placeholderRt = UiFactory.CreateRect("Placeholder", searchGo.transform);
            // The placeholder reuses the text child's offsets so both lines of text sit at the
            // same inset.
            UiFactory.SetRectStretch(placeholderRt, searchText.offsetMin, searchText.offsetMax);

            var placeholderText = placeholderRt.gameObject.AddComponent<Text>();
            placeholderText.text = Integration.JotunnLocalization.T("tt_ui_search_placeholder");
            placeholderText.font = GUIManager.Instance.AveriaSerifBold;
            placeholderText.fontSize = layout.SearchFontSize;
            placeholderText.color = theme.SearchPlaceholderColor;
            placeholderText.alignment = TextAnchor.MiddleLeft;
            // Raycasts are off so clicks pass to the input's background instead of stopping on the
            // placeholder.
            placeholderText.raycastTarget = false;
            result.SearchInput.placeholder = placeholderText;

            // The dropdown is a sibling of the search box rather than its child, so it is
            // positioned in panel space.
            result.SearchDropdown = new GameObject("SearchDropdown",typeof(RectTransform),typeof(Image),typeof(VerticalLayoutGroup),typeof(ContentSizeFitter));
            result.SearchDropdown.transform.SetParent(panel, false);

            result.SearchDropdownRt = (RectTransform)result.SearchDropdown.transform;
            // Uses the same position formula as AlignDropdown: the input's x, and its y minus its
            // height minus the gap. Both rects use top-right placement. The width copies the
            // input's width, and the initial height is overridden by the size fitter.
            UiFactory.SetTopRight(result.SearchDropdownRt,new Vector2(result.SearchInputRt.anchoredPosition.x,result.SearchInputRt.anchoredPosition.y-result.SearchInputRt.sizeDelta.y -layout.SearchDropdownGap),new Vector2(result.SearchInputRt.sizeDelta.x,layout.SearchDropdownInitialHeight));

            var dropBg = result.SearchDropdown.GetComponent<Image>();
            dropBg.sprite = GUIManager.Instance.GetSprite("text_field");
            dropBg.type = Image.Type.Sliced;
            dropBg.color = theme.SearchDropdownBackground;
            dropBg.raycastTarget = true;

            var layoutGroup = result.SearchDropdown.GetComponent<VerticalLayoutGroup>();
            layoutGroup.padding = new RectOffset(layout.SearchDropdownPadding,layout.SearchDropdownPadding,layout.SearchDropdownPadding,layout.SearchDropdownPadding);
            layoutGroup.spacing = layout.SearchDropdownSpacing;
            // childControlHeight lets each row's LayoutElement heights decide its size, while
            // width is forced to fill the dropdown.
            layoutGroup.childControlHeight = true;
            layoutGroup.childForceExpandHeight = false;
            layoutGroup.childForceExpandWidth = true;
            layoutGroup.childAlignment = TextAnchor.UpperLeft;

            var fitter = result.SearchDropdown.GetComponent<ContentSizeFitter>();
            fitter.horizontalFit = ContentSizeFitter.FitMode.Unconstrained;
            // Vertical preferred-size fitting makes the dropdown as tall as its active rows plus
            // padding and spacing. Horizontal fitting is left unconstrained, so the width set
            // above stays.
            fitter.verticalFit = ContentSizeFitter.FitMode.PreferredSize;

            result.SearchDropdown.SetActive(false);

            return result;
        }
    }
}
