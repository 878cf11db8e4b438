using Core;
using HarmonyLib;
using Integration;
using Talents.Berserker.Effects;
using Talents.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Talents.Warrior
{
    // ============================================================================
    // Warrior — Discipline: stamina bonus (shared Stamina aura)
    // ============================================================================

    public class SE_WarriorDisciplineStamina : SE_Stats
    {
        public const string EffectName = "TT_Warrior_Discipline_Stamina";
        public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

        public override bool CanAdd(Character character)
        {
            // Restricted to the local player who owns the talent, so the aura is never added to
            // other characters.
            return character is Player player && player == Player.m_localPlayer && TalentRuntimeService.HasTalent(player, "warrior_discipline");
        }

        public override void Setup(Character character)
        {
            m_ttl = StatusEffectVfx.Duration("vfx_shared_stamina");
            m_startEffects = StatusEffectVfx.StartEffects("vfx_shared_stamina");
            if (character is Player player)
                m_staminaUpFront = player.GetMaxStamina() * TalentRuntimeService.GetValue(player, "warrior_discipline_stamina_pct", 0f);
            base.Setup(character);
        }

        /// <summary>Restarts the aura VFX on every recast (ttl refreshed).</summary>
        public override void ResetTime()
        {
            base.ResetTime();
            // base.ResetTime only resets the timer, so the start VFX would otherwise play only
            // once when the aura is first added.
            TriggerStartEffects();
        }
    }

    // ============================================================================
    // Warrior — Last Bastion: a killing blow triggers a short invulnerability window plus
    // up-front health scaled from body armor, followed by a 10 min cooldown.
    // ============================================================================

    /// <summary>
    /// Invulnerability window (default 3 s) triggered when a lethal hit would leave the player at
    /// 0 health (paired with <see cref="WarriorLastBastionPatch.LastBastionCheckDeathPatch"/>).
    /// Mirrored on the health bar via Integration.HealthBarStatusEffects.
    /// </summary>
    public class SE_WarriorLastBastionInvuln : SE_Stats
    {
        public const string EffectName = "TT_Warrior_LastBastion_Invuln";
        public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);
        static readonly int CooldownHash = StringExtensionMethods.GetStableHashCode("TT_Warrior_LastBastion_CD");

        public override void Setup(Character character)
        {
            m_name = "$tt_warrior_last_bastion_name";
            m_tooltip = "$tt_warrior_last_bastion_desc";
            // The window length comes from the talent value and defaults to 3 s; non-players
            // always get 3 s.
            m_ttl = character is Player p ? TalentRuntimeService.GetValue(p, "warrior_last_bastion_invuln_sec", 3f) : 3f;
            m_icon = IconRegistry.Get("warrior.last_bastion");
            m_startEffects = StatusEffectVfx.StartEffects(
                StatusEffectVfx.LastBastionFor(m_ttl),
                "sfx_dverger_heal_finish");
            // Up-front health scaled from the player's body armor.
            if (character is Player player)
                m_healthUpFront = player.GetBodyArmor() * TalentRuntimeService.GetValue(player, "warrior_last_bastion_armor_pct", 0f);
            base.Setup(character);
            // Called after base.Setup so the health bar marker appears only once the effect is
            // fully set up.
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop()
        {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
            // The cooldown is chained after base.Stop, so it starts only when the invulnerability
            // ends, not when it triggers.
            CooldownChain.StartAfter(this, CooldownHash);
        }
    }

    /// <summary>10-minute Last Bastion cooldown. Visible with remaining time in the status bar.</summary>
    public class SE_WarriorLastBastionCooldown : SE_Stats
    {
        public const string EffectName = "TT_Warrior_LastBastion_CD";
        public const float Cooldown = 600f; // 10 min

        public override void Setup(Character character)
        {
            m_name = "$tt_warrior_last_bastion_name";
            m_tooltip = "$tt_warrior_last_bastion_desc";
            m_ttl = Cooldown;
            // m_cooldownIcon makes the status bar show the icon as a cooldown with the remaining
            // time.
            m_cooldownIcon = true;
            m_icon = IconRegistry.Get("warrior.last_bastion");
            base.Setup(character);
        }
    }

    // ============================================================================
    // Warrior — Triumph (kill blow: 20s cooldown + AoE heal)
    // ============================================================================

    /// <summary>20-second cooldown after a Triumph kill. Visible in the status bar.</summary>
    public class SE_WarriorTriumphCooldown : SE_Stats
    {
        public const string EffectName = "TT_Warrior_Triumph_CD";
        public const float Cooldown = 20f;
        internal const float HealRadius = 20f;
        /// <summary>
        /// A shared list reused across calls to avoid allocations; it is cleared before every
        /// query.
        /// </summary>
        static readonly System.Collections.Generic.List<Player> _allies = new System.Collections.Generic.List<Player>();

        public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

        public override bool CanAdd(Character character)
        {
            return character is Player player && player == Player.m_localPlayer && TalentRuntimeService.HasTalent(player, "warrior_triumph");
        }

        public override void Setup(Character character)
        {
            m_name = "$tt_warrior_triumph_name";
            m_tooltip = "$tt_warrior_triumph_desc";
            m_ttl = Cooldown;
            m_cooldownIcon = true;
            m_icon = IconRegistry.Get("warrior.triumph");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);

            // The cast assumes a Player; CanAdd admits only the local player.
            Player self = (Player)m_character;
            float healPct = TalentRuntimeService.GetValue(self, "warrior_triumph_heal_pct", 0f);
            float heal = self.GetBodyArmor() * healPct;
            // No heal when the talent value or body armor is zero. Example: 80 armor at 0.25 gives
            // 20 healing.
            if (heal <= 0f) return;

            _allies.Clear();
            // GetPlayersInRange includes the caster, so the killer is healed too.
            Player.GetPlayersInRange(self.transform.position, HealRadius, _allies);
            foreach (Player ally in _allies)
            {
                // The heal amount is passed as the skill level; SE_WarriorTriumphHeal spreads it over its duration.
                ally.GetSEMan().AddStatusEffect(SE_WarriorTriumphHeal.Hash, false, 0, heal);
            }
        }
    }

    /// <summary>Short heal-over-time applied to all allies in range.</summary>
    public class SE_WarriorTriumphHeal : SE_Stats
    {
        public const string EffectName = "TT_Warrior_TriumphHeal";
        public const float Duration = 1.5f;
        private const float TickInterval = 0.5f;

        public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

        public override void Setup(Character character)
        {
            m_name = "$tt_warrior_triumph_name";
            // ttl (1.75 s) is slightly longer than the 1.5 s heal duration, so the last tick still
            // fires before the effect expires.
            m_ttl = 1.75f;
            m_healthOverTimeDuration = Duration;
            m_healthOverTimeInterval = TickInterval;
            m_startEffects = StatusEffectVfx.StartEffects("vfx_warrior_triumph", "sfx_staff_elder_cast");
            base.Setup(character);
        }

        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The skill level carries the total heal, spread evenly over the ticks.
            m_healthOverTime = skillLevel;
            // 1.5 / 0.5 = 3 ticks; a total of 30 healing gives 10 HP per tick.
            m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
            m_healthOverTimeTickHP = m_healthOverTime / m_healthOverTimeTicks;
        }
    }
}
