using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    /// <summary>
    /// Nimble Hands: a mead's cooldown is shortened, eating, drinking and weapon equips no longer slow
    /// the player down, and queued weapon equips survive the sprint check.
    /// </summary>
    internal static class NimbleHandsEffect
    {
        private static bool _active;
        private static float _cut;

        public static void Register()
        {
            Core.SE_TalentPassives.RegisterSync(cache =>
            {
                _active = cache.HasFlag("cultist_nimble_hands");
                // The cut defaults to 0, which leaves mead cooldowns unchanged.
                _cut = cache.GetFloat("cultist_nimble_hands_cooldown_pct", 0f);
            });
        }

        private static bool IsMead(string category) => category is "healthpotion" or "staminapotion" or "eitrpotion";

        /// <summary>What goes into the hand: a weapon or a shield.</summary>
        private static bool InHand(ItemDrop.ItemData? item) => item != null && (item.IsWeapon() || item.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield);

        /// <summary>
        /// Reloads are excluded even though their item is a weapon.
        /// </summary>
        private static bool HandEquip(Player.MinorActionData action) => action.m_type != Player.MinorActionData.ActionType.Reload && InHand(action.m_item);

        private static readonly int EatState = Animator.StringToHash("eat");
        private static readonly int DrawState = Animator.StringToHash("equip_hip");
        private static readonly int EquipState = Animator.StringToHash("Changing equipment");
        private static readonly int EquipExitState = Animator.StringToHash("EquipExit");

        /// <summary>Whether the equip animation in progress belongs to a weapon or shield; remembered from the equip state into its exit.</summary>
        private static bool _handEquip;

        /// <summary>
        /// A mead's duration is its cooldown. It is cut by the talent's share, but never below the mead's
        /// over-time window, and meads that work for their whole duration are left alone.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.ConsumeItem))]
        private static class ConsumePatch
        {
            private static void Postfix(Player __instance, ItemDrop.ItemData item, bool __result)
            {
                // Only a successful consumption by the local player counts.
                if (!__result || _cut <= 0f || __instance != Player.m_localPlayer) return;
                StatusEffect? effect = item.m_shared.m_consumeStatusEffect;
                if (effect == null || !IsMead(effect.m_category)) return;
                if (__instance.GetSEMan().GetStatusEffect(effect.NameHash()) is not SE_Stats seStats) return;

                // The window is the longest of the mead's over-time durations.
                float window = Mathf.Max(seStats.m_healthOverTimeDuration, seStats.m_staminaOverTimeDuration, seStats.m_eitrOverTimeDuration);
                if (window <= 0f || WorksThroughout(seStats)) return;
                // For example, a 600 s cooldown with a 0.25 cut becomes 450 s, but never less than
                // the window, such as 10 s.
                seStats.m_ttl = Mathf.Max(window, seStats.m_ttl * (1f - _cut));
            }
        }

        /// <summary>Meads with regen multipliers, damage modifiers or a speed change work for their whole duration.</summary>
        private static bool WorksThroughout(SE_Stats mead) =>
            mead.m_healthRegenMultiplier != 1f || mead.m_staminaRegenMultiplier != 1f || mead.m_eitrRegenMultiplier != 1f ||
            mead.m_mods.Count > 0 || mead.m_speedModifier != 0f;

        /// <summary>
        /// Whether the minor action playing on the upper-body layer is one the talent frees from the
        /// slowdown: eating or drinking, and the equip of a weapon or shield.
        /// </summary>
        private static bool Unhindered(Player player)
        {
            Animator animator = player.m_animator;
            AnimatorStateInfo state = animator.GetCurrentAnimatorStateInfo(1);
            // When the current upper-body state is not a minor action, the state being blended
            // into is checked instead.
            if (state.tagHash != Player.s_animatorTagMinorAction) state = animator.GetNextAnimatorStateInfo(1);
            int name = state.shortNameHash;

            if (name == EatState || name == DrawState) return true;
            // The equip state reads which action is being carried out; its exit reuses that answer.
            if (name == EquipState && player.m_actionQueue.Count > 0) _handEquip = HandEquip(player.m_actionQueue[0]);
            return (name == EquipState || name == EquipExitState) && _handEquip;
        }

        /// <summary>Frees the freed minor actions from the movement slowdown.</summary>
        [HarmonyPatch(typeof(Player), nameof(Player.InMinorActionSlowdown))]
        private static class SlowdownPatch
        {
            private static void Postfix(Player __instance, ref bool __result)
            {
                if (!__result || !_active || __instance != Player.m_localPlayer) return;
                // Only a slowdown the game reports can be lifted; one it does not report is never
                // added.
                if (Unhindered(__instance)) __result = false;
            }
        }

        /// <summary>Queued weapon equips held aside while the sprint check runs.</summary>
        private static readonly List<Player.MinorActionData> SetAside = new();

        /// <summary>
        /// Weapon equips are noted before the sprint check; if it drops them from the queue, they are put
        /// back at its front.
        /// </summary>
        [HarmonyPatch(typeof(Player), nameof(Player.CheckRun))]
        private static class SprintPatch
        {
            private static void Prefix(Player __instance)
            {
                // The list is cleared before the guard, so entries noted for an earlier call can
                // never be put back into another player's queue.
                SetAside.Clear();
                if (!_active || __instance != Player.m_localPlayer) return;
                List<Player.MinorActionData> queue = __instance.m_actionQueue;
                // Equips are noted in queue order, so InsertRange puts them back in that same
                // order.
                for (int i = 0; i < queue.Count; i++) if (HandEquip(queue[i])) SetAside.Add(queue[i]);
            }

            private static void Postfix(Player __instance)
            {
                if (SetAside.Count == 0) return;
                List<Player.MinorActionData> queue = __instance.m_actionQueue;
                // The equips are put back only if the first noted one is gone, so a queue the
                // check left alone gets nothing twice.
                if (queue.Count == 0 || !queue.Contains(SetAside[0])) queue.InsertRange(0, SetAside);
                SetAside.Clear();
            }
        }
    }
}
