/*
 * After each InventoryGui.Show, a Harmony postfix adds one extra button to the inventory's Info
 * panel. It clones the Skills button, points its click at UI.TalentWindow.Toggle, swaps its
 * tooltip and icon, and attaches a hidden marker dot. The Info row is then placed in a fixed order
 * with even spacing and re-chained for left/right navigation. Static fields remember the built
 * button and the decoded sprites, so later Show calls return early once the button exists. A
 * MonoBehaviour on the button polls the talent-point notice and shows or hides the marker.
 */
using System;
using System.Reflection;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using TalentTree;
using BepInEx.Configuration;

namespace Integration
{
    // Clones Valheim's own "Skills" button into the same "Info" panel, opens the
    // talent window from it, and re-spaces the panel's button row so ours follows Skills.
    [HarmonyPatch(typeof(InventoryGui), nameof(InventoryGui.Show))]
    public static class InventoryTalentsButton
    {
        /// <summary>
        /// Used both as the clone's GameObject name and to find it again under the Info panel, so
        /// the two uses must stay equal.
        /// </summary>
        private const string ButtonName = "TalentTree_Talents";
        // Left-to-right order of the Info panel's button row, ours right after Skills.
        private static readonly string[] Order =
        {
            "Texts", "Skills", ButtonName, "Trophies", "Achievements", "PVP"
        };
        private const float Spacing = 90f;
        // Embedded resource holding the button's icon.
        private const string IconResource = "TalentTree.Assets.inventory_talents.png";

        private static Sprite _icon;
        /// <summary>
        /// Set only after the button is fully built or found; while it is null, every Show tries
        /// again.
        /// </summary>
        private static GameObject _built;

        private static void Postfix(InventoryGui __instance)
        {
            try { EnsureButton(__instance); }
            catch (Exception e) { Plugin.Log.LogError($"TalentTree: inventory Talents button failed: {e}"); }
        }

        private static void EnsureButton(InventoryGui gui)
        {
            if (_built != null) return;

            Transform skills = FindSkillsButton(gui.transform);
            if (skills == null) return;                   // Skills button not present yet; retry next Show
            Transform info = skills.parent;

            // A button left behind by an earlier attempt that threw before _built was set is
            // adopted here instead of being cloned a second time.
            Transform existing = info.Find(ButtonName);
            if (existing != null) { _built = existing.gameObject; return; }   // already present

            GameObject button = UnityEngine.Object.Instantiate(skills.gameObject, info);   // sibling of Skills in the Info panel
            button.name = ButtonName;

            Button b = button.GetComponent<Button>();
            // A fresh event replaces the one copied with the clone, so a click no longer runs
            // listeners that came over from Skills.
            b.onClick = new Button.ButtonClickedEvent();
            b.onClick.AddListener(UI.TalentWindow.Toggle);

            // Drop the gamepad hooks copied over from the Skills button.
            foreach (UIGamePad pad in button.GetComponentsInChildren<UIGamePad>(true))
                UnityEngine.Object.Destroy(pad);

            UITooltip tip = button.GetComponent<UITooltip>();
            if (tip != null) { tip.m_topic = ""; tip.m_text = "$tt_ui_talents_title"; }

            Image icon = button.transform.Find("Icon")?.GetComponent<Image>();
            // The embedded icon is loaded only when the clone has an Icon image; if loading fails,
            // the copied Skills icon stays.
            Sprite sprite = icon != null ? LoadIcon() : null;
            if (icon != null && sprite != null) icon.sprite = sprite;

            GameObject marker = InventoryButtonMarker.Attach(button.transform);
            button.AddComponent<TalentPointsMarkerUpdater>().Marker = marker;

            Arrange(info);
            // Recorded last, so an exception in any earlier step leaves _built null and the next
            // Show retries.
            _built = button;
        }

        private static Transform FindSkillsButton(Transform root)
        {
            // Inactive objects are searched too, and only a Skills object with a Button and an
            // Info parent matches; the first match wins.
            foreach (Transform t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == "Skills" && t.parent != null && t.parent.name == "Info" && t.GetComponent<Button>() != null)
                    return t;
            return null;
        }

        private static void Arrange(Transform info)
        {
            // Only names from Order that exist under Info are placed, in Order's sequence; other
            // children keep their positions.
            var all = new List<RectTransform>();
            foreach (string n in Order)
                if (info.Find(n) is RectTransform rt) all.Add(rt);

            // The row is centred on x = 0. With all six present, the span is 5 × 90 = 450, so x0 =
            // -225 and the buttons land at -225, -135, -45, 45, 135 and 225, each keeping its y.
            // Inactive buttons still take a slot.
            float totalSpan = (all.Count - 1) * Spacing;
            float x0 = -totalSpan / 2f;
            for (int i = 0; i < all.Count; i++)
            {
                Vector2 p = all[i].anchoredPosition;
                all[i].anchoredPosition = new Vector2(x0 + i * Spacing, p.y);
            }
            LinkNavigation(all);
        }

