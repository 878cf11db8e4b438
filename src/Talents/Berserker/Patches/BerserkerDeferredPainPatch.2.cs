using Core;
using Talents.Berserker.Effects;
using UnityEngine;

namespace Talents.Berserker.Patches;

/// <summary>
/// Defers a percentage of incoming player damage to a drain pool instead of taking it immediately.
/// </summary>
public static class BerserkerDeferredPainPatch {
    private static readonly int EffectHash = "TT_Berserker_DeferredPain".GetStableHashCode();

    /// <summary>
    /// Runs before the hit is applied. It moves pct of the damage into the deferred-pain pool,
    /// which later pays it back over time.
    /// </summary>
    public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit) {
        if (SE_BerserkerDeferredPain.IsDraining) return; // skip drain-tick re-entry.
        if (instance != Player.m_localPlayer) return;
        if (hit == null) return;

        TalentRuntime? runtime = Core.TalentRuntimeService.GetCached((Player)instance);
        if (runtime == null) return;
        float pct = runtime.Cache.GetFloat("berserker_deferred_pain_pct", 0f);
        if (pct <= 0f) return;

        float totalDamage = hit.m_damage.GetTotalDamage();
        if (totalDamage <= 0f) return;

        float deferred = totalDamage * pct;
        // Example: a 100 damage hit with pct 0.4 leaves 60 taken now and puts 40 into the pool.
        float reduction = 1f - pct; // (1 - pct) of the hit is taken now; the rest is added to the drain pool below.
        hit.m_damage.Modify(reduction);

        SEMan seMan = instance.GetSEMan();
        SE_BerserkerDeferredPain? effect = seMan.GetStatusEffect(EffectHash) as SE_BerserkerDeferredPain;
        // AddStatusEffect is followed by a second lookup because the caller needs the effect
        // instance to feed the pool.
        if (effect == null) {
            seMan.AddStatusEffect(EffectHash);
            effect = seMan.GetStatusEffect(EffectHash) as SE_BerserkerDeferredPain;
        }
        effect?.AddDamage(deferred);
    }
}
