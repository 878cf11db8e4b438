// Stand-in for M2Core (the author's shared library): the UI root, the window stack and the input block.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace M2Core.UI
{
    public static class UiRoot
    {
        private static Action _ready;

        /// <summary>A full-screen layer on top of the game's UI canvas; null until the HUD exists.</summary>
        public static Transform Front { get; private set; }

        /// <summary>Raised whenever a new UI root is built; a subscriber added after that runs at once.</summary>
        public static event Action Ready
        {
            add
            {
                _ready += value;
                if (Front != null) value();
            }
            remove => _ready -= value;
        }

        static UiRoot() => Hooks.Ensure();

        internal static void Build(Hud hud)
        {
            Canvas canvas = hud.GetComponentInParent<Canvas>();
            Transform parent = canvas != null ? canvas.rootCanvas.transform : hud.transform;
            var front = new GameObject("M2Core_Front", typeof(RectTransform));
            front.transform.SetParent(parent, false);
            var rect = (RectTransform)front.transform;
            rect.anchorMin = Vector2.zero;
            rect.anchorMax = Vector2.one;
            rect.offsetMin = rect.offsetMax = Vector2.zero;
            rect.SetAsLastSibling();
            // Sorted above the game's canvas, so what opens here draws and takes clicks over the inventory and HUD.
            Canvas layer = front.AddComponent<Canvas>();
            layer.overrideSorting = true;
            layer.sortingOrder = 100;
            front.AddComponent<UiBackKeys>();
            Front = rect;
            _ready?.Invoke();
        }
    }

    /// <summary>Open windows, newest on top; Escape (false) or the gamepad's B (true) goes back in the top one.</summary>
    public static class UiWindowStack
    {
        private sealed class Window
        {
            public object Owner;
            public Transform Root;
            public Action<bool> OnBack;
        }

        private static readonly List<Window> Windows = new List<Window>();

        public static void Open(object owner, Transform root, Action<bool> onBack)
        {
            Close(owner);
            Windows.Add(new Window { Owner = owner, Root = root, OnBack = onBack });
        }

        public static void Close(object owner) => Windows.RemoveAll(w => Equals(w.Owner, owner));

        public static bool IsTop(object owner)
        {
            Windows.RemoveAll(w => w.Root == null);
            return Windows.Count > 0 && Equals(Windows[Windows.Count - 1].Owner, owner);
        }

        internal static void HandleBackKeys()
        {
            Windows.RemoveAll(w => w.Root == null);
            if (Windows.Count == 0) return;
            bool escape = ZInput.GetKeyDown(KeyCode.Escape);
            bool pad = !escape && ZInput.GetButtonDown("JoyButtonB");
            if (!escape && !pad) return;
            if (pad) ZInput.ResetButtonStatus("JoyButtonB");
            Windows[Windows.Count - 1].OnBack?.Invoke(pad);
        }
    }

    internal sealed class UiBackKeys : MonoBehaviour
    {
        private void Update() => UiWindowStack.HandleBackKeys();
    }

    /// <summary>While any owner is pushed, the local player takes no input.</summary>
    public static class UiInputBlock
    {
        private static readonly HashSet<object> Owners = new HashSet<object>();

        static UiInputBlock() => Hooks.Ensure();

        internal static bool Blocking => Owners.Count > 0;

        public static void Push(object owner) => Owners.Add(owner);

        public static void Pop(object owner) => Owners.Remove(owner);
    }
}
