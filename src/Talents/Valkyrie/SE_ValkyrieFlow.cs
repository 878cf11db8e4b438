/*
 * Weapon Flow burst: a 5s effect that lights a hand effect while it runs and holds the weapon
 * family the next shot is expected from, given as the level to SetLevel. When it stops, the hand
 * effect is turned off and CooldownChain starts the Flow cooldown effect.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    public class SE_ValkyrieFlow : SE_HealthBarStats
    {
        public const string EffectName = "TT_Valkyrie_WeaponFlow";
        /// <summary>
        /// Computed once from the cooldown's name, so it equals SE_ValkyrieFlowCooldown.Hash.
        /// </summary>
        private static readonly int CooldownHash = SE_ValkyrieFlowCooldown.EffectName.GetStableHashCode();
        public const float BurstDuration = 5f;
        public const int ExpectRanged = 1;
        public const int ExpectMelee = 2;

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>Expected next-shot family: <see cref="ExpectRanged"/> or <see cref="ExpectMelee"/>.</summary>
        public int Direction { get; private set; }

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_weapon_flow_buff_name";
            m_ttl = BurstDuration;
            m_icon = IconRegistry.Get("valkyrie.weapon_flow");
            base.Setup(character);
            TalentHandVfx.SetActive(character, "valkyrie_flow_vfx_active", active: true);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // Stored as given: nothing here limits it to ExpectRanged (1) or ExpectMelee (2).
            Direction = itemLevel;
        }

        public override void Stop()
        {
            TalentHandVfx.SetActive(m_character, "valkyrie_flow_vfx_active", active: false);
            base.Stop();
            // Runs after base.Stop, so the cooldown begins once the burst has ended.
            CooldownChain.StartAfter(this, CooldownHash);
        }
    }
}
