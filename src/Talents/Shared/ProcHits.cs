using HarmonyLib;
using UnityEngine;

namespace Talents.Shared
{
    // Helpers for building and sending the extra hits that talents proc.
    public static class ProcHits
    {
        // True while a proc's own hit is being sent through Character.Damage,
        // so handlers can tell it apart from ordinary hits.
        public static bool Running { get; private set; }

        /// <summary>
        /// The previous flag is restored rather than cleared. A proc sent from inside another proc
        /// leaves Running true until the outer send returns, even if Damage throws.
        /// </summary>
        public static void Send(Character target, HitData hit)
        {
            bool wasRunning = Running;
            Running = true;
            try
            {
                target.Damage(hit);
            }
            finally
            {
                Running = wasRunning;
            }
        }

        /// <summary>
        /// Works on a clone, so the source hit keeps its damage. Fields not zeroed here are then
        /// scaled: slash 40 with multiplier 0.5 becomes 20.
        /// </summary>
        public static HitData.DamageTypes ClonePhysicalOnly(HitData source, float multiplier)
        {
            HitData.DamageTypes result = source.m_damage.Clone();
            result.m_damage = 0f;
            result.m_fire = 0f;
            result.m_frost = 0f;
            result.m_lightning = 0f;
            result.m_poison = 0f;
            result.m_spirit = 0f;
            result.m_chop = 0f;
            result.m_pickaxe = 0f;
            result.Modify(multiplier);
            return result;
        }

        /// <summary>
        /// Neither blockable nor dodgeable. With a null attacker the hit carries no attacker.
        /// </summary>
        public static HitData NewProcHit(Vector3 point, Character attackerOrNull)
        {
            HitData hit = new HitData();
            hit.m_point = point;
            hit.m_blockable = false;
            hit.m_dodgeable = false;
            if (attackerOrNull != null)
            {
                hit.SetAttacker(attackerOrNull);
            }
            return hit;
        }
    }
}
