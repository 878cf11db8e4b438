using Core;
using HarmonyLib;
using Integration;
using Talents.Shared;
using Talents.Warrior.Effects;
using UnityEngine;
using UnityEngine.UI;

namespace Talents.Warrior
{
    // ============================================================================
    // Harmony patches
    // ============================================================================
    public static class WarriorLastBastionPatch
    {
        static readonly int InvulnHash = StringExtensionMethods.GetStableHashCode("TT_Warrior_LastBastion_Invuln");
        static readonly int CooldownHash = StringExtensionMethods.GetStableHashCode("TT_Warrior_LastBastion_CD");
        internal const float SurvivalHp = 1f; // Health a Last Bastion-saved character is left with.

        /// <summary>
        /// Blocks damage to the local player while the invulnerability effect is active.
        /// </summary>
        public static bool OnCharacterApplyDamagePrefix(Character instance)
        {
            // Only the local player's damage is cancelled; returning false skips the original
            // ApplyDamage.
            if (instance != Player.m_localPlayer) return true;
            if (instance.GetSEMan().HaveStatusEffect(InvulnHash))
                return false;
            return true;
        }

        [HarmonyPatch(typeof(Character), "CheckDeath")]
        public static class LastBastionCheckDeathPatch
        {
            static void Prefix(Character __instance)
            {
                // Runs before CheckDeath: if the local player's health has dropped to 0 and
                // Last Bastion is available, bring the player back to 1 HP.
                if (__instance != Player.m_localPlayer) return;
                // Bails out when the player is already dead or still has health, so only the
                // lethal moment triggers the save.
                if (__instance.IsDead()) return;
                if (__instance.GetHealth() > 0f) return;

                Player player = (Player)__instance;
                TalentRuntime rt = TalentRuntimeService.GetCached(player);
                // Reads the cached runtime flag instead of recomputing talents; without a cache
                // there is no save.
                if (rt == null || !rt.Cache.HasFlag("warrior_last_bastion"))
                    return;

                // Internal cooldown: only one invulnerability per 10 minutes even when the talent is held.
                SEMan man = player.GetSEMan();
                // Either an active window or a running cooldown blocks a second save.
                if (man.HaveStatusEffect(InvulnHash) || man.HaveStatusEffect(CooldownHash))
                    return;

                __instance.SetHealth(SurvivalHp); // 1 HP: survive the killing blow above the death threshold.
                // Purge transient debuffs (burning, poison, the Berserker deferred-pain timer) that would
                // otherwise tick through the invulnerability window.
                System.Collections.Generic.List<StatusEffect> snapshot = new System.Collections.Generic.List<StatusEffect>(man.GetStatusEffects());
                foreach (StatusEffect se in snapshot)
                    if (se is SE_Burning || se is SE_Poison || se is Berserker.Effects.SE_BerserkerDeferredPain)
                        man.RemoveStatusEffect(se.NameHash());
                // The invulnerability is added after the debuffs are purged, so nothing left over
                // ticks during the window.
                man.AddStatusEffect(InvulnHash, false);
                player.Message(MessageHud.MessageType.Center, "$tt_warrior_last_bastion_shout", 0);
            }
        }
    }

    /// <summary>
    /// Triumph: when a non-player character owned by this client is killed and the attacker's ZDO
    /// carries the `warrior_triumph` flag, the attacking player gets the Triumph cooldown effect.
    /// </summary>
    public static class WarriorTriumphPatch
    {
        /// <summary>Applies the Triumph cooldown to the killer after a lethal hit.</summary>
        public static void OnCharacterApplyDamagePostfix(Character instance, HitData hit)
        {
            // Only runs for the hit that brought health to zero or below; NPCs only.
            if (instance.GetHealth() > 0f) return;
            if (instance.IsPlayer()) return; // Triumph is about killing NPCs only.
            ZNetView nview = instance.m_nview;
            // Only the owning client handles the kill, so the cooldown is added once, not once per
            // client.
            if (nview == null || !nview.IsOwner()) return;

            Player player = hit.GetAttacker() as Player;
            if (player == null) return;

            ZDO zdo = ZDOMan.instance.GetZDO(hit.m_attacker);
            // The talent flag is read from the attacker's ZDO, so a remote attacker's talents
            // count too.
            if (zdo == null || !zdo.GetBool("warrior_triumph", false)) return;

            int cdHash = SE_WarriorTriumphCooldown.Hash;
            // Adding the cooldown triggers the AoE heal in its SetLevel.
            player.GetSEMan().AddStatusEffect(cdHash, false);
        }
    }

    // ============================================================================
    // Setup
    // ============================================================================
    public static class WarriorSetup
    {
        private static bool _registered;

        public static void Register()
        {
            // Guards against registering the status effects twice when Register is called again.
            if (_registered) return;

            MasterAtArmsEffect.Register();
            SetupHelpers.RegisterStatusEffect<SE_WarriorRiposte>("TT_Warrior_Riposte");
            SetupHelpers.RegisterStatusEffect<SE_WarriorRevengeReady>("TT_Warrior_RevengeReady");
            TalentHandVfx.Register("warrior_revenge_vfx_active", "vfx_warrior_revenge", HandSlot.Right);
            SetupHelpers.RegisterStatusEffect<SE_Hamstrung>("TT_Warrior_Hamstrung");
            SetupHelpers.RegisterStatusEffect<SE_WarriorImpale>("TT_Warrior_Impale");
            SetupHelpers.RegisterStatusEffect<SE_WarriorTriumphCooldown>("TT_Warrior_Triumph_CD");
            SetupHelpers.RegisterStatusEffect<SE_WarriorTriumphHeal>("TT_Warrior_TriumphHeal");
            SetupHelpers.RegisterStatusEffect<SE_WarriorDisciplineStamina>("TT_Warrior_Discipline_Stamina");
            SetupHelpers.RegisterStatusEffect<SE_WarriorLastBastionInvuln>("TT_Warrior_LastBastion_Invuln");
            SetupHelpers.RegisterStatusEffect<SE_WarriorLastBastionCooldown>("TT_Warrior_LastBastion_CD");
            SetupHelpers.RegisterStatusEffect<SE_WarriorEvenGround>("TT_Warrior_EvenGround");

            _registered = true;
        }
    }
}
