using Core;
using Integration;
using UnityEngine;

namespace Talents.Berserker.Effects;

// Status effect for the Overwhelm heal: heals a share of the player's missing health
// up front and plays the shared health VFX.
public class SE_BerserkerOverwhelmProc : SE_Stats
{
    public const string EffectName = "TT_Berserker_Overwhelm_Proc";
    public static int Hash => EffectName.GetStableHashCode();

    public override bool CanAdd(Character character)
    {
        return character is Player player
               && player == Player.m_localPlayer
               && TalentRuntimeService.HasTalent(player, "berserker_overwhelm");
    }

    public override void Setup(Character character)
    {
        // The effect lasts as long as the shared health VFX.
        m_ttl = StatusEffectVfx.Duration("vfx_shared_health");
        m_startEffects = StatusEffectVfx.StartEffects(
            "vfx_shared_health");
        m_healthUpFront = HealAmount(character);
        base.Setup(character);
    }

    // A re-application refreshes the heal and replays the start effects.
    public override void ResetTime()
    {
        // Missing health may have changed since the last proc, so the heal is recomputed before
        // the refresh.
        m_healthUpFront = HealAmount(m_character);
        base.ResetTime();
        TriggerStartEffects();
    }

    private static float HealAmount(Character character)
    {
        if (character is not Player player) return 0f;
        var missing = player.GetMaxHealth() - player.GetHealth();
        var pct = TalentRuntimeService.GetValue(player, "berserker_overwhelm_heal_pct", 0f);
        // With 200 max health, 80 current health and pct 0.25, the heal is 30.
        return missing * pct;
    }
}
