using Core;
using Talents.Shared;

namespace Talents.Berserker.Effects;

// Melee and unarmed attacks cost less stamina, by a share of the base attack stamina.
internal static class MeleeStaminaEffect
{
    private static float _reduction;

    public static void Register()
    {
        Core.SE_TalentPassives.RegisterSync(cache =>
            _reduction = -cache.GetFloat("melee_stamina_pct", 0f));
        Core.SE_TalentPassives.RegisterStamina(OnStamina);
    }

    private static void OnStamina(Character character, float baseStaminaUse, ref float staminaUse)
    {
        if (_reduction <= 0f)
            return;

        var skill = (character as Humanoid)?.GetCurrentWeapon()?.m_shared?.m_skillType;
        if (!PatchGuards.IsMeleeWeaponSkill(skill) &&
            skill != Skills.SkillType.Unarmed)
            return;

        // Subtract a share of the base cost, not a scale of the accumulated use.
        staminaUse -= baseStaminaUse * _reduction;
    }
}
