using System;
using System.IO;
using System.Reflection;
using HarmonyLib;
using Logger = Jotunn.Logger;
using UnityEngine;
using UnityEngine.UI;

namespace Integration
{
    /// <summary>
    /// Puts a Talents button in the inventory's Info button row, cloned from the Skills button.
    /// The row's buttons are then re-spaced evenly around its centre in a fixed order, and their
    /// left/right gamepad navigation is wired explicitly.
    /// </summary>
    [HarmonyPatch(typeof(InventoryGui), "Show")]
    public static class InventoryTalentsButton
    {
        private const string ButtonName = "TalentTree_Talents";
        // Embedded icon shown on the button.
        private const string IconResource = "TalentTree.Assets.inventory_talents.png";
        // Horizontal distance between neighbouring buttons in the row.
        private const float Spacing = 90f;
        private static Sprite _icon;
        private static GameObject _built;
        // Left-to-right order of the row; buttons that aren't present are skipped.
        private static readonly string[] Order = { "Texts", "Skills", ButtonName, "Trophies", "Achievements", "PVP" };

        private static void Postfix(InventoryGui __instance)
        {
            try { EnsureButton(__instance); }
            catch (Exception e) { Logger.LogError($"TalentTree: inventory Talents button failed: {e}"); }
        }

        private static void EnsureButton(InventoryGui gui)
        {
            // Built once; later Show calls only run the Postfix and return here.
            if (_built != null) return;
            var skills = FindSkillsButton(gui.transform);
            if (skills == null) return;
            var info = skills.parent;

            // A button already in the hierarchy is adopted instead of cloned a second time.
            var existing = info.Find(ButtonName);
            if (existing != null)
            {
                _built = existing.gameObject;
                return;
            }

            var btn = UnityEngine.Object.Instantiate(skills.gameObject, info);
            btn.name = ButtonName;

            // The clone shares the Skills button's listener — replace it.
            var button = btn.GetComponent<Button>();
            // A fresh event replaces the listener copied with the clone, so clicks no longer open
            // Skills.
            button.onClick = new Button.ButtonClickedEvent();
            button.onClick.AddListener(UI.TalentWindow.Toggle);

            // …and drop the cloned gamepad handlers.
            foreach (var gp in btn.GetComponentsInChildren<UIGamePad>(true))
                UnityEngine.Object.Destroy(gp);

            // Hover label points at our localized title.
            var tooltip = btn.GetComponent<UITooltip>();
            if (tooltip != null) { tooltip.m_topic = ""; tooltip.m_text = "$tt_ui_talents_title"; }

            var iconImg = btn.transform.Find("Icon")?.GetComponent<Image>();
            if (iconImg != null && LoadIcon() is { } icon) iconImg.sprite = icon;

            // Pending-talent-points notification dot.
            var marker = InventoryButtonMarker.Attach(btn.transform);
            btn.AddComponent<TalentPointsMarkerUpdater>().Marker = marker;

            // Re-spacing after the clone is added leaves room for the extra button.
            Arrange(info);
            _built = btn;
        }

        // Matched on hierarchy (…/Info/Skills) rather than a scene root path.
        private static Transform FindSkillsButton(Transform root)
        {
            // GetComponentsInChildren<Transform>(true) searches every descendant, inactive ones included.
            foreach (var t in root.GetComponentsInChildren<Transform>(true))
                if (t.name == "Skills" && t.parent != null && t.parent.name == "Info" && t.GetComponent<Button>() != null)
                    return t;
            return null;
        }

        private static void Arrange(Transform info)
        {
            var buttons = new System.Collections.Generic.List<RectTransform>();
            foreach (var name in Order)
                if (info.Find(name) is RectTransform rt)
                    buttons.Add(rt);

            // Starting offset centres the row, e.g. 5 buttons give -180, -90, 0, 90, 180.
            float width = -(buttons.Count - 1) * Spacing / 2f;
            for (int i = 0; i < buttons.Count; i++)
            {
                var pos = buttons[i].anchoredPosition;
                buttons[i].anchoredPosition = new Vector2(width + i * Spacing, pos.y);
            }

            LinkNavigation(buttons);
        }

        // Explicit left/right navigation between the active buttons in the order they read on screen;
        // up/down are left empty.
        private static void LinkNavigation(System.Collections.Generic.List<RectTransform> row)
        {
            var visible = new System.Collections.Generic.List<Selectable>();
            foreach (var rt in row)
                if (rt.gameObject.activeSelf && rt.GetComponent<Selectable>() is { } s)
                    visible.Add(s);

            for (int i = 0; i < visible.Count; i++)
            {
                var nav = visible[i].navigation;
                nav.mode = Navigation.Mode.Explicit;
                nav.selectOnLeft  = i > 0 ? visible[i - 1] : null;
                nav.selectOnRight = i < visible.Count - 1 ? visible[i + 1] : null;
                visible[i].navigation = nav;
            }
        }

        // Embedded PNG → Texture2D, decoded through UnityEngine.ImageConversion looked up by reflection.
        private static Sprite LoadIcon()
        {
            // The decoded sprite is cached, but a failed load is retried on the next call.
            if (_icon != null) return _icon;
            using Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream(IconResource);
            if (s == null)
            {
                Logger.LogWarning($"TalentTree: embedded icon '{IconResource}' not found.");
                return null;
            }

            using var ms = new MemoryStream();
            s.CopyTo(ms);
            // The 2x2 size is replaced by LoadImage with the image's real size.
            var tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
            var convType = Type.GetType("UnityEngine.ImageConversion, UnityEngine.ImageConversionModule");
            var miLoad = convType?.GetMethod("LoadImage", new[] { typeof(Texture2D), typeof(byte[]) });
            if (miLoad == null || !(bool)miLoad.Invoke(null, new object[] { tex, ms.ToArray() }))
            {
                Logger.LogWarning("TalentTree: could not decode the inventory Talents icon.");
                return null;
            }

            _icon = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
            return _icon;
        }

        // Throttled refresh of the pending-points dot while the button is enabled.
        private sealed class TalentPointsMarkerUpdater : MonoBehaviour
        {
            private const float Interval = 0.5f;
            public GameObject Marker;
            private float _timer;

            private void OnEnable() => Refresh();

            /// <summary>
            /// Uses unscaled time so the dot still refreshes when game time is paused.
            /// </summary>
            private void Update()
            {
                _timer += Time.unscaledDeltaTime;
                if (_timer < Interval) return;
                _timer = 0f;
                Refresh();
            }

            private void Refresh()
            {
                bool show = Player.m_localPlayer != null && Core.TalentPointsNotice.HasNew(Player.m_localPlayer);
                // SetActive is only called when the state actually changes.
                if (Marker != null && Marker.activeSelf != show)
                    Marker.SetActive(show);
            }
        }
    }
}
