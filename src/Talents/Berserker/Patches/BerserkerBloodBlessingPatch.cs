using Core;

namespace Talents.Berserker.Patches;

// Blood Blessing: heals received by the local player also restore stamina in
// proportion to the amount healed.
public static class BerserkerBloodBlessingPatch
{
    public static void OnCharacterHealPostfix(Character instance, float hp)
    {
        if (instance is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        if (hp <= 0f)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_blood_blessing"))
            return;

        // Stamina is a fixed share of the heal. A 40 HP heal at 0.25 restores 10 stamina.
        var stamina = hp * talent.Cache.GetFloat("berserker_blood_blessing_stamina_pct", 0f);
        if (stamina <= 0f)
            return;

        player.AddStamina(stamina);
    }
}
