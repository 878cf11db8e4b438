/*
 * Shared predicates that talent patches use to decide whether to act. They cover talent-key input
 * for the local player while it takes input, the timing tests for a perfect parry and a timed
 * tower-shield block, and classifiers for weapon skills and equipped gear. Only TalentKeyDown
 * changes state, by consuming the key.
 */
using BepInEx.Configuration;
using Core;

namespace Talents.Shared
{
    public static class PatchGuards
    {
        internal static bool TalentKeyDown(Player player, Integration.TalentKey key)
        {
            // Checks short-circuit left to right, and Consume runs only when all three pass, so a
            // press seen while input is blocked stays unconsumed.
            if (player != Player.m_localPlayer || !key.Down() || !player.TakeInput())
            {
                return false;
            }
            key.Consume();
            return true;
        }

        /// <summary>
        /// Held and StillHeld never consume the key.
        /// </summary>
        internal static bool TalentKeyHeld(Player player, Integration.TalentKey key) =>
            player == Player.m_localPlayer && key.Held() && player.TakeInput();

        internal static bool TalentKeyStillHeld(Player player, Integration.TalentKey key) =>
            player == Player.m_localPlayer && key.StillHeld() && player.TakeInput();

        public const float ParryWindow = 0.25f;

        /// <summary>
        /// A perfect parry requires all of the following: a timed-block bonus above 1; a block
        /// timer that is set (not -1) and under ParryWindow; remaining stamina; and stagger damage
        /// below the threshold. A timer of 0.1 passes, while 0.25 fails.
        /// </summary>
        public static bool WasPerfectParry(Humanoid instance, Character attacker, bool blocked)
        {
            if (!blocked || attacker == null)
            {
                return false;
            }

            ItemDrop.ItemData blocker = instance.GetCurrentBlocker();
            if (blocker == null || blocker.m_shared.m_timedBlockBonus <= 1f)
            {
                return false;
            }

            if (instance.m_blockTimer == -1f || instance.m_blockTimer >= ParryWindow)
            {
                return false;
            }

            return instance.HaveStamina()
                && instance.m_staggerDamage < instance.GetStaggerTreshold();
        }

        /// <summary>
        /// Uses the same timing, stamina and stagger tests, but the blocker must be a shield with a
        /// timed-block bonus of 0 or less, the rule IsTowerShieldEquipped also uses.
        /// </summary>
        public static bool WasTimedTowerBlock(Humanoid instance, Character attacker, bool blocked)
        {
            if (!blocked || attacker == null)
            {
                return false;
            }

            ItemDrop.ItemData blocker = instance.GetCurrentBlocker();
            if (blocker?.m_shared == null || blocker.m_shared.m_itemType != ItemDrop.ItemData.ItemType.Shield
                || blocker.m_shared.m_timedBlockBonus > 0f)
            {
                return false;
            }

            if (instance.m_blockTimer == -1f || instance.m_blockTimer >= ParryWindow)
            {
                return false;
            }

            return instance.HaveStamina()
                && instance.m_staggerDamage < instance.GetStaggerTreshold();
        }

        /// <summary>
        /// Null matches no case, so a missing skill counts as non-melee.
        /// </summary>
        public static bool IsMeleeWeaponSkill(Skills.SkillType? skill) => skill switch
        {
            Skills.SkillType.Swords or Skills.SkillType.Knives or Skills.SkillType.Clubs
                or Skills.SkillType.Polearms or Skills.SkillType.Spears or Skills.SkillType.Axes => true,
            _ => false,
        };

        public static bool IsWeaponSkill(Skills.SkillType skill) =>
            IsMeleeWeaponSkill(skill)
                || skill is Skills.SkillType.Bows or Skills.SkillType.Unarmed or Skills.SkillType.Crossbows;

        public static bool IsTowerShieldEquipped(Humanoid player)
        {
            ItemDrop.ItemData leftItem = player.GetLeftItem();
            if (leftItem?.m_shared == null)
            {
                return false;
            }
            
            return leftItem.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Shield
                && leftItem.m_shared.m_timedBlockBonus <= 0f;
        }

        /// <summary>
        /// Any two-handed weapon using the Clubs skill counts.
        /// </summary>
        public static bool IsSledgeEquipped(Humanoid player)
        {
            ItemDrop.ItemData weapon = player.GetCurrentWeapon();
            if (weapon?.m_shared == null)
            {
                return false;
            }
            
            return weapon.m_shared.m_itemType == ItemDrop.ItemData.ItemType.TwoHandedWeapon
                && weapon.m_shared.m_skillType == Skills.SkillType.Clubs;
        }
    }
}
