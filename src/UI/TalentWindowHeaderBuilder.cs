/*
 * Builds the window header on the given panel and returns the parts the caller needs to drive in a
 * Result. The parts are a centred localized title, a top-right "X" close button, a top-left points
 * token, and the Stats and Builds buttons. Every position and size comes from the layout. The
 * created GameObjects themselves are discarded; only their Text and Button components are kept.
 */
using UnityEngine;
using UnityEngine.UI;
using M2Core.UI;
using Integration;

namespace UI
{
    internal static class TalentWindowHeaderBuilder
    {
        public static Result Build(Transform panel, TalentUiLayout layout)
        {
            var result = new Result();

            var (_, title) = UiFactory.CreateTextTopCenter(panel, "Title", TalentLocalization.T("tt_ui_talents_title"), layout.TitleOffset, layout.TitleSize, UiTheme.Fonts.Norse, layout.TitleFontSize, UiTheme.Colors.Orange, true, Color.black);
            // Centred text keeps the title balanced over the panel whatever length the localized
            // string has.
            title.alignment = TextAnchor.MiddleCenter;
            result.TitleText = title;

            // The close button's label is a literal "X" and is not localized, so its Text is not
            // kept.
            var (_, close, _) = UiFactory.CreateButtonTopRight(panel, "CloseButton", "X", layout.CloseButtonOffset, layout.CloseButtonSize);
            result.CloseButton = close;

            var (_, _, points) = UiFactory.CreateNumberToken(panel, "Points", UiFactory.Presets.TopLeft, layout.PointsTokenOffset, layout.PointsTokenSize, UiTheme.Colors.Orange, UiTheme.Fonts.Body, layout.PointsTokenFontSize, Color.white);
            // Starts at "0" so the token shows a number before the first points update writes the
            // real value.
            points.text = "0";
            result.PointsText = points;

            var (_, stats, statsLabel) = UiFactory.CreateButtonTopLeft(panel, "StatsButton", TalentLocalization.T("tt_ui_stats"), layout.StatsButtonOffset, layout.StatsButtonSize);
            result.StatsButton = stats;
            result.StatsBtnLabel = statsLabel;

            var (_, builds, buildsLabel) = UiFactory.CreateButtonTopLeft(panel, "BuildsButton", TalentLocalization.T("tt_ui_builds"), layout.BuildsButtonOffset, layout.BuildsButtonSize);
            result.BuildsButton = builds;
            result.BuildsBtnLabel = buildsLabel;

            return result;
        }

        internal sealed class Result
        {
            public Text TitleText;
            public Text PointsText;
            public Button CloseButton;
            public Button StatsButton;
            public Text StatsBtnLabel;
            public Button BuildsButton;
            public Text BuildsBtnLabel;
        }
    }
}
