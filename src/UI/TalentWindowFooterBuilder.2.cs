/*
 * Creates the apply and reset-draft buttons at the bottom centre of the panel, with localized
 * labels and offsets and sizes from the layout. It returns their Button and Text components. Both
 * buttons start inactive.
 */
using Integration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;
namespace UI
{
    internal static class TalentWindowFooterBuilder
    {
        internal sealed class Result
        {
            public UnityEngine.UI.Button ApplyButton;
            public Text ApplyBtnLabel;

            public UnityEngine.UI.Button ResetButton;
            public Text ResetBtnLabel;
        }
        public static Result Build(Transform panel, TalentUiLayout layout)
        {
            var result = new Result();
            var (applyGo, applyButton, applyLabel) = UiFactory.CreateButtonBottomCenter(panel, "ApplyButton", JotunnLocalization.T("tt_ui_apply"), layout.ApplyButtonOffset, layout.ApplyButtonSize);
            // Created hidden; showing the button is up to whoever holds the Result, which exposes
            // only the Button and label.
            applyGo.SetActive(false);
            result.ApplyButton = applyButton;
            result.ApplyBtnLabel = applyLabel;
            var (resetGo, resetButton, resetLabel) = UiFactory.CreateButtonBottomCenter(panel, "ResetButton", JotunnLocalization.T("tt_ui_reset_draft"), layout.ResetButtonOffset, layout.ResetButtonSize);
            resetGo.SetActive(false);
            result.ResetButton = resetButton;
            result.ResetBtnLabel = resetLabel;
            return result;
        }
    }
}
