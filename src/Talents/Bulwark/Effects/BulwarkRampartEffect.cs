/*
 * Runs the Rampart armor buff through a cycle of status effects. A synced talent cache supplies
 * the armor percent, the hold time and the rebuild time; an armor percent of 0 turns the whole
 * feature off. Every update, OnUpdate adds SE_BulwarkRampart when neither the Rampart nor its
 * cooldown is present. The first hit on the local player's Rampart cracks it, which gives it a ttl
 * of HoldSeconds. When it expires, Stop starts SE_BulwarkRampartCooldown. Hits during the cooldown
 * restart it, and once it ends, OnUpdate raises a new Rampart.
 */
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark.Effects
{
    // Rampart lifecycle: armed → cracked by a hit → expires after the hold time → rebuild cooldown → armed again.
    internal static class BulwarkRampartEffect
    {
        private static float _armorPct;
        private static float _holdSeconds;
        private static float _rebuildSeconds;
        public static float ArmorPct => _armorPct;
        public static float HoldSeconds => _holdSeconds;
        public static float RebuildSeconds => _rebuildSeconds;

        public static void Register()
        {
            // These values are copied on each sync, and the status effects read them live, so a
            // change takes effect on their next update.
            SE_TalentPassives.RegisterSync(cache =>
            {
                _armorPct = cache.GetFloat("bulwark_rampart_armor_pct");
                _holdSeconds = cache.GetFloat("bulwark_rampart_hold_sec");
                _rebuildSeconds = cache.GetFloat("bulwark_rampart_rebuild_sec");
            });
            SE_TalentPassives.RegisterUpdate(OnUpdate);
        }

        // A hit on an armed Rampart cracks it; a hit during the rebuild restarts the cooldown.
        internal static void OnSEManDamagedPostfix(SEMan instance, HitData hit)
        {
            // Hits are ignored when the talent is off or the damaged character is not the local
            // player.
            if (ArmorPct <= 0f || instance.m_character != Player.m_localPlayer) return;
            if (instance.GetStatusEffect(SE_BulwarkRampart.Hash) is SE_BulwarkRampart armed)
            {
                // Later hits on a cracked Rampart do nothing, so the hold time is not extended.
                if (armed.Cracked) return;
                armed.Crack();

                // LookRotation needs a non-zero vector, so a hit with no direction falls back to
                // identity; otherwise the effect faces back along the hit.
                Quaternion direction = hit.m_dir != Vector3.zero
                    ? Quaternion.LookRotation(-hit.m_dir)
                    : Quaternion.identity;
                StatusEffectVfx.PlayOneShot("vfx_bulwark_rampart_hit", hit.m_point, direction, [
                    "sfx_bulwark_rampart_hit",
                ]);
            }
            else if (instance.HaveStatusEffect(SE_BulwarkRampartCooldown.Hash))
            {
                // resetTime restarts the cooldown from zero, so steady damage keeps the Rampart
                // from rebuilding.
                instance.AddStatusEffect(SE_BulwarkRampartCooldown.Hash, resetTime: true);
            }
        }

        private static void OnUpdate(Character character, float dt)
        {
            if (ArmorPct <= 0f || character.IsDead()) return;
            SEMan man = character.GetSEMan();
            // Nothing is added while either effect is present, so at most one of the two exists at
            // a time.
            if (man.HaveStatusEffect(SE_BulwarkRampart.Hash) || man.HaveStatusEffect(SE_BulwarkRampartCooldown.Hash)) return;
            man.AddStatusEffect(SE_BulwarkRampart.Hash);
        }
    }

    public class SE_BulwarkRampart : SE_Stats
    {
        public const string EffectName = "TT_Bulwark_Rampart";

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_bulwark_rampart_name";
            m_tooltip = "$tt_bulwark_rampart_desc";
            // A ttl of 0 keeps the Rampart from expiring; Cracked also reads a ttl above 0 as
            // having been hit.
            m_ttl = 0f;
            m_icon = IconRegistry.Get("bulwark.rampart");
            m_startEffects = StatusEffectVfx.StartEffects("vfx_bulwark_rampart_up");
            base.Setup(character);
            // Armor is set at Setup so that the bonus is in effect before the first update runs.
            RefreshArmor();
        }

        // Permanent while the talent grants armor; a crack gives it a ttl.
        public override bool IsDone() => BulwarkRampartEffect.ArmorPct <= 0f || base.IsDone();

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            RefreshArmor();
        }

        private void RefreshArmor()
        {
            if (m_character is not Player player) return;
            ArmorBonus = BulwarkRampartEffect.ArmorPct;
            m_armorMultiplier = ArmorPot.Multiplier(ArmorBonus, ArmorPot.BeforeRampart(player));
        }

        public float ArmorBonus
        {
            get;
            private set;
        }

        /// <summary>
        /// Crack is the only code here that gives the Rampart a positive ttl.
        /// </summary>
        public bool Cracked => m_ttl > 0f;

        public void Crack()
        {
            // The ttl is measured from the effect's own elapsed time: cracked at m_time 12 with a
            // 3 second hold, the ttl becomes 15, so it ends 3 seconds after the hit.
            if (!Cracked) m_ttl = m_time + BulwarkRampartEffect.HoldSeconds;
        }

        public override string GetTooltipString()
        {
            float previousMultiplier = m_armorMultiplier;
            float previousTtl = m_ttl;
            m_armorMultiplier = ArmorBonus;
            // The tooltip is built as for an uncracked Rampart with the raw bonus, and finally
            // restores both fields.
            m_ttl = 0f;

            try { return base.GetTooltipString(); }
            finally { m_armorMultiplier = previousMultiplier; m_ttl = previousTtl; }
        }

        // A cracked Rampart that runs out breaks and starts the rebuild cooldown.
        public override void Stop()
        {
            base.Stop();

            // Only a cracked Rampart that ends on a living character with the talent still active
            // starts the cooldown. A Rampart removed because ArmorPct dropped to 0 never has a
            // cooldown.
            if (!Cracked || m_character == null || m_character.IsDead() || BulwarkRampartEffect.ArmorPct <= 0f) return;
            StatusEffectVfx.PlayOnCharacter("vfx_bulwark_rampart_break", m_character, [
                "sfx_bulwark_rampart_break",
            ]);
            // While this cooldown exists, OnUpdate will not add a new Rampart.
            m_character.GetSEMan().AddStatusEffect(SE_BulwarkRampartCooldown.Hash);
        }
    }

    public class SE_BulwarkRampartCooldown : SE_TalentCooldown
    {
        public const string EffectName = "TT_Bulwark_Rampart_CD";
        public static int Hash => EffectName.GetStableHashCode();
        protected override string NameKey => "$tt_bulwark_rampart_name";
        protected override string TooltipKey => "$tt_bulwark_rampart_desc";
        protected override string IconKey => "bulwark.rampart";
        /// <summary>
        /// The duration is read from the synced value each time it is requested, not stored at
        /// setup.
        /// </summary>
        protected override float Seconds => BulwarkRampartEffect.RebuildSeconds;
    }
}
