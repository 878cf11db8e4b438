/*
 * Implements the warrior's Discipline, Last Bastion and Triumph talents as status effects and
 * Harmony patches. A CheckDeath prefix keeps the local player alive at 1 HP and adds the
 * invulnerability effect, whose Stop starts a 900-second cooldown; a damage prefix hook skips
 * damage while that window is active. Player Save, Load and OnSpawned patches carry the remaining
 * cooldown across sessions through custom data and static fields. A damage postfix hook gives the
 * killer the Triumph cooldown, whose SetLevel pushes a heal-over-time effect onto nearby players,
 * passing the heal amount through the skill level argument.
 */
using System.Collections.Generic;
using HarmonyLib;
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warrior
{
    /// <summary>
    /// Discipline's stamina buff: grants a share of max stamina up front and replays its
    /// start effects whenever its time is reset.
    /// </summary>
    public class SE_WarriorDisciplineStamina : SE_Stats
    {
        /// <summary>
        /// The name is hashed into Hash and must match the name the effect is registered under in
        /// WarriorSetup.
        /// </summary>
        public const string EffectName = "TT_Warrior_Discipline_Stamina";
        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>
        /// Only the local player holding the talent is admitted; any other character is rejected.
        /// </summary>
        public override bool CanAdd(Character character) =>
            character is Player player &&
            player == Player.m_localPlayer &&
            TalentRuntimeService.HasTalent(player, "warrior_discipline");

        public override void Setup(Character character)
        {
            // Duration and start effects come from the shared stamina VFX entry rather than being
            // set here.
            m_ttl = StatusEffectVfx.Duration("vfx_shared_stamina");
            m_startEffects = StatusEffectVfx.StartEffects("vfx_shared_stamina");

            // Upfront stamina is max stamina times the talent percentage, e.g. 200 max at 0.1
            // gives 20; a missing value yields 0.
            if (character is Player player)
                m_staminaUpFront =
                player.GetMaxStamina() *
                TalentRuntimeService.GetValue(player, "warrior_discipline_stamina_pct", 0f);

            base.Setup(character);
        }

        public override void ResetTime()
        {
            base.ResetTime();
            // Replaying start effects after base.ResetTime makes a refreshed buff show its visuals
            // again, not only on first application.
            TriggerStartEffects();
        }
    }

    /// <summary>
    /// Last Bastion's invulnerability window: once it expires the ability goes on
    /// its own cooldown (<see cref="SE_WarriorLastBastionCooldown"/>) before it can
    /// be triggered again.
    /// </summary>
    public class SE_WarriorLastBastionInvuln : Talents.Shared.SE_HealthBarStats
    {
        public const string EffectName = "TT_Warrior_LastBastion_Invuln";
        /// <summary>
        /// Used as the window length for non-player targets and when the talent value is missing.
        /// </summary>
        private const float FallbackSeconds = 5f;

        public static int Hash => EffectName.GetStableHashCode();
        /// <summary>
        /// Hash of the cooldown effect that Stop starts once the window ends.
        /// </summary>
        private static readonly int CooldownHash = Talents.Warrior.SE_WarriorLastBastionCooldown.EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warrior_last_bastion_name";
            m_tooltip = "$tt_warrior_last_bastion_desc";
            // Window length comes from the talent value, e.g. a value of 8 gives an 8 second
            // invulnerability.
            m_ttl = character is Player p
                ? TalentRuntimeService.GetValue(p, "warrior_last_bastion_invuln_sec", FallbackSeconds)
                : FallbackSeconds;
            m_icon = IconRegistry.Get("warrior.last_bastion");
            // The start visual is picked to match the computed length, so m_ttl has to be set
            // first.
            m_startEffects = StatusEffectVfx.StartEffects(
                StatusEffectVfx.LastBastionFor(m_ttl),
                "sfx_dverger_heal_finish");
            base.Setup(character);
            // After base setup the player is healed by body armor times the armor percentage, e.g.
            // 50 armor at 0.2 heals 10; with no value the heal is 0.
            if (character is Player pl) pl.Heal(pl.GetBodyArmor() * TalentRuntimeService.GetValue(pl, "warrior_last_bastion_armor_pct", 0f));
        }

        public override void Stop()
        {
            base.Stop();
            // base.Stop runs first, then CooldownChain begins the cooldown after this effect.
            CooldownChain.StartAfter(this, CooldownHash);
        }
    }

    /// <summary>
    /// Last Bastion's 900s cooldown.
    /// </summary>
    public class SE_WarriorLastBastionCooldown : Talents.Shared.SE_TalentCooldown
    {
        public const string EffectName = "TT_Warrior_LastBastion_CD";
        public const float Cooldown = 900f;

        /// <summary>
        /// Non-zero only during the spawn restore in WarriorLastBastionCooldownSavePatch, which
        /// sets it right before adding the cooldown and clears it afterwards.
        /// </summary>
        internal static float RestoreSeconds;

        protected override string NameKey => "$tt_warrior_last_bastion_name";
        protected override string TooltipKey => "$tt_warrior_last_bastion_desc";
        protected override string IconKey => "warrior.last_bastion";
        /// <summary>
        /// A restored value replaces the full 900 seconds, e.g. 312.5 saved seconds makes the
        /// cooldown last 312.5.
        /// </summary>
        protected override float Seconds => RestoreSeconds > 0f ? RestoreSeconds : Cooldown;
    }

    /// <summary>
    /// Triumph's 30s cooldown. When applied it heals all players within range by a share of
    /// the owner's body armor.
    /// </summary>
    public class SE_WarriorTriumphCooldown : Talents.Shared.SE_TalentCooldown
    {
        public const string EffectName = "TT_Warrior_Triumph_CD";
        public const float Cooldown = 30f;
        /// <summary>
        /// Distance in world units around the killer within which players receive the heal.
        /// </summary>
        internal const float HealRadius = 20f;

        /// <summary>
        /// Shared buffer reused by every SetLevel call; it is cleared before each fill.
        /// </summary>
        private static readonly List<Player> _allies = new List<Player>();

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>
        /// Limiting this to the local player with the talent is also what makes the Player cast in
        /// SetLevel hold.
        /// </summary>
        public override bool CanAdd(Character character) =>
            character is Player player &&
            player == Player.m_localPlayer &&
            TalentRuntimeService.HasTalent(player, "warrior_triumph");

        protected override string NameKey => "$tt_warrior_triumph_name";
        protected override string TooltipKey => "$tt_warrior_triumph_desc";
        protected override string IconKey => "warrior.triumph";
        protected override float Seconds => Cooldown;

        /// <summary>
        /// The heal goes out when the effect's level is set, not in Setup.
        /// </summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            var player = (Player)m_character;
            float pct = TalentRuntimeService.GetValue(player, "warrior_triumph_heal_pct", 0f);
            float amount = player.GetBodyArmor() * pct;
            // A zero or negative amount, such as when the talent value is missing, sends no heal.
            if (amount <= 0f) return;
            _allies.Clear();
            Player.GetPlayersInRange(player.transform.position, HealRadius, _allies);
            // Each player in range gets the heal effect with the amount in the skill level slot;
            // SE_WarriorTriumphHeal.SetLevel turns it into per-tick healing.
            foreach (Player ally in _allies)
                ally.GetSEMan().AddStatusEffect(SE_WarriorTriumphHeal.Hash, resetTime: false, 0, amount);
        }
    }

    /// <summary>
    /// Short heal-over-time applied by Triumph; its total comes through SetLevel rather than from
    /// talent data.
    /// </summary>
    public class SE_WarriorTriumphHeal : SE_Stats
    {
        public const string EffectName = "TT_Warrior_TriumphHeal";
        public const float Duration = 1.5f;
        private const float TickInterval = 0.5f;

        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_warrior_triumph_name";
            m_ttl = 1.75f;
            m_healthOverTimeDuration = Duration;
            m_healthOverTimeInterval = TickInterval;
            m_startEffects = StatusEffectVfx.StartEffects("vfx_warrior_triumph", "sfx_staff_elder_cast");
            base.Setup(character);
        }

        // The heal amount arrives as the skill level; recompute the per-tick values from it.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // The skill level argument carries the total heal sent by SE_WarriorTriumphCooldown.
            m_healthOverTime = skillLevel;
            // Ticks are 1.5 / 0.5 = 3, so an amount of 30 heals 10 per tick.
            m_healthOverTimeTicks = m_healthOverTimeDuration / m_healthOverTimeInterval;
            m_healthOverTimeTickHP = m_healthOverTime / m_healthOverTimeTicks;
        }
    }

    /// <summary>
    /// Last Bastion cooldown persistence: the remaining cooldown is written to the player's
    /// custom data on save, read back on load and re-added as a status effect once the
    /// player has spawned.
    /// </summary>
    public static class WarriorLastBastionCooldownSavePatch
    {
        /// <summary>
        /// Custom data key holding the remaining seconds as text.
        /// </summary>
        private const string Key = "talents.last_bastion_cd";
        /// <summary>
        /// Load and spawn are separate calls, so the parsed value is parked here for the loaded
        /// player until OnSpawned.
        /// </summary>
        private static Player _pendingFor;
        private static float _pendingSeconds;
        private static readonly int CooldownHash = SE_WarriorLastBastionCooldown.EffectName.GetStableHashCode();

        [HarmonyPatch(typeof(Player), nameof(Player.Save))]
        public static class SavePatch
        {
            private static void Prefix(Player __instance)
            {
                // Only the local player's save writes the value; null custom data skips writing.
                if (__instance != Player.m_localPlayer || __instance.m_customData == null) return;
                var sprite = __instance.GetSEMan()?.GetStatusEffect(CooldownHash);
                // With no active cooldown 0 is stored, which Load then ignores.
                float remaining = sprite != null ? sprite.GetRemaningTime() : 0f;
                // One decimal and invariant culture make the text parse the same in any locale,
                // e.g. 312.46 is stored as "312.5".
                __instance.m_customData[Key] = (remaining > 0f ? remaining : 0f)
                    .ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.Load))]
        public static class LoadPatch
        {
            private static void Postfix(Player __instance)
            {
                // Cleared first so a load without a valid value never leaves an earlier player
                // pending.
                _pendingFor = null;
                if (__instance.m_customData == null || !__instance.m_customData.TryGetValue(Key, out string s)) return;
                // Unparseable, zero or negative values leave nothing pending.
                if (!float.TryParse(s, System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture, out float seconds) || seconds <= 0f) return;
                _pendingFor = __instance;
                _pendingSeconds = seconds;
            }
        }

        [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
        public static class SpawnedPatch
        {
            private static void Postfix(Player __instance)
            {
                // Restores only for the player that was loaded and only when it is the local
                // player; otherwise the pending value stays parked.
                if (__instance != _pendingFor || __instance != Player.m_localPlayer) return;
                _pendingFor = null;
                // The cooldown's Seconds returns this value while it is non-zero, so it must be
                // set before the add.
                SE_WarriorLastBastionCooldown.RestoreSeconds = _pendingSeconds;
                try
                {
                    __instance.GetSEMan().AddStatusEffect(CooldownHash, resetTime: false, 0, 0f);
                }
                finally
                {
                    // Reset in finally so a throwing add cannot leave later cooldowns at the
                    // restored length instead of 900.
                    SE_WarriorLastBastionCooldown.RestoreSeconds = 0f;
                }
            }
        }
    }

    /// <summary>
    /// Last Bastion: a killing blow leaves the local player at 1 HP, clears burning, poison and
    /// deferred pain and grants the invulnerability window, unless it or its cooldown is active.
    /// While invulnerable, incoming damage is skipped.
    /// </summary>
    public static class WarriorLastBastionPatch
    {
        /// <summary>
        /// Health the player is left with when Last Bastion triggers.
        /// </summary>
        internal const float SurvivalHp = 1f;

        private static readonly int InvulnHash = SE_WarriorLastBastionInvuln.EffectName.GetStableHashCode();
        private static readonly int CooldownHash = SE_WarriorLastBastionCooldown.EffectName.GetStableHashCode();

        public static bool OnCharacterApplyDamagePrefix(Character instance)
        {
            // Non-local characters always take damage; the local player takes none while the
            // invulnerability effect is active.
            if (instance != Player.m_localPlayer) return true;
            return !instance.GetSEMan().HaveStatusEffect(SE_WarriorLastBastionInvuln.Hash);
        }

        [HarmonyPatch(typeof(Character), nameof(Character.CheckDeath))]
        public static class LastBastionCheckDeathPatch
        {
            private static void Prefix(Character __instance)
            {
                // Acts only for the local player who is not yet dead and whose health is at or
                // below 0.
                if (__instance != Player.m_localPlayer) return;
                if (__instance.IsDead()) return;
                if (__instance.GetHealth() > 0f) return;

                var player = (Player)(object)__instance;
                TalentRuntime runtime = TalentRuntimeService.GetCached(player);
                // The talent is read from the cached runtime flag; no cache or no flag lets death
                // proceed.
                if (runtime == null || !runtime.Cache.HasFlag("warrior_last_bastion")) return;

                SEMan se = player.GetSEMan();
                // An active window or cooldown also lets death proceed.
                if (se.HaveStatusEffect(InvulnHash) || se.HaveStatusEffect(CooldownHash)) return;

                // Health is raised before CheckDeath itself runs.
                __instance.SetHealth(SurvivalHp);

                // Clear burning, poison and deferred pain. Iterate a copy, since removing
                // effects changes the list.
                var effects = new System.Collections.Generic.List<StatusEffect>(se.GetStatusEffects());
                foreach (var effect in effects)
                {
                    // The deferred-pain pool is discarded before its effect is removed.
                    if (effect is Talents.Berserker.Effects.SE_BerserkerDeferredPain pool)
                        pool.DiscardPool();
                    if (effect is SE_Burning || effect is SE_Poison || effect is Talents.Berserker.Effects.SE_BerserkerDeferredPain)
                        se.RemoveStatusEffect(effect.NameHash(), quiet: false);
                }

                // Adding the invulnerability effect opens the window; its Stop later starts the
                // cooldown.
                se.AddStatusEffect(InvulnHash, resetTime: false, 0, 0f);
                player.Message(MessageHud.MessageType.Center, "$tt_warrior_last_bastion_shout");
            }
        }
    }

    /// <summary>
    /// Triumph: when a creature is killed by a player whose ZDO carries the Triumph flag,
    /// that player gets the Triumph status, which heals nearby allies.
    /// </summary>
    public static class WarriorTriumphPatch
    {
        public static void OnCharacterApplyDamagePostfix(Character instance, HitData hit)
        {
            // Acts only on non-player victims at 0 health or below, and only on the client that
            // owns the victim's net view.
            if (instance.GetHealth() > 0f) return;
            if (instance.IsPlayer()) return;
            var netView = instance.m_nview;
            if (netView == null || !netView.IsOwner()) return;
            if (!(hit.GetAttacker() is Player player)) return;

            // The Triumph flag is read from the attacker's ZDO, not from local talent data; a
            // missing ZDO or false flag gives nothing.
            var zdo = ZDOMan.instance.GetZDO(hit.m_attacker);
            if (zdo == null || !zdo.GetBool("warrior_triumph")) return;

            // The cooldown's CanAdd then admits it only if the killer is the local player with the
            // talent.
            player.GetSEMan().AddStatusEffect(SE_WarriorTriumphCooldown.Hash);
        }
    }
}
