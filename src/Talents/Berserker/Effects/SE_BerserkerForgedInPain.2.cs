using Integration;
using Core;
using Talents.Berserker.Patches;

namespace Talents.Berserker.Effects;

/*
 * Forged in Pain: visual buff shown while the apex talent is owned and health is below the threshold.
 */
public class SE_BerserkerForgedInPain : StatusEffect {
    public const string EffectName = "TT_Berserker_ForgedInPain";

    public static int Hash => EffectName.GetStableHashCode();

    public override void Setup(Character character) {
        m_name = "$tt_berserker_forged_in_pain_buff_name";
        m_tooltip = "";
        // A zero TTL means no timeout; the effect lasts until IsDone returns true.
        m_ttl = 0f; // Persistent until IsDone ends it.
        m_icon = IconRegistry.Get("berserker.forged_in_pain");

        m_startEffects = StatusEffectVfx.StartEffects("vfx_berserker_forged_in_pain");
        m_stopEffects = StatusEffectVfx.OneShot("vfx_berserker_forged_in_pain_end");

        base.Setup(character);
        HealthBarStatusEffects.SyncActive(character, Hash, true);
    }

    public override bool IsDone() {
        if (base.IsDone()) return true;

        // Self-expire if the character ends up no longer qualifying.
        if (m_character is not Player player) return true;
        TalentRuntime? runtime = TalentRuntimeService.GetCached(player);
        if (runtime == null || !runtime.Cache.HasFlag("berserker_apex")) return true;
        // Uses the same threshold as the patches, so the buff ends exactly when the damage
        // reduction and stagger immunity stop.
        return player.GetHealthPercentage() >= BerserkerForgedInPainPatch.HpThreshold; // regained ≥30% HP by any path.
    }

    public override void Stop() {
        // Clears the health-bar marker that Setup turned on.
        HealthBarStatusEffects.SyncActive(m_character, Hash, false);
        base.Stop();
    }
}
