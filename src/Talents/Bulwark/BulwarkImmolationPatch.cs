/*
 * Every 4 seconds, burns one nearby enemy with fire damage equal to the local player's body armor
 * times the talent percentage; for example, 60 armor at 0.1 deals 6. The player must hold an item
 * in either hand and must not be crouching. Outside combat, only alerted creatures that have a
 * target qualify. The target must also be in line of sight within 5 metres.
 */
using System.Collections.Generic;
using Core;
using Integration;
using UnityEngine;

namespace Talents.Bulwark {
    public static class BulwarkImmolationPatch {
        internal const float Interval = 4f;
        internal const float Radius = 5f;
        static float _timer;
        static readonly List<Character> _buffer = new List<Character>();

        public static void OnPlayerUpdatePostfix(Player instance) {
            if (instance != Player.m_localPlayer) return;
            _timer += Time.deltaTime;
            if (_timer < Interval) return;
            // The timer resets even when the talent is absent, so checks stay on a fixed 4 s
            // rhythm.
            _timer = 0f;

            var runtime = TalentRuntimeService.GetCached(instance);
            if (runtime == null || !runtime.Cache.HasFlag("bulwark_immolation")) return;
            var fireDamagePct = runtime.Cache.GetFloat("bulwark_immolation_armor_pct", 0f);
            var fireDamage = instance.GetBodyArmor() * fireDamagePct; // body armor only; excludes Iron Skin/Ironclad multipliers
            if (fireDamage <= 0f) return;

            if (instance.GetLeftItem() == null && instance.GetRightItem() == null) return;

            if (instance.IsCrouching()) return;

            var inCombat = MusicMan.instance != null && MusicMan.instance.InCombat();

            _buffer.Clear();
            Character.GetCharactersInRange(instance.transform.position, Radius, _buffer);
            foreach (var creature in _buffer) {
                if (!BaseAI.IsEnemy((Character)instance, creature)) continue;
                if (creature.IsDead()) continue;
                // Creatures carrying this status attribute are never chosen as targets.
                if (TalentStatusAttributes.Has(creature, (StatusEffect.StatusAttribute)(1 << 29))) continue;
                if (!inCombat && !IsAggressive(creature)) continue;
                var hitPoint = creature.transform.position;
                if (!BaseAI.CanSeeTarget(instance.transform, instance.m_eye.position, Radius, 0f, true, true, creature)) continue;
                var hit = new HitData {
                    m_attacker = instance.GetZDOID(),
                    m_point = hitPoint,
                    m_dir = (creature.transform.position - instance.transform.position).normalized
                };
                hit.m_damage.m_fire = fireDamage;
                creature.Damage(hit);
                StatusEffectVfx.PlayOnCharacter("vfx_bulwark_immolation_give", instance);
                break; // one target per tick
            }
        }

        /// <summary>
        /// Treats a creature as aggressive only when its AI is alerted and has a target; a creature
        /// without a BaseAI never qualifies.
        /// </summary>
        static bool IsAggressive(Character creature) {
            var baseAI = creature.GetBaseAI();
            return baseAI != null && baseAI.IsAlerted() && baseAI.HaveTarget();
        }
    }
}
