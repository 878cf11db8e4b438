using Core;
using Integration;
using Talents.Berserker.Patches;
using Talents.Shared;

namespace Talents.Berserker.Effects;

// Apex visual tell: a status effect with its own start and end VFX, shown while the
// local player has Apex and is below the health threshold. Added from the client's
// SetHealth observation in BerserkerForgedInPainPatch.
public class SE_BerserkerForgedInPain : SE_HealthBarStats
{
    public const string EffectName = "TT_Berserker_ForgedInPain";

    public static int Hash => EffectName.GetStableHashCode();

    public override void Setup(Character character)
    {
        m_name = "$tt_berserker_forged_in_pain_buff_name";
        m_tooltip = "";
        // With no ttl, removal depends on the checks in IsDone.
        m_ttl = 0f;
        m_icon = IconRegistry.Get("berserker.forged_in_pain");
        m_startEffects = StatusEffectVfx.StartEffects(
            "vfx_berserker_forged_in_pain");
        m_stopEffects = StatusEffectVfx.OneShot(
            "vfx_berserker_forged_in_pain_end");
        base.Setup(character);
    }

    // Drop the effect once health is back at or above the threshold, or Apex is gone.
    public override bool IsDone()
    {
        if (base.IsDone()) return true;
        // A non-player character, or a missing talent cache, ends the effect at once.
        if (m_character is not Player player) return true;

        var talent = TalentRuntimeService.GetCached(player);
        if (talent == null || !talent.Cache.HasFlag("berserker_apex")) return true;

        // Exactly 30% counts as recovered, which matches the strict below-threshold checks in the
        // patch.
        return player.GetHealthPercentage() >= BerserkerForgedInPainPatch.HpThreshold;
    }
}
