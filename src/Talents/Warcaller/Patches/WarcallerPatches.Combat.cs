/*
 * Hooks the ZRoutedRpc constructor so each new routed-RPC instance registers the chain lightning
 * VFX call. The call ignores the sender and passes its start and end positions to
 * WarcallerChainLightningPatch.ChainLightningVfx.
 */
using HarmonyLib;
using Core;
using Talents.Shared;
using Talents.Warcaller;
using Talents.Warcaller.Effects;
using UnityEngine;

namespace Talents.Warcaller.Patches {
    // Registers the chain lightning VFX RPC as soon as ZRoutedRpc is constructed.
    [HarmonyPatch(typeof(ZRoutedRpc), MethodType.Constructor, new[] { typeof(bool) })]
    internal static class WarcallerChainLightningRpcRegistrationPatch {
        private static void Postfix(ZRoutedRpc __instance) {
            __instance.Register<Vector3, Vector3>(
                "RPC_TT_WarcallerChainLightningVFX",
                (_, from, to) => WarcallerChainLightningPatch.ChainLightningVfx(from, to));
        }
    }
}
