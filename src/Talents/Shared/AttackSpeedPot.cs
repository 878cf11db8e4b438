using Core;
using HarmonyLib;
using UnityEngine;

namespace Talents.Shared;

// Attack speed talents. While the local player attacks, his animation speed is raised by
// the summed bonus, and every FreezeFrame (hit stop) duration shrinks by the same factor.
public static class AttackSpeedPot
{
    public static void Register() =>
        AnimationSpeedManager.Add((character, speed) =>
        {
            // Only the local player while attacking, so movement and other animations keep their
            // speed.
            if (character != Player.m_localPlayer) return speed;
            if (character is not Player player) return speed;
            if (!player.InAttack()) return speed;

            // Example: a summed bonus of 0.25 plays the attack at 1.25 times its speed.
            return speed * (1.0 + Bonus(player));
        }, 400);

    public static float Bonus(Player player) =>
        Berserker.BerserkerBloodRushPatch.Bonus(player)
            + Valkyrie.ValkyrieBattleWaltzPatch.Bonus(player)
            + Warrior.Patches.WarriorRipostePatch.Bonus(player)
            + TalentRuntimeService.GetValue(player, "attack_speed_pct", 0f);

    [HarmonyPatch(typeof(Character), nameof(Character.FreezeFrame))]
    static class HitStopPatch
    {
        static void Prefix(Character __instance, ref float duration)
        {
            // Zero or negative durations are passed through untouched.
            if (duration <= 0f) return;
            if (__instance is not Player player || player != Player.m_localPlayer) return;
            if (!player.InAttack()) return;

            var bonus = Bonus(player);
            // Only a positive bonus shortens hit stop, so a net slowdown never lengthens it.
            // Example: bonus 0.25 turns 0.1 s into 0.08 s.
            if (bonus > 0f) duration /= (1f + bonus);
        }
    }
}
