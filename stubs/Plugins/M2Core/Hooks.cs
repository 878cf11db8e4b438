// Stand-in for M2Core (the author's shared library): its Harmony hooks into the game.
using System;
using HarmonyLib;
using M2Core.Content;
using M2Core.UI;

namespace M2Core
{
    /// <summary>M2Core's own patches, applied once from the static constructors of the types that need them.</summary>
    internal static class Hooks
    {
        private static Harmony _harmony;

        internal static void Ensure()
        {
            if (_harmony != null) return;
            _harmony = new Harmony("M2Core");
            Postfix(typeof(Hud), "Awake", typeof(Hooks), nameof(HudAwake));
            Postfix(typeof(Player), nameof(Player.TakeInput), typeof(Input.InputBlockPatch), nameof(Input.InputBlockPatch.Postfix));
            Postfix(typeof(ObjectDB), "Awake", typeof(Hooks), nameof(ObjectDbAwake));
            Postfix(typeof(ObjectDB), nameof(ObjectDB.CopyOtherDB), typeof(Hooks), nameof(ObjectDbCopied));
            Postfix(typeof(ZNetScene), "Awake", typeof(Hooks), nameof(ZNetSceneAwake));
            // A HUD that woke before the hooks existed still gets its UI root.
            if (Hud.instance != null) UiRoot.Build(Hud.instance);
        }

        private static void Postfix(Type target, string method, Type patchType, string patch) =>
            _harmony.Patch(AccessTools.Method(target, method), postfix: new HarmonyMethod(patchType, patch));

        private static void HudAwake(Hud __instance) => UiRoot.Build(__instance);

        private static void ObjectDbAwake(ObjectDB __instance)
        {
            ObjectDbContent.AddTo(__instance);
            GameData.RaiseObjectDbReady();
        }

        private static void ObjectDbCopied(ObjectDB __instance) => ObjectDbContent.AddTo(__instance);

        private static void ZNetSceneAwake(ZNetScene __instance)
        {
            Prefabs.AddTo(__instance);
            GameData.RaiseVanillaPrefabsReady();
        }
    }
}

namespace M2Core.Input
{
    /// <summary>While a UI owner blocks input, the local player takes none.</summary>
    internal static class InputBlockPatch
    {
        internal static void Postfix(ref bool __result)
        {
            if (UiInputBlock.Blocking) __result = false;
        }
    }
}
