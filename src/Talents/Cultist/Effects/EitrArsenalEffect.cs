using System.Collections.Generic;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    /// <summary>
    /// Eitr Arsenal: the local player's weapon-skill attacks stop drawing on stamina and pay the same
    /// amount in Eitr instead. This covers the attack itself, the bow draw and the queued reload.
    /// </summary>
    internal static class EitrArsenalEffect
    {
        /// <summary>
        /// Written only by the talent-passive sync below; every patch in this file checks it
        /// through Converts, so without the flag nothing changes.
        /// </summary>
        private static bool _active;

        /// <summary>Set while the Eitr-side pricers read the stamina cost back off the attack, so that read is not converted again.</summary>
        private static bool _pricing;

        public static void Register()
        {
            Core.SE_TalentPassives.RegisterSync(cache => _active = cache.HasFlag("cultist_eitr_arsenal"));
        }

        /// <summary>A weapon of a weapon skill held by the local player; never another creature's.</summary>
        private static bool Converts(Character character, ItemDrop.ItemData weapon) =>
            _active && weapon != null && character is Player { } player && player == Player.m_localPlayer && PatchGuards.IsWeaponSkill(weapon.m_shared.m_skillType);

        /// <summary>The attack's stamina drain becomes zero; the Eitr patch below charges it instead.</summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackStamina))]
        private static class AttackStaminaPatch
        {
            private static void Postfix(Attack __instance, ref float __result)
            {
                // The _pricing check lets the Eitr patch below read the real stamina cost through
                // this same method. Without it that read would return zero and no Eitr would be
                // charged.
                if (!_pricing && __result > 0f && Converts(__instance.m_character, __instance.m_weapon)) __result = 0f;
            }
        }

        /// <summary>The attack's stamina drain is added on top of its Eitr drain.</summary>
        [HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackEitr), typeof(Character), typeof(ItemDrop.ItemData))]
        private static class AttackEitrPatch
        {
            /// <summary>
            /// Low priority makes this postfix run after normal-priority ones, so the stamina is
            /// added to whatever Eitr cost they have already settled.
            /// </summary>
            [HarmonyPriority(Priority.Low)]
            private static void Postfix(Attack __instance, Character character, ItemDrop.ItemData weapon, ref float __result)
            {
                // The attack is priced only for the character it belongs to.
                if (__instance.m_character != character || !Converts(character, weapon)) return;
                // _pricing is cleared in the finally block, so an exception from GetAttackStamina
                // cannot leave the stamina patch switched off.
                _pricing = true;
                float stamina;
                try
                {
                    stamina = __instance.GetAttackStamina();
                }
                finally
                {
                    _pricing = false;
                }
                // For example, a swing that cost 12 stamina and 0 Eitr now costs 0 stamina and 12
                // Eitr.
                if (stamina > 0f) __result += stamina;
            }
        }

        /// <summary>The draw's stamina drain becomes zero.</summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDrawStaminaDrain))]
        private static class DrawStaminaPatch
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                if (!_pricing && __result > 0f && Converts(Player.m_localPlayer, __instance)) __result = 0f;
            }
        }

        /// <summary>The draw's stamina drain, scaled as the game scales it, is charged as Eitr instead.</summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetDrawEitrDrain))]
        private static class DrawEitrPatch
        {
            private static void Postfix(ItemDrop.ItemData __instance, ref float __result)
            {
                Player player = Player.m_localPlayer;
                // The draw belongs to the local player, as in DrawStaminaPatch.
                if (!Converts(player, __instance)) return;
                _pricing = true;
                float stamina;
                try
                {
                    stamina = __instance.GetDrawStaminaDrain();
                }
                finally
                {
                    _pricing = false;
                }
                // With no stamina drain to move, the Eitr drain stays as it was.
                if (stamina <= 0f) return;
                // For example, a 10 stamina drain at full draw becomes 5. An equipment modifier of
                // 0.2 then makes it 6, before status effects adjust it.
                if (player.GetAttackDrawPercentage() >= 1f) stamina *= 0.5f;
                stamina += stamina * player.GetEquipmentAttackStaminaModifier();
                // The same variable is passed as both base and result, so status effects work on
                // the already scaled figure.
                player.GetSEMan().ModifyAttackStaminaUsage(stamina, ref stamina, true);
                __result += stamina;
            }
        }

        /// <summary>The bow's draw ends as soon as no further draw is affordable. Not on stamina: on Eitr.</summary>
        [HarmonyPatch(typeof(Player), nameof(Player.UpdateAttackBowDraw))]
        private static class BowDrawPatch
        {
            private static bool Prefix(Player __instance, ItemDrop.ItemData weapon)
            {
                // The patch acts only while the draw is held and running; in every other case the
                // game's own update runs.
                if (!_active || !__instance.m_attackHold || __instance.m_attackDrawTime < 0f) return true;
                // The draw is stopped only when Eitr is gone and the draw costs Eitr. With Eitr
                // left, the original update decides.
                if (!Converts(__instance, weapon) || __instance.HaveEitr() || weapon.GetDrawEitrDrain() <= 0f) return true;
                // Blocking, minor actions and being attached are left to the original update.
                if (__instance.m_blocking || __instance.InMinorAction() || __instance.IsAttached()) return true;

                string state = weapon.m_shared.m_attack.m_drawAnimationState;
                if (!string.IsNullOrEmpty(state)) __instance.m_zanim.SetBool(state, false);
                // -1 is the same value the first guard treats as no draw in progress.
                __instance.m_attackDrawTime = -1f;
                Hud.instance.EitrBarEmptyFlash();
                // Returning false skips the game's own draw update for this frame.
                return false;
            }
        }

        /// <summary>The most recently queued reload moves its stamina drain onto its Eitr drain.</summary>
        [HarmonyPatch(typeof(Player), nameof(Player.QueueReloadAction))]
        private static class ReloadPatch
        {
            private static void Postfix(Player __instance)
            {
                if (!_active || __instance != Player.m_localPlayer) return;
                List<Player.MinorActionData> queue = __instance.m_actionQueue;
                // Scanning from the end finds the reload just queued. Only that reload is
                // converted, since earlier ones were handled when they were queued. If its item
                // does not qualify, nothing is converted.
                for (int i = queue.Count - 1; i >= 0; i--)
                {
                    Player.MinorActionData action = queue[i];
                    if (action.m_type != Player.MinorActionData.ActionType.Reload) continue;
                    if (!Converts(__instance, action.m_item)) return;
                    action.m_eitrDrain += action.m_staminaDrain;
                    action.m_staminaDrain = 0f;
                    return;
                }
            }
        }

        /// <summary>The tooltip's stamina lines speak of Eitr when the cost is paid from the Eitr pool.</summary>
        [HarmonyPatch(typeof(ItemDrop.ItemData), nameof(ItemDrop.ItemData.GetTooltip), typeof(ItemDrop.ItemData), typeof(int), typeof(bool), typeof(float), typeof(int), typeof(bool))]
        private static class TooltipPatch
        {
            private static void Postfix(ItemDrop.ItemData item, ref string __result)
            {
                if (!Converts(Player.m_localPlayer, item)) return;
                // Only the localization tokens are swapped; the numbers in the tooltip stay as the
                // game wrote them.
                __result = __result.Replace("$item_staminause", "$item_eitruse").Replace("$item_staminahold", "$tt_item_eitrhold");
            }
        }
    }
}
