using Integration;
using UnityEngine;
using Core;

namespace Talents.Berserker.Effects;

/*
 * Overwhelm's heal proc: a flat heal plus a share of missing health, granted when a stagger starts.
 */
public class SE_BerserkerOverwhelmProc : SE_Stats {
    public const string EffectName = "TT_Berserker_Overwhelm_Proc";

    public static int Hash => EffectName.GetStableHashCode();

    public override bool CanAdd(Character character) {
        return character is Player player && player == Player.m_localPlayer && TalentRuntimeService.HasTalent(player, "berserker_overwhelm");
    }

    public override void Setup(Character character) {
        m_ttl = StatusEffectVfx.Duration("vfx_shared_health");
        m_startEffects = StatusEffectVfx.StartEffects("vfx_shared_health");
        m_healthUpFront = HealAmount(character);

        base.Setup(character);
    }

    /// <summary>
    /// Recomputes the heal and replays the start effects when the effect is refreshed by a new stagger.
    /// </summary>
    public override void ResetTime() {
        m_healthUpFront = HealAmount(m_character);

        base.ResetTime();
        // Replays the heal VFX on each refresh.
        TriggerStartEffects();
    }

    private static float HealAmount(Character character) {
        if (character is not Player player) return 0f;

        float missingHealth = player.GetMaxHealth() - player.GetHealth();
        float pct = TalentRuntimeService.GetValue(player, "berserker_overwhelm_heal_pct", 0f);
        // Example: 100 missing hp at pct 0.1 heals 5 + 10 = 15.
        return 5f + (missingHealth * pct);
    } 
}
