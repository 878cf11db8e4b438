/*
 * Adds the window header to the panel: a localized, outlined orange title at the top centre, an
 * "X" close button at the top right, an orange number token at the top left for points, and a
 * localized stats button at the top left. It returns only the components that other code updates
 * or wires up. The GameObjects it creates are reached through those components.
 */
using Integration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    internal static class TalentWindowHeaderBuilder
    {
        internal sealed class Result
        {
            public Text TitleText;
            public Text PointsText;
            public UnityEngine.UI.Button CloseButton;
            public UnityEngine.UI.Button StatsButton;
            public Text StatsBtnLabel;
        }

        public static Result Build(Transform panel, TalentUiLayout layout)
        {
            var result = new Result();

            var (titleGo, title) = UiFactory.CreateTextTopCenter(
                panel,
                "Title",
                Integration.JotunnLocalization.T("tt_ui_talents_title"),
                layout.TitleOffset,
                layout.TitleSize,
                GUIManager.Instance.NorseBold,
                layout.TitleFontSize,
                GUIManager.Instance.ValheimOrange,
                outline: true,
                outlineColor: Color.black);
            // Alignment is set after creation so the title text sits at the top of its rect.
            title.alignment = TextAnchor.UpperCenter;
            result.TitleText = title;

            var (_, closeButton, _) = UiFactory.CreateButtonTopRight(panel, "CloseButton", "X", layout.CloseButtonOffset, layout.CloseButtonSize);
            result.CloseButton = closeButton;

            var (pointsTokenGo, pointsImage, pointsText) = UiFactory.CreateNumberToken(
                panel,
                "Points",
                UiFactory.Presets.TopLeft,
                layout.PointsTokenOffset,
                layout.PointsTokenSize,
                GUIManager.Instance.ValheimOrange,
                GUIManager.Instance.AveriaSerifBold,
                layout.PointsTokenFontSize,
                Color.white);
            // Shows 0 until other code writes the real point count to PointsText.
            pointsText.text = "0";
            result.PointsText = pointsText;

            var (statsGo, statsButton, statsLabel) = UiFactory.CreateButtonTopLeft(panel,"StatsButton",Integration.JotunnLocalization.T("tt_ui_stats"),layout.StatsButtonOffset, layout.StatsButtonSize);
            result.StatsButton = statsButton;
            result.StatsBtnLabel = statsLabel;
            return result;
        }
    }
}
