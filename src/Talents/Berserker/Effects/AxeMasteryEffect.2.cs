using System;
using Core;

namespace Talents.Berserker.Effects;

/*
 * Axe Mastery: reduces the stamina cost of weapon swings by the talent's stamina percentage.
 * Discount only (no surcharge branch).
 */
internal static class AxeMasteryEffect {
    private static float _staminaPct;

    public static void Register() {
        // The stored value is negated and clamped, so only a negative talent value produces a
        // discount.
        SE_TalentPassives.RegisterSync(cache => _staminaPct = Math.Max(0f, -cache.GetFloat("berserker_axe_mastery_stamina_pct", 0f)));
        SE_TalentPassives.RegisterStamina(OnStamina);
    }

    private static void OnStamina(Character character, float baseStaminaUse, ref float staminaUse) {
        if (_staminaPct <= 0f) return;

        ItemDrop.ItemData? weapon = (character as Humanoid)?.GetCurrentWeapon();
        var type = weapon?.m_shared?.m_itemType;
        if (type != ItemDrop.ItemData.ItemType.OneHandedWeapon && type != ItemDrop.ItemData.ItemType.TwoHandedWeapon)
            return;
        // Example: base cost 20 with a 0.15 discount takes 3 off.
        staminaUse -= baseStaminaUse * _staminaPct;
    }
}
