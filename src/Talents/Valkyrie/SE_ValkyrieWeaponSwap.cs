/*
 * Defines the Valkyrie weapon swap burst as a status effect that lasts 3 seconds. Setup fills in
 * its display data and start effects. For a player with talent runtime data, it then reads the
 * upfront stamina and speed bonus from the talent cache. When the burst stops, the cooldown effect
 * is chained after it.
 */
using UnityEngine;
using Integration;
using Talents.Shared;

namespace Talents.Valkyrie
{
    public class SE_ValkyrieWeaponSwap : SE_HealthBarStats
    {
        public const string EffectName = "TT_Valkyrie_WeaponSwap";
        public const float BurstDuration = 3f;
        /// <summary>
        /// "TT_Valkyrie_WeaponSwap" plus "_CD" gives the same name as
        /// SE_ValkyrieWeaponSwapCooldown.EffectName, so this hash points at that cooldown.
        /// </summary>
        private static readonly int CooldownHash = (EffectName + "_CD").GetStableHashCode();
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_valkyrie_weapon_swap_name";
            m_tooltip = "$tt_valkyrie_weapon_swap_desc";
            m_ttl = BurstDuration;
            m_icon = IconRegistry.Get("valkyrie.weapon_swap");
            m_startEffects = StatusEffectVfx.StartEffects(
                new[] { "vfx_valkyrie_weapon_swap", "vfx_shared_stamina" },
                new[] { "sfx_kvastur_death" });

            if (character is Player player)
            {
                var rt = Core.TalentRuntimeService.Get(player);
                if (rt != null)
                {
                    // The cached value is a fraction of max stamina. For example, 100 max stamina
                    // times 0.2 gives 20.
                    m_staminaUpFront = player.GetMaxStamina() * rt.Cache.GetFloat("valkyrie_weapon_swap_stamina_per_sec", 0f);
                    m_speedModifier = rt.Cache.GetFloat("valkyrie_weapon_swap_speed_pct", 0f);
                }
            }

            // The base setup runs last, after the stamina and speed fields have been filled in.
            base.Setup(character);
        }

        public override void Stop()
        {
            base.Stop();
            CooldownChain.StartAfter(this, CooldownHash);
        }
    }
}
