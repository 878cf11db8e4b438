/*
 * Slows the attack animations of non-player characters that carry the Crippled effect. When the
 * local player damages a non-player with the talent, the damage prefix applies or refreshes that
 * effect, passing the slow percent through itemLevel. The speed hook registered with the animation
 * speed manager then scales the target's speed while it attacks.
 */
using HarmonyLib;
using UnityEngine;

namespace Talents.Valkyrie
{
    public static class ValkyrieCripplePatch
    {
        public static void Register()
        {
            AnimationSpeedManager.Add((character, speed) =>
            {
                // This skips the status lookup on every frame whenever no Crippled effect is
                // active.
                if (SE_ValkyrieCrippled.ActiveCount == 0) return speed;
                if (character is Player) return speed;
                if (!character.InAttack()) return speed;
                var crippled = character.GetSEMan()?.GetStatusEffect(SE_ValkyrieCrippled.Hash) as SE_ValkyrieCrippled;
                if (crippled == null) return speed;
                // With a SlowFactor of 0.3, a speed of 1.0 becomes 0.7.
                return speed * (1.0 - crippled.SlowFactor);
            }, 400);
        }

        public static void OnCharacterDamagePrefix(Character instance, HitData hit)
        {
            if (instance is Player) return;
            if (!(hit.GetAttacker() is Player attacker)) return;
            if (attacker != Player.m_localPlayer) return;
            if (!Core.TalentRuntimeService.HasTalent(attacker, "valkyrie_cripple")) return;
            float slowFrac = Core.TalentRuntimeService.GetValue(attacker, "valkyrie_cripple_slow_pct", 0f);
            var seman = instance.GetSEMan();
            // The slow fraction travels as a whole percent. For example, 0.25 becomes itemLevel
            // 25.
            seman.AddStatusEffect(SE_ValkyrieCrippled.Hash, resetTime: true,
                itemLevel: Mathf.RoundToInt(slowFrac * 100f));
        }
    }
}
