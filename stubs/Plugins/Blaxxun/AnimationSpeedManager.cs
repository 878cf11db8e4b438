// Stand-in for blaxxun's AnimationSpeedManager source library: chains registered handlers over each
// character's animation speed every frame, after the game has set it.
using System;
using System.Collections.Generic;
using HarmonyLib;

public static class AnimationSpeedManager
{
    private static readonly List<(int Priority, Func<Character, double, double> Handler)> Handlers =
        new List<(int, Func<Character, double, double>)>();
    private static Harmony _harmony;

    /// <summary>handler(character, speed) returns the new speed; higher priorities run first, equal ones in order added.</summary>
    public static void Add(Func<Character, double, double> handler, int priority = 400)
    {
        if (_harmony == null)
        {
            _harmony = new Harmony("blaxxun.AnimationSpeedManager");
            _harmony.Patch(AccessTools.Method(typeof(Character), nameof(Character.CustomFixedUpdate)),
                postfix: new HarmonyMethod(typeof(AnimationSpeedManager), nameof(ApplyHandlers)));
        }
        int before = Handlers.FindIndex(h => h.Priority < priority);
        Handlers.Insert(before < 0 ? Handlers.Count : before, (priority, handler));
    }

    private static void ApplyHandlers(Character __instance)
    {
        if (__instance.m_animator == null) return;
        double speed = __instance.m_animator.speed;
        foreach (var entry in Handlers) speed = entry.Handler(__instance, speed);
        __instance.m_animator.speed = (float)speed;
    }
}
