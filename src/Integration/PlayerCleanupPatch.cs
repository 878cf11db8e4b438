/*
 * After Player.OnDestroy runs, a Harmony postfix removes that player from
 * Core.TalentRuntimeService, skipping a null instance.
 */
using View = ZNetView;
using HarmonyLib;
using UnityEngine;
using System.Collections.Generic;
using BepInEx.Configuration;

namespace Integration
{
    [HarmonyPatch(typeof(Player), nameof(Player.OnDestroy))]
    public static class PlayerCleanupPatch
    {
        private static void Postfix(Player __instance)
        {
            if (__instance == null) return;
            Core.TalentRuntimeService.Remove(__instance);
        }
    }
}
