using Core;
using Talents.Shared;
using Integration;
using UnityEngine;

namespace Talents.Bulwark.Effects
{
    // Periodic share loop: while the Bulwark has share capacity, nearby allies get the Sworn Shield Ally effect;
    // damage diverted from them is taken from the Bulwark's health, capped per window.
    internal static class BulwarkSwornShieldEffect
    {
        internal const float Radius = 10f;
        internal const float TickInterval = 1f;
        internal const float CapPct = 0.25f;
        internal const float CapWindow = 5f;
        internal const float PauseBelow = 0.4f;
        private const float RangeSlack = 1.5f;
        private const float SignInterval = 0.8f;
        private static float _share;
        private static float _timer;
        private static float _windowEnd;
        private static float _taken;
        private static float _nextSign;
        // ZDO flag that tells whether the share is currently open.
        private static readonly int OpenZdoHash = "bulwark_sworn_shield_open".GetStableHashCode();

        public static void Register()
        {
            ZdoSyncService.RegisterFloat("bulwark_sworn_shield_share_pct");
            SE_TalentPassives.RegisterSync(cache => _share = cache.GetFloat("bulwark_sworn_shield_share_pct"));
            SE_TalentPassives.RegisterUpdate(OnUpdate);
        }

        // Health the Bulwark can still lose before dropping to PauseBelow of its max health.
        internal static float FloorRoom(Character bulwark) => bulwark.GetHealth() - PauseBelow * bulwark.GetMaxHealth();

        // True while the Bulwark still has capacity for the share, as published on its ZDO.
        internal static bool IsOpen(Player bulwark) => bulwark.m_nview.GetZDO().GetBool(OpenZdoHash, false);

        private static void Publish(Player bulwark, bool open)
        {
            ZDO zdo = bulwark.m_nview != null ? bulwark.m_nview.GetZDO() : null;
            // The ZDO is written only when the value changes, which avoids redundant network
            // updates. A missing view or ZDO is skipped.
            if (zdo != null && zdo.GetBool(OpenZdoHash, false) != open) zdo.Set(OpenZdoHash, open);
        }

        private static float Room(Character bulwark)
        {
            float cap = CapPct * bulwark.GetMaxHealth();
            // Remaining room is the per-window budget, further limited by the health floor. For
            // example, at 200 max health the cap is 50; with 30 taken, 20 remains; at 90 health
            // the floor of 80 leaves only 10.
            float room = Time.time < _windowEnd ? cap - _taken : cap;
            return Mathf.Min(room, FloorRoom(bulwark));
        }

        private static void OnUpdate(Character character, float dt)
        {
            _timer -= dt;
            if (_timer > 0f) return;
            if (character is not Player bulwark) return;
            _timer = TickInterval;

            // Open is republished every tick so that allies read the current state from the ZDO.
            bool open = _share > 0f && Room(bulwark) > 0f;
            Publish(bulwark, open);
            if (!open) return;

            Vector3 position = character.transform.position;
            // Players and characters following the Bulwark count as allies.
            foreach (Character ally in Character.GetAllCharacters())
            {
                if (ally == character || ally.IsDead()) continue;
                if (!ally.IsPlayer() && !Followers.Follows(ally, bulwark)) continue;
                if (Vector3.Distance(ally.transform.position, position) > Radius) continue;

                // The ally effect's 1.5 s ttl outlasts the 1 s tick. It stays up while the ally is
                // in range and drops soon after the ally leaves.
                ally.GetSEMan().AddStatusEffect(SE_BulwarkSwornShieldAlly.Hash, resetTime: true);
            }
        }

        // Takes the diverted amount from the Bulwark's health, capped by the window budget and the health floor.
        internal static void Receive(Player bulwark, ZDOID allyId, float amount)
        {
            if (_share <= 0f || amount <= 0f || bulwark.IsDead()) return;

            // Only allies close to the Bulwark can divert damage to it.
            GameObject instance = ZNetScene.instance.FindInstance(allyId);
            Character ally = instance != null ? instance.GetComponent<Character>() : null;
            // The accepted range is Radius * RangeSlack, which is 15, so an ally who has moved
            // slightly since the last tick is still accepted.
            if (ally == null || Vector3.Distance(ally.transform.position, bulwark.transform.position) > Radius * RangeSlack) return;

            // The window starts at the first diverted damage after the previous window ends, not
            // on a fixed clock.
            if (Time.time >= _windowEnd)
            {
                _windowEnd = Time.time + CapWindow;
                _taken = 0f;
            }
            // The amount is scaled by the local damage-taken rate before it is clamped to the
            // remaining room.
            amount = Mathf.Min(amount * Game.m_localDamgeTakenRate, Room(bulwark));
            if (amount <= 0f) return;

            _taken += amount;
            bulwark.UseHealth(amount);

            // The sign effect plays at most once every 0.8 s, however often damage arrives.
            if (Time.time >= _nextSign)
            {
                _nextSign = Time.time + SignInterval;
                StatusEffectVfx.PlayOnCharacter("vfx_bulwark_sworn_shield", bulwark, [
                    "sfx_bulwark_sworn_shield",
                ]);
            }

            // Once the capacity is spent, publish "closed" immediately rather than on the next tick.
            if (Room(bulwark) <= 0f) Publish(bulwark, false);
        }
    }

    public class SE_BulwarkSwornShieldAlly : SE_Stats
    {
        public const string EffectName = "TT_Bulwark_SwornShieldAlly";
        public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

        public override void Setup(Character character)
        {
            m_name = "$tt_bulwark_sworn_shield_name";
            m_tooltip = "$tt_bulwark_sworn_shield_ally_desc";
            m_ttl = 1.5f;
            m_icon = IconRegistry.Get("bulwark.sworn_shield");
            base.Setup(character);
        }

        public override string GetIconText() => "";
    }
}
