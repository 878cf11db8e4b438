/*
 * Lets the player flip an explosive-shot switch with a key while holding a bow or crossbow. The
 * talent flag comes from the sync cache, and Enabled reports true only when both the flag and the
 * switch are set.
 */
using Core;
using Integration;
using Talents.Shared;

namespace Talents.Hunter.Effects;

internal static class ExplosiveShotToggleEffect
{
    private static bool _talentActive;

    public static bool Enabled => _talentActive && _enabled;

    public static void Register()
    {
        SE_TalentPassives.RegisterSync(cache =>
        {
            _talentActive = cache.HasFlag("hunter_explosive_shot");
        });
    }

    private static bool _enabled;

    public static void OnPlayerUpdatePostfix(Player instance)
    {
        if (!_talentActive) return;
        var skill = instance.GetCurrentWeapon()?.m_shared?.m_skillType;
        if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows) return;
        if (!PatchGuards.TalentKeyDown(instance, KeyBindings.HunterExplosiveShotToggle)) return;

        // Each accepted key press flips the switch and shows the matching centre message.
        _enabled = !_enabled;
        instance.Message(MessageHud.MessageType.Center,
            _enabled ? "$tt_hunter_explosive_shot_on" : "$tt_hunter_explosive_shot_off");
    }
}
