/*
 * Builds the inputs for talent proc damage. One method copies a hit's damage, keeping only blunt,
 * slash and pierce and scaling them. The other creates a fresh hit at a point that cannot be
 * blocked or dodged.
 */
using UnityEngine;

namespace Talents.Shared
{
    /// <summary>Physical-only damage clones and synthetic hits for talent proc damage.</summary>
    public static class ProcHits
    {
        public static HitData.DamageTypes ClonePhysicalOnly(HitData source, float multiplier)
        {
            // The damage is cloned so the incoming hit's own damage values stay unchanged.
            HitData.DamageTypes dmg = source.m_damage.Clone();
            dmg.m_damage = 0f;
            dmg.m_fire = 0f;
            dmg.m_frost = 0f;
            dmg.m_lightning = 0f;
            dmg.m_poison = 0f;
            dmg.m_spirit = 0f;
            dmg.m_chop = 0f;
            dmg.m_pickaxe = 0f;
            // Scaling happens after the zeroing. For example, blunt 20 and fire 10 with a
            // multiplier of 0.5 give blunt 10 and fire 0.
            dmg.Modify(multiplier);
            return dmg;
        }

        public static HitData NewProcHit(Vector3 point, Character attackerOrNull)
        {
            var hit = new HitData
            {
                m_point = point,
                m_blockable = false,
                m_dodgeable = false
            };
            // With a null attacker, no attacker is set on the hit.
            if (attackerOrNull != null)
                hit.SetAttacker(attackerOrNull);
            return hit;
        }
    }
}
