using Core;
using System;
using Talents.Shared;

namespace Talents.Berserker.Effects;

// Axe Mastery: two-handed weapon attacks cost less stamina, by a share of the base
// attack stamina.
internal static class AxeMasteryEffect
{
    private static float _staminaPct;

    public static void Register()
    {
        Core.SE_TalentPassives.RegisterSync(cache =>
            _staminaPct = Math.Max(0f, -cache.GetFloat("berserker_axe_mastery_stamina_pct", 0f)));
        Core.SE_TalentPassives.RegisterStamina(OnStamina);
    }

    private static void OnStamina(Character character, float baseStaminaUse, ref float staminaUse)
    {
        if (_staminaPct <= 0f)
            return;

        var weapon = (character as Humanoid)?.GetCurrentWeapon();
        if (weapon?.m_shared?.m_itemType != ItemDrop.ItemData.ItemType.TwoHandedWeapon
            && weapon?.m_shared?.m_itemType != ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft)
            return;

        // Subtract a share of the base cost rather than scaling the accumulated use.
        staminaUse -= baseStaminaUse * _staminaPct;
    }
}
