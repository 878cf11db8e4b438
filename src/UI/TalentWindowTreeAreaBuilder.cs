/*
 * Builds the scrollable tree area inside the panel and returns its parts in a Result. The area is
 * inset by the frame inset and holds a backdrop image plus a full-size viewport. The viewport
 * carries the clip, raycast surface and pointer components. Under it sits a content rect of
 * layout.ContentSize containing a World rect with two stretched layers, paths and nodes. A
 * ScrollRect on the area pans the content within the viewport. The zoom component is set up last
 * because it needs the viewport, the content and that ScrollRect.
 */
using UnityEngine;
using UnityEngine.UI;
using M2Core.UI;
using Integration;

namespace UI
{
    internal static class TalentWindowTreeAreaBuilder
    {

        public static Result Build(Transform panel, TalentUiLayout layout, TalentUiTheme theme)
        {
            var result = new Result();

            var treeArea = UiFactory.CreateRect("TalentTree_Area", panel);
            float treeFrameInset = layout.TreeFrameInset;
            UiFactory.SetRectStretch(treeArea, new Vector2(treeFrameInset, treeFrameInset), new Vector2(-treeFrameInset, -treeFrameInset));

            var backdropRt = UiFactory.CreateRect("Backdrop", treeArea);
            // The area is already inset by the frame inset, so that inset is taken back off here.
            // The backdrop then lands on the content insets as measured from the panel; with an
            // inset of 10 and a min content inset of (30, 40), it gets (20, 30) inside the area.
            UiFactory.SetRectStretch(backdropRt, layout.TreeContentInsetMin - new Vector2(treeFrameInset, treeFrameInset), layout.TreeContentInsetMax + new Vector2(treeFrameInset, treeFrameInset));
            var backdropImg = backdropRt.gameObject.AddComponent<Image>();
            backdropImg.sprite = UiSprites.Get("Background");
            backdropImg.color = theme.TreeBackground;
            backdropImg.raycastTarget = false;

            result.ViewportRt = UiFactory.CreateRect("Viewport", treeArea);
            // The viewport fills the whole area, so clipping and pointer input cover all of it.
            UiFactory.SetRectStretch(result.ViewportRt, Vector2.zero, Vector2.zero);
            result.Clip = result.ViewportRt.gameObject.AddComponent<TreeViewportClip>();
            result.Clip.Init(layout.TreeEdgeSoftness);
            result.ViewportRt.gameObject.AddComponent<RaycastSurface>();
            result.Pointer = result.ViewportRt.gameObject.AddComponent<TreePointer>();

            result.ContentRt = UiFactory.CreateRect("Content", result.ViewportRt);
            UiFactory.SetCenter(result.ContentRt, Vector2.zero, layout.ContentSize);
            result.ContentRt.localScale = Vector3.one;
            // A nested Canvas lets the tree's graphics be batched and rebuilt apart from the rest
            // of the panel.
            result.ContentRt.gameObject.AddComponent<Canvas>();

            result.WorldRt = UiFactory.CreateRect("World", result.ContentRt);
            UiFactory.SetCenter(result.WorldRt, Vector2.zero, result.ContentRt.sizeDelta);

            result.PathsRootRt = UiFactory.CreateRect("PathsRoot", result.WorldRt);
            result.NodesRootRt = UiFactory.CreateRect("NodesRoot", result.WorldRt);
            UiFactory.SetRectStretch(result.PathsRootRt, Vector2.zero, Vector2.zero);
            UiFactory.SetRectStretch(result.NodesRootRt, Vector2.zero, Vector2.zero);
            // Unity UI draws later siblings on top, so this order keeps the paths beneath the
            // nodes.
            result.PathsRootRt.transform.SetAsFirstSibling();
            result.NodesRootRt.transform.SetAsLastSibling();

            result.ScrollRect = treeArea.gameObject.AddComponent<ScrollRect>();
            result.ScrollRect.viewport = result.ViewportRt;
            result.ScrollRect.content = result.ContentRt;
            result.ScrollRect.horizontal = true;
            result.ScrollRect.vertical = true;
            result.ScrollRect.movementType = ScrollRect.MovementType.Clamped;
            result.ScrollRect.inertia = true;
            // Clamped keeps the content from being dragged past the viewport edges, and inertia
            // lets a drag coast. A sensitivity of 0 stops ScrollRect itself from scrolling on the
            // mouse wheel.
            result.ScrollRect.scrollSensitivity = 0f;

            result.Zoom = result.ViewportRt.gameObject.AddComponent<MouseWheelZoomToCursor>();
            result.Zoom.Initialize(result.ViewportRt, result.ContentRt, result.ScrollRect, layout);

            return result;
        }

        internal sealed class Result
        {
            public ScrollRect ScrollRect;
            public RectTransform ViewportRt;
            public RectTransform ContentRt;
            public RectTransform WorldRt;
            public RectTransform PathsRootRt;
            public RectTransform NodesRootRt;
            public MouseWheelZoomToCursor Zoom;
            public TreeViewportClip Clip;
            public TreePointer Pointer;
        }
    }
}
