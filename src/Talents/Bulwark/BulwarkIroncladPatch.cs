/*
 * Adds body armor times the Ironclad factor to the player's total food health; for example, 80
 * armor at 0.15 adds 12, while a factor of zero or less changes nothing.
 */
using Core;

namespace Talents.Bulwark {
    public static class BulwarkIroncladPatch {
        public static void OnPlayerGetTotalFoodValuePostfix(Player instance, ref float hp) {
            var runtime = TalentRuntimeService.Get(instance);
            if (runtime == null) return;
            var factor = runtime.Cache.GetFloat("bulwark_ironclad_factor", 0f);
            if (factor <= 0f) return;
            var armorPart = instance.GetBodyArmor() * factor;
            hp += armorPart;
        }
    }
}
