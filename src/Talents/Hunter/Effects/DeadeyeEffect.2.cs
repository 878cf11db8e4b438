/*
 * Four Hunter talent hooks registered with SE_TalentPassives: a bow and crossbow damage
 * multiplier, an explosive-shot toggle, extra push force for bows, crossbows and elemental magic,
 * and a bow draw stamina reduction. The damage and push hooks read talent values on each attack.
 * The toggle and Quickshot keep values that the sync callback stores in static fields.
 */
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;
using static Skills;

namespace Talents.Hunter.Effects {
    internal static class DeadeyeEffect {
        public static void Register() {
            SE_TalentPassives.RegisterAttack(OnAttack);
        }

        static void OnAttack(Character character, SkillType skill, ref HitData hitData) {
            if (!(character is Player) || (skill != SkillType.Bows && skill != SkillType.Crossbows)) return;
            float damageBonus = TalentRuntimeService.GetValue((Player)character, "hunter_power_draw_damage_pct", 0f);
            if (damageBonus <= 0f) return;
            // Example: a bonus of 0.2 multiplies every damage type by 1.2.
            hitData.m_damage.Modify(1f + damageBonus);
        }
    }

    internal static class ExplosiveShotToggleEffect {
        static bool _talentActive;
        static bool _enabled;
        /// <summary>
        /// True only while the synced talent flag is set and the player has toggled the shot on;
        /// the toggle survives losing the talent but reads false until the talent returns.
        /// </summary>
        public static bool Enabled => _talentActive && _enabled;

        public static void Register() {
            SE_TalentPassives.RegisterSync(cache => _talentActive = cache.HasFlag("hunter_explosive_shot"));
        }

        public static void OnPlayerUpdatePostfix(Player instance) {
            if (!_talentActive || !PatchGuards.TalentKeyDown(instance, KeyBindings.HunterExplosiveShotToggle)) return;
            var skill = instance.GetCurrentWeapon()?.m_shared?.m_skillType;
            // The key is ignored unless a bow or crossbow is in hand.
            if (skill != SkillType.Bows && skill != SkillType.Crossbows) return;
            _enabled = !_enabled;
            instance.Message(MessageHud.MessageType.Center, _enabled ? "$tt_hunter_explosive_shot_on" : "$tt_hunter_explosive_shot_off", 0, null);
        }
    }

    internal static class HeavyDrawEffect {
        public static void Register() {
            SE_TalentPassives.RegisterAttack(OnAttack);
        }

        static void OnAttack(Character character, SkillType skill, ref HitData hitData) {
            if (!(character is Player)) return;
            if (skill != SkillType.Bows && skill != SkillType.Crossbows
                && skill != SkillType.ElementalMagic) return;
            float pushFlat = TalentRuntimeService.GetValue((Player)character, "hunter_knockback_flat", 0f);
            if (pushFlat <= 0f) return;
            // Added as a flat amount; for example, 10 is added on top of the hit's existing push
            // force.
            hitData.m_pushForce += pushFlat;
        }
    }

    internal static class QuickshotEffect {
        static float _drawStaminaPct;

        public static void Register() {
            // The cache holds the reduction as a negative value, so negating it stores a positive
            // fraction; a zero or positive cached value leaves the hook inactive.
            SE_TalentPassives.RegisterSync(cache => _drawStaminaPct = -cache.GetFloat("quickshot_draw_stamina_pct", 0f));
            SE_TalentPassives.RegisterStamina(OnStamina);
        }

        static void OnStamina(Character character, float baseStaminaUse, ref float staminaUse) {
            if (_drawStaminaPct <= 0f) return;
            var weapon = (character as Humanoid)?.GetCurrentWeapon();
            if (weapon?.m_shared?.m_skillType != SkillType.Bows) return;
            // Applies to bows only. Example: 0.2 with a base use of 10 lowers this use by 2.
            staminaUse -= baseStaminaUse * _drawStaminaPct;
        }
    }
}
