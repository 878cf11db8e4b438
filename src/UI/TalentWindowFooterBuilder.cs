/*
 * Builds the footer's Apply and Reset buttons at the bottom centre of the panel. Their sizes and
 * offsets come from the layout and their labels from localization. The buttons and their label
 * texts are returned in a Result so the caller can wire and update them.
 */
using UnityEngine;
using UnityEngine.UI;
using M2Core.UI;
using Integration;

namespace UI
{
    internal static class TalentWindowFooterBuilder
    {
        public static Result Build(Transform panel, TalentUiLayout layout)
        {
            var result = new Result();

            var (applyGo, apply, applyLabel) = UiFactory.CreateButtonBottomCenter(panel, "ApplyButton", TalentLocalization.T("tt_ui_apply"), layout.ApplyButtonOffset, layout.ApplyButtonSize);
            // Both buttons start hidden. Nothing here shows them again; that is left to whoever
            // holds the Result.
            applyGo.SetActive(false);
            result.ApplyButton = apply;
            result.ApplyBtnLabel = applyLabel;

            var (resetGo, reset, resetLabel) = UiFactory.CreateButtonBottomCenter(panel, "ResetButton", TalentLocalization.T("tt_ui_reset_draft"), layout.ResetButtonOffset, layout.ResetButtonSize);
            resetGo.SetActive(false);
            result.ResetButton = reset;
            result.ResetBtnLabel = resetLabel;

            return result;
        }

        internal sealed class Result
        {
            public Button ApplyButton;
            public Text ApplyBtnLabel;
            public Button ResetButton;
            public Text ResetBtnLabel;
        }
    }
}
