using System.Linq;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    internal static class SpellguardEffect
    {
        /// <summary>
        /// Share works out as: 6 m or closer gives 1, 15.5 m gives 0.7, and 25 m or farther gives
        /// 0.4.
        /// </summary>
        internal const float FalloffFrom = 6f;
        internal const float WeakestAt = 25f;
        internal const float WeakestShare = 0.4f;

        private static float _perArmor;

        public static void Register()
        {
            Core.SE_TalentPassives.RegisterSync(cache => _perArmor = cache.GetFloat("cultist_spellguard_eitr_regen_per_armor", 0f));
            Core.SE_TalentPassives.RegisterEitrRegen(OnEitrRegen);
        }

        /// <summary>Adds Eitr regeneration per point of body armor.</summary>
        private static void OnEitrRegen(Character character, ref float eitrRegen)
        {
            // For example, 40 body armor at 0.05 per point adds 2 to the Eitr regeneration.
            if (_perArmor > 0f) eitrRegen += character.GetBodyArmor() * _perArmor;
        }

        /// <summary>The local player's hits lose damage with the distance between where the shot came from and where it landed.</summary>
        public static void OnCharacterDamagePrefix(Character target, HitData hit)
        {
            // The falloff is tied to the same setting as the regeneration: with no per-armor
            // value, hits keep their full damage.
            if (_perArmor <= 0f || hit.GetAttacker() is not Player attacker || attacker != Player.m_localPlayer) return;
            // A zero hit point counts as missing, so the target's center is used instead.
            var point = hit.m_point != Vector3.zero ? hit.m_point : target.GetCenterPoint();
            // When DamagePot.ShotFrom is null, distance is measured from the attacker's position.
            float share = Share(Vector3.Distance(DamagePot.ShotFrom ?? attacker.transform.position, point));
            // Within 6 m the share is 1, and the damage is left untouched.
            if (share < 1f) hit.m_damage.Modify(share);
        }

        /// <summary>
        /// The whole damage within FalloffFrom, falling linearly to WeakestShare at WeakestAt and beyond.
        /// </summary>
        internal static float Share(float distance) =>
            Mathf.Lerp(1f, WeakestShare, Mathf.InverseLerp(FalloffFrom, WeakestAt, distance));
    }
}
