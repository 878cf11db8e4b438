/*
 * Trims bow stamina cost: a sync callback caches the negated talent value, and a stamina hook
 * subtracts that fraction of the base use while a bow is held.
 */
using Core;
using UnityEngine;

namespace Talents.Hunter.Effects;

internal static class BowDrawStaminaEffect
{
    private static float _reduction;

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache =>
        {
            _reduction = -cache.GetFloat("bow_draw_stamina_pct", 0f);
        });

        SE_TalentPassives.RegisterStamina(OnStamina);
    }

    private static void OnStamina(Character character, float baseStaminaUse, ref float staminaUse)
    {
        if (_reduction <= 0f) return;

        var weapon = (character as Humanoid)?.GetCurrentWeapon();
        if (weapon?.m_shared?.m_skillType != Skills.SkillType.Bows) return;

        // A stored value of -0.25 with a base use of 8 lowers the use by 2.
        staminaUse -= baseStaminaUse * _reduction;
    }
}
