/*
 * Small checks that talent patches use to decide whether to act: whether the local player pressed
 * or is holding a talent key, whether a block was a perfect parry, and which melee skill, shield
 * or two-handed club is in use.
 */
using Integration;

namespace Talents.Shared
{
    /// <summary>Mirror of Valheim hot-path filters so fan-out prefixes run only when needed.</summary>
    public static class PatchGuards
    {
        internal static bool TalentKeyDown(Player player, TalentKey key)
        {
            // The key counts only for the local player, only on the frame it goes down, and only
            // while the player accepts input. If any of these fails, the key is left unconsumed.
            if (player != Player.m_localPlayer || !key.Down() || !player.TakeInput())
                return false;
            key.Consume();
            return true;
        }

        /// <summary>
        /// Unlike TalentKeyDown, this never consumes the key, so it stays true for every frame the
        /// key is held.
        /// </summary>
        internal static bool TalentKeyHeld(Player player, TalentKey key) =>
            player == Player.m_localPlayer && key.Held() && player.TakeInput();

        /// <summary>
        /// Successful perfect shield parry (timed block window), matching Character.Damage perfect-parry path.
        /// </summary>
        public static bool WasPerfectParry(Humanoid instance, Character attacker, bool blocked)
        {
            if (!blocked || attacker == null)
                return false;

            ItemDrop.ItemData shield = instance.GetCurrentBlocker();
            // A shield whose timed-block bonus is 1 or less gains nothing from timing, so it is
            // never counted as a perfect parry.
            if (shield == null || shield.m_shared.m_timedBlockBonus <= 1f)
                return false;

            // A block timer of -1 means no block is running. Only blocks raised less than 0.25
            // seconds ago count: 0.1 passes, 0.3 fails.
            if (instance.m_blockTimer == -1f || instance.m_blockTimer >= 0.25f)
                return false;

            // The block must also leave the defender with stamina to spare and with stagger damage
            // still below the stagger threshold.
            return instance.HaveStamina(0f)
                && instance.m_staggerDamage < instance.GetStaggerTreshold();
        }

        /// <summary>
        /// Returns true only for these six melee skills. A null skill, bows and every other skill
        /// give false.
        /// </summary>
        public static bool IsMeleeWeaponSkill(Skills.SkillType? skill) =>
            skill is Skills.SkillType.Swords or Skills.SkillType.Knives or Skills.SkillType.Clubs
                or Skills.SkillType.Polearms or Skills.SkillType.Spears or Skills.SkillType.Axes;

        /// <summary>Left-hand shield without a parry bonus (tower shield).</summary>
        public static bool IsTowerShieldEquipped(Humanoid player)
        {
            var left = player.GetLeftItem();
            if (left?.m_shared == null)
                return false;
            // A tower shield is a shield with a timed-block bonus of 0 or less. A shield with a
            // bonus of 0.5 is neither a tower shield here nor a parry shield in WasPerfectParry.
            return left.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
                && left.m_shared.m_timedBlockBonus <= 0f;
        }

        /// <summary>Two-handed club (sledge) in hand.</summary>
        public static bool IsSledgeEquipped(Humanoid player)
        {
            var weapon = player.GetCurrentWeapon();
            if (weapon?.m_shared == null)
                return false;
            // Both conditions are required, so a one-handed club or a two-handed axe gives false.
            return weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                && weapon.m_shared.m_skillType == Skills.SkillType.Clubs;
        }
    }
}
