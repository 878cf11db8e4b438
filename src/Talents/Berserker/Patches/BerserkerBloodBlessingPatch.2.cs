/*
 * After the local player is healed, adds stamina equal to the healed amount times the talent
 * percentage. For example, a 20 HP heal at 0.5 gives 10 stamina.
 */
using Core;

namespace Talents.Berserker.Patches;

public static class BerserkerBloodBlessingPatch {
    public static void OnCharacterHealPostfix(Character instance, float hp) {
        if (instance is not Player player) return;
        if (player != Player.m_localPlayer) return;
        if (hp <= 0f) return;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player) ;
        if (!runtime.Cache.HasFlag("berserker_blood_blessing")) return;

        float pct = runtime.Cache.GetFloat("berserker_blood_blessing_stamina_pct", 0f);

        float gain = hp * pct;
        if (gain <= 0f) return;

        player.AddStamina(gain);
    }
}
