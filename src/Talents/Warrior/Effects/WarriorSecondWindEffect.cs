/*
 * Each update, adds Second Wind to a living player whose stamina is 0.5 or less, if the talent is
 * owned and neither Second Wind nor its cooldown is active.
 */
using Core;

namespace Talents.Warrior.Effects
{
    internal static class WarriorSecondWindEffect
    {
        public const float EmptyStamina = 0.5f;

        private static bool _owned;

        public static void Register()
        {
            // Ownership comes from the armor percentage value: anything above its default of 0
            // counts as owned.
            SE_TalentPassives.RegisterSync(
                cache => _owned = cache.GetFloat("warrior_second_wind_armor_pct", 0f) > 0f);

            SE_TalentPassives.RegisterUpdate(OnUpdate);
        }

        private static void OnUpdate(Character character, float dt)
        {
            // Example: stamina 0.4 passes this check, while 0.6 returns early.
            if (!_owned || !(character is Player player) || player.GetStamina() > EmptyStamina || player.IsDead()) return;

            SEMan manager = character.GetSEMan();
            // Checking both effects stops Second Wind from stacking or retriggering during its
            // cooldown.
            if (manager.HaveStatusEffect(SE_WarriorSecondWind.Hash) ||
                manager.HaveStatusEffect(SE_WarriorSecondWindCooldown.Hash)) return;

            manager.AddStatusEffect(SE_WarriorSecondWind.Hash);
        }
    }
}
