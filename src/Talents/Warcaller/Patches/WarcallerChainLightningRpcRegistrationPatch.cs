using HarmonyLib;
using UnityEngine;

namespace Talents.Warcaller.Patches;

// ### Chain Lightning VFX RPC registration ###
//
// Registers the routed RPC that draws a chain-lightning link between two points on every client.
[HarmonyPatch(typeof(ZRoutedRpc), MethodType.Constructor, new[] { typeof(bool) })]
internal static class WarcallerChainLightningRpcRegistrationPatch
{
    private static void Postfix(ZRoutedRpc __instance)
    {
        // The handler is registered in the constructor, so each new ZRoutedRpc has it before any
        // invoke. The name must match the one used in FireChainVfx.
        __instance.Register<Vector3, Vector3>("RPC_TT_WarcallerChainLightningVFX",
            (_, from, to) => WarcallerChainLightningPatch.ChainLightningVfx(from, to));
    }
}
