/*
 * Builds one clickable UI node per registered talent under a given root, keeps the nodes in a map
 * keyed by id, and restyles them as progress changes. Build must run first. SetNodePosition then
 * places each node, CorrectIconRotations straightens keystone icons again, and UpdateVisuals
 * recolours fills, icons and frames from saved ranks, draft ranks and requirements. Clicks and
 * pointer enter/exit on a node are forwarded as events that carry its talent id. SetHighlighted
 * and ClearAllHighlights scale a node through its animator, raise it to the top of its parent and
 * tint its frame. They restore the state colour stored by UpdateVisuals and the sibling slot saved
 * by the first highlight.
 */
using System;
using System.Collections.Generic;
using Core;
using Integration;
using Jotunn.Managers;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UI
{
    public sealed class TalentTreeView
    {
        /// <summary>
        /// Per-node record of the widgets that later calls recolour, scale or reorder. Icon is null
        /// for minor nodes, which is how UpdateVisuals tells the two looks apart.
        /// </summary>
        private sealed class NodeView
        {
            public string Id;
            public RectTransform Rt;
            public NodeScaleAnimator Scale;
            public bool IsMinor;
            /// <summary>
            /// Colour the frame returns to when a node is neither planned nor highlighted. It is
            /// the sector accent for both kinds of node.
            /// </summary>
            public Color FrameBaseColor;
            /// <summary>
            /// Frame colour last chosen by UpdateVisuals, or the base colour before that. Removing
            /// a highlight resets the border to this colour.
            /// </summary>
            public Color StateColor;
            public Image Background; // Keystone-Inner-Fill für Status; bei Minor = Checkbox.
            public Image Icon;
            public Button Button;
            public Image CheckMark;
            /// <summary>
            /// For minor nodes this is the accent fill inside the masked checkbox, and for
            /// keystones it is the accent ring. In both cases it is the image whose colour carries
            /// the frame state and the highlight.
            /// </summary>
            public Image Border;
            public int OriginalSiblingIndex = -1; // -1 = nicht gehoben; gespeichert wenn aktiv highlighted.
        }

        // Klick auf den Node-Button meldet die Talent-Id.
        public event Action<string> NodeClicked;

        // Emittiert wenn die Maus ein Node-Button betritt / verlässt.
        public event Action<string> NodeHoverEnter;
        public event Action<string> NodeHoverExit;

        // Sub-Komponente die Enter/Exit auf dem Button-GameObject weitermeldet.
        internal sealed class NodeHoverHandler : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
        {
            public event Action Enter;
            public event Action Exit;
            public void OnPointerEnter(PointerEventData eventData) { Enter?.Invoke(); }
            public void OnPointerExit(PointerEventData eventData) { Exit?.Invoke(); }
        }

        // Lerpt lokale Skalierung des Node-Containers in Update sodass Hover-Effekt smooth ist.
        internal sealed class NodeScaleAnimator : MonoBehaviour
        {
            /// <summary>
            /// Read from the layout on every access rather than cached in the animator.
            /// </summary>
            private static float Speed => TalentUiLayout.Default.NodeScaleAnimationSpeed;
            private float _target = 1f;
            private float _current = 1f;

            /// <summary>
            /// Clamped to the layout's min/max, so a highlight scale outside that range is limited.
            /// SetImmediate below is not clamped.
            /// </summary>
            public void SetTarget(float s)
            {
                var u = TalentUiLayout.Default;
                _target = Mathf.Clamp(s, u.NodeScaleMin, u.NodeScaleMax);
            }

            /// <summary>
            /// Jumps straight to the scale with no animation. BuildNode uses it to start each node
            /// at 1.
            /// </summary>
            public void SetImmediate(float s)
            {
                _target = _current = s;
                transform.localScale = Vector3.one * _current;
            }

            private void Update()
            {
                float dt = Time.unscaledDeltaTime;
                // Frame-rate independent exponential approach: each frame closes the fraction 1 -
                // e^(-Speed*dt) of the remaining gap. With a speed of 10 and dt 0.016, about 15 %
                // of the gap closes per frame, so a jump from 1 to 1.2 is near 1.03 after one
                // frame. Unscaled time keeps the animation moving while the game's time scale is
                // zero.
                _current = Mathf.Lerp(_current, _target, 1f - Mathf.Exp(-Speed * dt));
                transform.localScale = Vector3.one * _current;
            }
        }

        private readonly Dictionary<string, NodeView> _nodes = new Dictionary<string, NodeView>();

        /// <summary>
        /// The icon's parent is the round mask container. Setting its world rotation to identity
        /// cancels the rotation SetNodePosition gives keystone nodes, so icons stay upright. This
        /// only holds for the current node rotation, so it must run again after nodes are
        /// repositioned. Minor nodes are skipped because their Icon is null.
        /// </summary>
        public void CorrectIconRotations()
        {
            foreach (var kv in _nodes)
            {
                var n = kv.Value;
                if (n.Icon == null) continue;
                var containerRt = n.Icon.rectTransform.parent as RectTransform;
                if (containerRt != null) containerRt.rotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Returns a fresh map of id to container rect, so callers can change the map without
        /// touching the internal one. The RectTransforms themselves are shared.
        /// </summary>
        public Dictionary<string, RectTransform> GetNodeRects()
        {
            var d = new Dictionary<string, RectTransform>(_nodes.Count);
            foreach (var kv in _nodes) d[kv.Key] = kv.Value.Rt;
            return d;
        }

        /// <summary>
        /// Clears the map before anything else, so a null root leaves the view with no nodes. Nodes
        /// are created in registry order, and a repeated id replaces the earlier entry in the map.
        /// </summary>
        public void Build(RectTransform root)
        {
            _nodes.Clear();
            if (root == null) return;
            foreach (var def in TalentRegistry.All)
                _nodes[def.Id] = BuildNode(root, def);
        }

        private NodeView BuildNode(RectTransform root, TalentDefinition def)
        {
            var layout = TalentUiLayout.Default;
            bool isMinor = def.Tier == NodeTier.Minor;
            // Minor and Mid tiers have their own sizes; any other tier gets the full keystone
            // size.
            float nodeSize = def.Tier == NodeTier.Minor ? layout.MinorNodeSize
                            : def.Tier == NodeTier.Mid   ? layout.MidNodeSize
                            : layout.NodeSize;
            var holder = new GameObject("Node_" + def.Id, typeof(RectTransform));
            holder.transform.SetParent(root, false);
            var containerRt = (RectTransform)holder.transform;
            // The node starts centred at the root's origin until SetNodePosition moves it.
            UiFactory.SetCenter(containerRt, Vector2.zero, new Vector2(nodeSize, nodeSize));

            var scaler = holder.AddComponent<NodeScaleAnimator>();
            scaler.SetImmediate(1f);

            Color accent = SectorRegistry.GetAccent(def.SectorId);

            var btnGo = new GameObject("Button", typeof(RectTransform));
            btnGo.transform.SetParent(holder.transform, false);
            UiFactory.SetRectStretch((RectTransform)btnGo.transform, Vector2.zero, Vector2.zero);
            var btnImg = btnGo.AddComponent<Image>();
            btnImg.sprite = isMinor ? GUIManager.Instance.GetSprite("checkbox") : UiFactory.GetCircleSprite();
            // The image is fully transparent, but with raycastTarget on it still catches clicks
            // and hover over the whole node area. Every decorative child added through
            // CreateChildImage turns raycasting off.
            btnImg.color = new Color(0f, 0f, 0f, 0f); // transparent, aber noch klickbar as raycastTarget
            btnImg.raycastTarget = true;
            var btn = btnGo.AddComponent<Button>();
            btn.targetGraphic = btnImg;
            btn.interactable = true;
            btn.transition = Selectable.Transition.None; // kein Color-Transition-Effekt
            // The lambda captures def.Id, so each node reports its own talent id; the hover
            // handlers below do the same.
            btn.onClick.AddListener(() => NodeClicked?.Invoke(def.Id));

            // Hover-Handler: forwarden Enter/Exit as events.
            var hover = btnGo.AddComponent<NodeHoverHandler>();
            hover.Enter += () => NodeHoverEnter?.Invoke(def.Id);
            hover.Exit += () => NodeHoverExit?.Invoke(def.Id);

            // The minor builder uses its own frame inset and does not take nodeSize.
            return isMinor
                ? BuildMinorVisuals(def, containerRt, scaler, btn, btnGo, accent, layout)
                : BuildKeystoneVisuals(def, containerRt, scaler, btn, btnGo, accent, layout, nodeSize);
        }

        /// <summary>
        /// Minor node: the checkbox sprite acts as a mask over an accent fill, which gives an
        /// accent-coloured frame behind an inset checkbox. The checkbox colour shows the node's
        /// state.
        /// </summary>
        private static NodeView BuildMinorVisuals(TalentDefinition def, RectTransform containerRt, NodeScaleAnimator scaler, Button btn, GameObject btnGo, Color accent, TalentUiLayout layout)
        {
            // Quadratische Box:
            //   1. Checkbox-Sprite als Maske (unterste Schicht) mit accentfarbenem Fill darin.
            //   2. Checkbox um den Rahmen eingerückt (Status-Hintergrund).
            //   3. Häkchen-Overlay, standardmäßig ausgeblendet.
            float inset = layout.MinorNodeFrameThickness;
            var checkboxSprite = GUIManager.Instance.GetSprite("checkbox");

            // Schicht 1 — Masken-Rahmen mit Fill.
            var borderImg = CreateChildImage(btnGo.transform, "Border", checkboxSprite, Color.white, 0f, true);
            borderImg.transform.SetAsFirstSibling();
            // With the mask graphic hidden, only the accent fill shows, cut to the checkbox shape.
            borderImg.gameObject.AddComponent<Mask>().showMaskGraphic = false;
            var fillImg = CreateChildImage(borderImg.transform, "Fill", UiFactory.GetWhiteSprite(), accent, 0f, false);

            // Schicht 2 — Checkbox.
            var checkboxImg = CreateChildImage(btnGo.transform, "Checkbox", checkboxSprite, Color.white, inset, true);

            // Schicht 3 — Häkchen-Overlay. Letztes Kind = vorderste Schicht.
            var checkMarkImg = CreateChildImage(btnGo.transform, "CheckMark", GUIManager.Instance.GetSprite("checkbox_marker"), Color.white, inset, true);
            // The check mark stays hidden until UpdateVisuals finds the node unlocked.
            checkMarkImg.transform.SetAsLastSibling(); // sicherstellen: Häkchen über Checkbox
            checkMarkImg.enabled = false;

            // FrameBaseColor and StateColor start as the accent fill colour, and Border points at
            // that fill. Frame recolouring therefore acts on the fill, not on the checkbox.
            return new NodeView
            {
                Id = def.Id,
                Rt = containerRt,
                Scale = scaler,
                IsMinor = true,
                FrameBaseColor = fillImg.color,
                StateColor = fillImg.color,
                Background = checkboxImg,
                Icon = null,
                Button = btn,
                CheckMark = checkMarkImg,
                Border = fillImg
            };
        }

        /// <summary>
        /// Keystone node: concentric circles, each inset further than the last, ending in a round
        /// mask that clips the icon.
        /// </summary>
        private static NodeView BuildKeystoneVisuals(TalentDefinition def, RectTransform containerRt, NodeScaleAnimator scaler, Button btn, GameObject btnGo, Color accent, TalentUiLayout layout, float nodeSize)
        {
            // Gestapelte Kreise: äußerer grauer Rand, eingerückter Accent-Ring, Innen-Fill, maskiertes Icon.
            TalentUiTheme theme = TalentUiTheme.Default;
            float ringW = layout.NodeGreyEdgeThickness;
            float ringWPlusAccent = ringW + layout.NodeAccentRingThickness;
            // Icon diameter is the node size minus the grey edge and accent ring on both sides,
            // never below the layout minimum. Example: node size 64, edge 3 and ring 4 give 64 - 2
            // × 7 = 50.
            float iconSize = Mathf.Max(layout.NodeIconMinSize, nodeSize - ringWPlusAccent * 2f);

            // 1. Äußerer Rand.
            var outerImg = CreateChildImage(btnGo.transform, "Border", UiFactory.GetCircleSprite(), theme.NodeOuterRimColor, 0f, false);
            // Making the grey rim the first sibling puts it behind every other layer of the
            // button.
            outerImg.transform.SetAsFirstSibling();

            // 2. Accent-Ring (Richtung Schwarz abgedunkelt), um ringW eingerückt.
            //    Wird von UpdateVisuals via StateColor umgefärbt.
            var accentImg = CreateChildImage(btnGo.transform, "AccentRing", UiFactory.GetCircleSprite(),
                                             Color.Lerp(accent, Color.black, theme.NodeAccentRingDarken), ringW, false);

            // 3. Innen-Fill (Status-Logik tauscht die Farbe).
            var innerImg = CreateChildImage(btnGo.transform, "InnerFill", UiFactory.GetCircleSprite(), theme.NodeLockedBackground, ringWPlusAccent, false);

            // 4-5. Icon in einem kreisförmigen Mask-Container.
            var maskGo = new GameObject("IconMask", typeof(RectTransform));
            maskGo.transform.SetParent(btnGo.transform, false);
            // Making the mask the last sibling keeps the icon in front of the ring and fill.
            maskGo.transform.SetAsLastSibling();
            UiFactory.SetCenter((RectTransform)maskGo.transform, Vector2.zero, new Vector2(iconSize, iconSize));
            var maskImg = maskGo.AddComponent<Image>();
            maskImg.sprite = UiFactory.GetCircleMaskSprite();
            maskImg.raycastTarget = false;
            var mask = maskGo.AddComponent<Mask>();
            mask.showMaskGraphic = false;

            // Icon des Nodes bzw. des Sektor-Mids. Fallback: shield_wood0 bzw. Raute.
            Sprite embeddedIcon;
            // Normal keystones look up their own id, while Mid nodes share one icon per sector,
            // keyed by MidSigilKey.
            if (def.Tier != NodeTier.Mid)
            {
                embeddedIcon = IconRegistry.Get(def.Id) ?? GUIManager.Instance.GetSprite("shield_wood0");
            }
            else
            {
                embeddedIcon = IconRegistry.Get(MidSigilKey(def.SectorId))
                            ?? UiFactory.GetDiamondSprite();
            }
            Sprite illus = embeddedIcon;
            var iconImg = CreateChildImage(maskGo.transform, "Icon", illus, Color.white, 0f, false);

            // Border is the darkened accent ring, but FrameBaseColor is the plain accent. The
            // first UpdateVisuals on a node that is not planned therefore replaces the darkened
            // tint with the plain accent.
            return new NodeView { Id = def.Id, Rt = containerRt, Scale = scaler, FrameBaseColor = accent, StateColor = accent, Background = innerImg, Icon = iconImg, Button = btn, Border = accentImg };
        }

        /// <summary>
        /// Example: sector id "north" gives the icon key "mid.north".
        /// </summary>
        private static string MidSigilKey(string sectorId) => "mid." + sectorId;

        /// <summary>
        /// The child fills its parent minus inset on every side: inset 4 on a 40-wide parent gives
        /// 32. Raycasting is off, so pointer hits go to the button's own image instead.
        /// </summary>
        private static Image CreateChildImage(Transform parent, string name, Sprite sprite, Color color,
                                              float inset = 0f, bool preserveAspect = false)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            // inset > 0 → Sprite nach innen schrumpfen.
            UiFactory.SetRectStretch((RectTransform)go.transform, new Vector2(inset, inset), new Vector2(-inset, -inset));
            var img = go.AddComponent<Image>();
            img.sprite = sprite;
            img.raycastTarget = false;
            img.color = color;
            img.preserveAspect = preserveAspect;
            return img;
        }

        /// <summary>
        /// Unknown ids are ignored.
        /// </summary>
        public void SetNodePosition(string id, Vector2 pos)
        {
            if (!_nodes.TryGetValue(id, out var n)) return;
            n.Rt.anchoredPosition = pos;
            if (n.IsMinor)
            {
                // Kleine Knoten bleiben ohne Rotation.
                n.Rt.localRotation = Quaternion.identity;
            }
            else
            {
                // Großer Knoten: nach dem Winkel der Position um das Zentrum ausgerichtet.
                float rotation = Mathf.Atan2(pos.y, pos.x) * Mathf.Rad2Deg - 90f;
                // Rotates the node so its up axis points away from the centre. A node at (0, 100)
                // gets 90 - 90 = 0°, and one at (100, 0) gets 0 - 90 = -90°.
                n.Rt.localRotation = Quaternion.Euler(0, 0, rotation);
            }
        }

        /// <summary>
        /// Recolours every node from its state, checked in a fixed priority: planned, then
        /// unlocked, then plannable now, then locked. A null runtime leaves all nodes as they are.
        /// </summary>
        public void UpdateVisuals(TalentRuntime rt, Player player)
        {
            if (rt == null) return;
            TalentUiTheme t = TalentUiTheme.Default;
            bool hasAvailable = TalentViewStateProvider.HasAvailablePoints(rt);
            foreach (var kv in _nodes)
            {
                string id = kv.Key;
                NodeView n = kv.Value;
                // Nodes whose id is no longer registered keep their current colours.
                if (!TalentRegistry.TryGet(id, out var def)) continue;
                // A missing entry leaves the rank at 0, so the node counts as never learned.
                rt.State.Ranks.TryGetValue(id, out var nodeRank);          // saved live progress
                rt.DraftRanks.TryGetValue(id, out var planned);             // virtual planning progress
                bool unlocked = nodeRank > 0;                               // rank > 0 = saved unlocked state
                bool isPlanned = planned > 0;
                int effectiveRank = nodeRank + planned;
                // Example: saved rank 1, planned 1 and MaxRank 3 give an effective rank of 2, so
                // one more rank can still be planned.
                bool canIncrementRank = effectiveRank < def.MaxRank;
                bool requirementsMet = TalentViewStateProvider.RequirementsMet(player, rt, def);
                // A node is plannable now only if points are free, a rank is left and the
                // requirements hold. This only decides between the available and locked looks.
                bool canPlanNow = hasAvailable && canIncrementRank && requirementsMet;

                if (n.Icon == null)
                {
                    if (isPlanned)
                    {
                        n.Background.color = t.MinorPlannedBackground;
                        // A planned minor node shows the check mark only if it was already learned
                        // before the plan.
                        n.CheckMark.enabled = unlocked;
                        n.CheckMark.color = t.FallbackValheimOrange;
                    }
                    else if (unlocked)
                    {
                        n.Background.color = Color.white;
                        n.CheckMark.enabled = true;
                        n.CheckMark.color = t.FallbackValheimOrange;
                    }
                    else if (canPlanNow)
                    {
                        n.Background.color = t.MinorAvailableBackground;
                        n.CheckMark.enabled = false;
                    }
                    else
                    {
                        n.Background.color = t.MinorLockedBackground;
                        n.CheckMark.enabled = false;
                    }
                }
                else
                {
                    // Innen-Fill und Icon-Tint je Status.
                    if (isPlanned)
                    {
                        n.Background.color = t.NodePlannedBackground;
                        n.Icon.color = t.NodePlannedIcon;
                    }
                    else if (unlocked)
                    {
                        n.Background.color = t.NodeUnlockedBackground;
                        n.Icon.color = t.NodeUnlockedIcon;
                    }
                    else if (canPlanNow)
                    {
                        n.Background.color = t.NodeAvailableBackground;
                        n.Icon.color = t.NodeAvailableIcon;
                    }
                    else
                    {
                        n.Background.color = t.NodeLockedBackground;
                        n.Icon.color = t.NodeLockedIcon;
                    }
                }

                // State-Frame: in NodeView gemerkt, damit das Highlight darauf zurücksetzen kann.
                Color frameColorState = isPlanned ? t.NodePlannedBorder : n.FrameBaseColor;
                n.StateColor = frameColorState;
                if (n.Border != null) n.Border.color = frameColorState;
            }
        }

        // Setzt Skalierung, Sibling-Reihenfolge und Rahmenfarbe eines Nodes.
        public void SetHighlighted(string id, bool on, float scale)
        {
            // Unknown ids are ignored. Turning the highlight off animates the node back to scale
            // 1.
            if (!_nodes.TryGetValue(id, out var n)) return;
            n.Scale.SetTarget(on ? scale : 1f);
            if (on)
            {
                // Sibling ans Ende des Parents = visuell oberste Schicht.
                if (n.OriginalSiblingIndex < 0) n.OriginalSiblingIndex = n.Rt.GetSiblingIndex();
                // The slot is remembered only on the first highlight. Repeated highlights of the
                // same node therefore keep the original index instead of the raised last one.
                n.Rt.SetAsLastSibling();
            }
            else if (n.OriginalSiblingIndex >= 0 && n.Rt.parent != null)
            {
                // The parent may have fewer children than when the slot was saved, so the index is
                // clamped: a saved index 3 with three children left becomes 2.
                int maxIndex = Mathf.Max(0, n.Rt.parent.childCount - 1);
                int target = Mathf.Clamp(n.OriginalSiblingIndex, 0, maxIndex);
                n.Rt.SetSiblingIndex(target);
                n.OriginalSiblingIndex = -1;
            }
            // Rahmen: ValheimYellow beim Hervorheben, sonst Status-Farbe.
            var theme = TalentUiTheme.Default;
            // With no GUI manager instance, the theme's fallback yellow is used.
            var accent = GUIManager.Instance != null ? GUIManager.Instance.ValheimYellow : theme.FallbackValheimYellow;
            Color borderColor = on ? accent : n.StateColor;
            if (n.Border != null) n.Border.color = borderColor;
        }

        /// <summary>
        /// Resets the scale, frame colour and saved sibling slot of every node in one pass.
        /// </summary>
        public void ClearAllHighlights()
        {
            foreach (var kv in _nodes)
            {
                var n = kv.Value;
                n.Scale.SetTarget(1f);
                // The frame returns to the colour UpdateVisuals last stored.
                if (n.Border != null) n.Border.color = n.StateColor;
                if (n.OriginalSiblingIndex >= 0 && n.Rt != null && n.Rt.parent != null)
                {
                    int maxIndex = Mathf.Max(0, n.Rt.parent.childCount - 1);
                    int target = Mathf.Clamp(n.OriginalSiblingIndex, 0, maxIndex);
                    n.Rt.SetSiblingIndex(target);
                    n.OriginalSiblingIndex = -1;
                }
            }
        }
    }
}
