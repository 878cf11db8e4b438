/*
 * Builds the talent tree area: a padded background, a masked viewport, a fixed-size content rect
 * centred in it, and a world rect that holds a paths layer under a nodes layer. A ScrollRect on
 * the area pans the content both ways with clamping and inertia. A MouseWheelZoomToCursor
 * component is added to the viewport and initialized with the viewport, content, ScrollRect and
 * layout.
 */
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.UI;

namespace UI
{
    internal static class TalentWindowTreeAreaBuilder
    {
        internal sealed class Result
        {
            public ScrollRect ScrollRect;

            public RectTransform ViewportRt;
            public RectTransform ContentRt;
            public RectTransform WorldRt;
            public RectTransform PathsRootRt;
            public RectTransform NodesRootRt;

            public MouseWheelZoomToCursor Zoom;
        }
        public static Result Build(Transform panel, TalentUiLayout layout, TalentUiTheme theme)
        {
            var result = new Result();

            var treeArea = UiFactory.CreateRect("TalentTree_Area", panel);
            UiFactory.SetRectStretch(treeArea,layout.TreeAreaPaddingMin, layout.TreeAreaPaddingMax);

            var treeBg = treeArea.gameObject.AddComponent<Image>();
            treeBg.sprite = GUIManager.Instance.GetSprite("Background");
            treeBg.color = theme.TreeBackground;
            treeBg.raycastTarget = true;

            result.ViewportRt = UiFactory.CreateRect("Viewport", treeArea);
            UiFactory.SetRectStretch(result.ViewportRt,layout.ViewportPaddingMin, layout.ViewportPaddingMax);

            var viewportImage = result.ViewportRt.gameObject.AddComponent<Image>();
            viewportImage.color = theme.ViewportMaskTint;

            // The Mask clips children to the viewport. showMaskGraphic false hides the tint image,
            // but the image still defines the clipping shape.
            var viewportMask = result.ViewportRt.gameObject.AddComponent<Mask>();
            viewportMask.showMaskGraphic = false;

            result.ContentRt = UiFactory.CreateRect("Content", result.ViewportRt);
            UiFactory.SetCenter(result.ContentRt,Vector2.zero,layout.ContentSize);
            result.ContentRt.localScale = Vector3.one;

            result.WorldRt = UiFactory.CreateRect("World", result.ContentRt);
            // World takes the content's size at build time and is not resized if the content size
            // changes later.
            UiFactory.SetCenter(result.WorldRt,Vector2.zero,result.ContentRt.sizeDelta);

            result.PathsRootRt = UiFactory.CreateRect("PathsRoot", result.WorldRt);
            result.NodesRootRt = UiFactory.CreateRect("NodesRoot", result.WorldRt);

            UiFactory.SetRectStretch(result.PathsRootRt, Vector2.zero, Vector2.zero);
            UiFactory.SetRectStretch(result.NodesRootRt, Vector2.zero, Vector2.zero);

            // Sibling order sets draw order, so paths are drawn first and nodes appear on top of
            // them.
            result.PathsRootRt.transform.SetAsFirstSibling();
            result.NodesRootRt.transform.SetAsLastSibling();

            result.ScrollRect = treeArea.gameObject.AddComponent<ScrollRect>();
            result.ScrollRect.viewport = result.ViewportRt;
            result.ScrollRect.content = result.ContentRt;
            result.ScrollRect.horizontal = true;
            result.ScrollRect.vertical = true;
            // Clamped movement stops dragging at the content's edges with no elastic overshoot.
            result.ScrollRect.movementType = ScrollRect.MovementType.Clamped;
            result.ScrollRect.inertia = true;
            // A sensitivity of zero means the ScrollRect does not move the content on mouse-wheel
            // input.
            result.ScrollRect.scrollSensitivity = 0f;

            result.Zoom = result.ViewportRt.gameObject.AddComponent<MouseWheelZoomToCursor>();
            // Runs after the ScrollRect is configured, since it receives that ScrollRect along
            // with the viewport and content.
            result.Zoom.Initialize(result.ViewportRt, result.ContentRt, result.ScrollRect,layout);

            return result;
        }
    }

}
