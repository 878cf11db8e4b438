/*
 * A three-second ward for the local player that makes fire, frost, lightning and poison damage
 * resisted. Other code can mark the ward as spent through Free, and HoldsBack reports whether the
 * ward is up and still unspent. Stop starts the Blink cooldown only for a ward that expired
 * unspent. ResetTime makes a refreshed ward count as unspent again.
 */
using System.Collections.Generic;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistBlinkWard : SE_Stats
    {
        public const string EffectName = "TT_Cultist_BlinkWard";
        private bool _freed;

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>
        /// The ward is never added to other players or to creatures.
        /// </summary>
        public override bool CanAdd(Character character) =>
            character is Player player && player == Player.m_localPlayer;

        /// <summary>Whether the ward is up and not yet spent.</summary>
        internal static bool HoldsBack(Player player)
        {
            var seMan = player.GetSEMan();
            // A missing effect, or a ward already freed, yields false.
            return seMan.GetStatusEffect(Hash) is SE_CultistBlinkWard { _freed: false };
        }

        /// <summary>Marks the ward as spent, so its expiry starts no cooldown.</summary>
        internal static void Free(Player player)
        {
            if (player.GetSEMan().GetStatusEffect(Hash) is SE_CultistBlinkWard ward) ward._freed = true;
        }

        /// <summary>
        /// Setup assigns this one shared list to every ward's m_mods.
        /// </summary>
        private static readonly List<HitData.DamageModPair> Ward = new()
        {
            new HitData.DamageModPair { m_type = HitData.DamageType.Fire, m_modifier = HitData.DamageModifier.Resistant },
            new HitData.DamageModPair { m_type = HitData.DamageType.Frost, m_modifier = HitData.DamageModifier.Resistant },
            new HitData.DamageModPair { m_type = HitData.DamageType.Lightning, m_modifier = HitData.DamageModifier.Resistant },
            new HitData.DamageModPair { m_type = HitData.DamageType.Poison, m_modifier = HitData.DamageModifier.Resistant }
        };

        public override void Setup(Character character)
        {
            m_name = "$tt_cultist_blink_name";
            m_icon = Integration.IconRegistry.Get("cultist.blink");
            m_ttl = 3f;
            m_mods = Ward;
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_cultist_blink_ward");
            base.Setup(character);
        }

        /// <summary>
        /// Clearing the spent mark on a refresh lets the renewed ward start the cooldown again if
        /// it then runs out unused; the start effects are replayed because a refresh does not run
        /// Setup again.
        /// </summary>
        public override void ResetTime()
        {
            base.ResetTime();
            _freed = false;
            TriggerStartEffects();
        }

        public override void Stop()
        {
            base.Stop();
            // Only a ward that ran out unspent starts the cooldown.
            if (!_freed) CooldownChain.StartAfter(this, SE_CultistBlinkCooldown.Hash);
        }
    }
}
