using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Valkyrie
{
    /// <summary>
    /// Evasion toggle for the Valkyrie talent: its key flips the toggle on and off while the talent
    /// is owned. The key is ignored while another owned talent claims the same binding for the
    /// equipped weapon.
    /// </summary>
    internal static class EvasionToggleEffect
    {
        private static bool _talentActive;
        /// <summary>
        /// This value survives losing the talent, but Enabled still reports false while the talent
        /// is not owned.
        /// </summary>
        private static bool _enabled;

        /// <summary>True while the talent is owned and the toggle is on.</summary>
        public static bool Enabled => _talentActive && _enabled;

        public static void Register()
        {
            SE_TalentPassives.RegisterSync(cache => _talentActive = cache.HasFlag("valkyrie_evasion"));
        }

        /// <summary>
        /// Postfix on Player.Update for the local player: flips the toggle on its key and shows the
        /// new state in the center of the screen.
        /// </summary>
        public static void OnPlayerUpdatePostfix(Player instance)
        {
            // Only the local player's key presses flip the toggle.
            if (!_talentActive || instance != Player.m_localPlayer)
                return;
            // Checked before reading the key, so a shared binding only drives the other talent.
            if (TakenByOtherTalent(instance))
                return;
            if (!PatchGuards.TalentKeyDown(instance, KeyBindings.ValkyrieEvasionToggle))
                return;
            _enabled = !_enabled;
            instance.Message(MessageHud.MessageType.Center, _enabled ? "$tt_valkyrie_evasion_on" : "$tt_valkyrie_evasion_off");
        }

        /// <summary>
        /// True when the toggle's key is also used by the bulwark warden talent (tower shield or
        /// sledge equipped) or the explosive shot talent (bow or crossbow equipped).
        /// </summary>
        private static bool TakenByOtherTalent(Player player)
        {
            TalentCache cache = TalentRuntimeService.GetCached(player)?.Cache;
            // With no cached talents, no other talent can claim the key.
            if (cache == null)
                return false;
            // When Bulwark Warden applies, only its key is compared and the explosive shot check
            // is never reached.
            if (cache.HasFlag("bulwark_warden") && (PatchGuards.IsTowerShieldEquipped(player) || PatchGuards.IsSledgeEquipped(player)))
                return SameKey(KeyBindings.BulwarkWardenActivate);
            Skills.SkillType? skill = player.GetCurrentWeapon()?.m_shared?.m_skillType;
            if (cache.HasFlag("hunter_explosive_shot") && (skill == Skills.SkillType.Bows || skill == Skills.SkillType.Crossbows))
                return SameKey(KeyBindings.HunterExplosiveShotToggle);
            return false;
        }

        private static bool SameKey(TalentKey other)
        {
            TalentKey key = KeyBindings.ValkyrieEvasionToggle;
            // The keys clash if the keyboard bindings match, or if both the controller button and
            // its with-block setting match.
            return key.Keyboard.Value == other.Keyboard.Value
                || (key.Controller.Button.Value == other.Controller.Button.Value && key.Controller.WithBlock.Value == other.Controller.WithBlock.Value);
        }
    }
}
