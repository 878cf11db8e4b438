/*
 * Once a second for the local player, counts living enemies within 8 metres up to the talent's cap
 * and applies the Battle Hardened status with the per-enemy stagger percentage multiplied by that
 * count. The status lasts 1.5 s, so refreshing it every second keeps it active while enemies stay
 * near.
 */
using System.Collections.Generic;
using Core;
using UnityEngine;

namespace Talents.Bulwark {
    public static class BulwarkBattleHardenedPatch {
        const float Interval = 1f;
        const float Radius = 8f;
        static float _timer;
        static readonly List<Character> _buffer = new List<Character>();

        public static void OnPlayerUpdatePostfix(Player instance) {
            if (instance != Player.m_localPlayer) return;
            _timer += Time.deltaTime;
            if (_timer < Interval) return;
            _timer = 0f;

            var runtime = TalentRuntimeService.GetCached(instance);
            if (runtime == null || !runtime.Cache.HasFlag("bulwark_battle_hardened")) return;
            float pct = runtime.Cache.GetFloat("bulwark_battle_hardened_stagger_pct", 0f);
            // The talent defines this value as a negative stagger modifier, so a zero or positive
            // value means there is nothing to apply.
            if (pct >= 0f) return;
            int cap = (int)runtime.Cache.GetFloat("bulwark_battle_hardened_enemy_cap", 0f);

            _buffer.Clear();
            Character.GetCharactersInRange(instance.transform.position, Radius, _buffer);
            int count = 0;
            foreach (var character in _buffer) {
                if (!BaseAI.IsEnemy((Character)instance, character) || character.IsDead()) continue;
                count++;
                if (count >= cap) break;
            }
            _buffer.Clear();
            if (count <= 0) return;

            // Example: -0.03 with 4 enemies gives -0.12, passed as the skill level that
            // SE_BulwarkBattleHardened.SetLevel stores as its stagger modifier.
            var totalPct = pct * count;
            instance.GetSEMan().AddStatusEffect(SE_BulwarkBattleHardened.Hash, true, 0, totalPct);
        }
    }
}