        // Re-links the row's explicit left/right navigation to follow the new order,
        // skipping inactive buttons.
        private static void LinkNavigation(List<RectTransform> row)
        {
            // Inactive buttons and ones without a Selectable are left out, so navigation jumps
            // over them even though Arrange gave them a slot.
            var active = new List<Selectable>();
            foreach (RectTransform r in row)
                if (r.gameObject.activeSelf && r.GetComponent<Selectable>() is Selectable s) active.Add(s);

            for (int i = 0; i < active.Count; i++)
            {
                Navigation nav = active[i].navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnLeft = i > 0 ? active[i - 1] : null;
                nav.selectOnRight = i < active.Count - 1 ? active[i + 1] : null;
                active[i].navigation = nav;
            }
        }

        // Loads the embedded icon once; the image is decoded through ImageConversion by reflection.
        private static Sprite LoadIcon()
        {
            // Only a successful load is cached; a missing resource or failed decode returns null
            // and is tried again on the next call.
            if (_icon != null) return _icon;
            using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(IconResource))
            {
                if (stream == null)
                {
                    Plugin.Log.LogWarning($"TalentTree: embedded icon '{IconResource}' not found.");
                    return null;
                }
                using (var ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    // The 2×2 size is a placeholder, because LoadImage resizes the texture to the
                    // decoded image.
                    var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                    MethodInfo loadImage = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule")?
                        .GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
                    if (loadImage == null || !(bool)loadImage.Invoke(null, new object[] { tex, ms.ToArray() }))
                    {
                        Plugin.Log.LogWarning("TalentTree: could not decode the inventory Talents icon.");
                        return null;
                    }
                    _icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    return _icon;
                }
            }
        }

        // Checks twice a second whether new talent points are waiting and shows the marker accordingly.
        private sealed class TalentPointsMarkerUpdater : MonoBehaviour
        {
            /// <summary>
            /// Seconds between polls; Update counts unscaled time, so the marker still refreshes
            /// while game time is scaled or paused.
            /// </summary>
            private const float Interval = 0.5f;
            public GameObject Marker;
            private float _timer;

            /// <summary>
            /// Each time the button becomes active, the marker is set at once instead of after up
            /// to half a second.
            /// </summary>
            private void OnEnable() => Refresh();

            private void Update()
            {
                _timer += Time.unscaledDeltaTime;
                if (_timer < Interval) return;
                _timer = 0f;
                Refresh();
            }

            private void Refresh()
            {
                bool show = Player.m_localPlayer != null &&
                    Core.TalentPointsNotice.HasNew(Player.m_localPlayer);
                if (Marker != null && Marker.activeSelf != show) Marker.SetActive(show);
            }
        }
    }

    // A drawn orange dot with a dark rim, shown on the button while new talent points are waiting.
    internal static class InventoryButtonMarker
    {
        private const string MarkerName = "TalentTree_Marker";
        private static readonly Color Fill = new Color(1f, 0.64f, 0.25f, 1f);
        private static readonly Color Rim = new Color(0.16f, 0.1f, 0.05f, 1f);
        private const int TextureSize = 32;
        private static Sprite _sprite;

        public static GameObject Attach(Transform button)
        {
            var go = new GameObject(MarkerName, typeof(RectTransform), typeof(Image));
            var rt = (RectTransform)go.transform;
            rt.SetParent(button, false);
            // Pinned to the button's top-right corner.
            rt.anchorMin = rt.anchorMax = new Vector2(1f, 1f);
            rt.pivot = new Vector2(0.5f, 0.5f);
            // Anchored at the top-right corner, the 14 px dot has its centre 14 px left and down,
            // so it spans -21 to -7 and lies inside the corner.
            rt.anchoredPosition = new Vector2(-14f, -14f);
            rt.sizeDelta = new Vector2(14f, 14f);

            Image image = go.GetComponent<Image>();
            image.sprite = GetSprite();
            image.raycastTarget = false;
            go.SetActive(false);
            return go;
        }

        private static Sprite GetSprite()
        {
            if (_sprite != null) return _sprite;
            var tex = new Texture2D(TextureSize, TextureSize, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            // For a 32 px texture the centre and outer radius are both 15.5, and the rim starts at
            // 12.5.
            float center = (TextureSize - 1) / 2f;
            float outer = center;
            float rimEdge = outer - 3f;
            for (int y = 0; y < TextureSize; y++)
            {
                for (int x = 0; x < TextureSize; x++)
                {
                    float d = Vector2.Distance(new Vector2(x, y), new Vector2(center, center));
                    // The colour blend is d - 12 clamped: pure fill up to distance 12, pure rim
                    // from 13, and a mix in between.
                    Color c = Color.Lerp(Fill, Rim, Mathf.Clamp01(d - rimEdge + 0.5f));
                    // Alpha is 16 - d clamped: opaque up to distance 15 and transparent from 16,
                    // which gives a one-pixel soft edge.
                    c.a = Mathf.Clamp01(outer - d + 0.5f);
                    tex.SetPixel(x, y, c);
                }
            }
            tex.Apply();
            _sprite = Sprite.Create(tex, new Rect(0, 0, TextureSize, TextureSize), new Vector2(0.5f, 0.5f));
            return _sprite;
        }
    }
}
