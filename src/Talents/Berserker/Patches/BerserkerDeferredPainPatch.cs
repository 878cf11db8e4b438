using Core;
using M2Core.UI;
using Talents.Berserker.Effects;

namespace Talents.Berserker.Patches;

// Deferred Pain: a fraction of the damage the local player takes is moved into a pool
// that drains back as damage over time. The drain's own hits skip this gate.
public static class BerserkerDeferredPainPatch
{
    private static readonly int EffectHash = SE_BerserkerDeferredPain.EffectName.GetStableHashCode();

    public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit)
    {
        // Drain hits from the pool arrive while this flag is set. Skipping them keeps the pool
        // from refilling with its own damage.
        if (SE_BerserkerDeferredPain.IsDraining)
            return;

        if (instance != Player.m_localPlayer)
            return;

        if (hit == null)
            return;

        var talent = TalentRuntimeService.GetCached((Player)instance);
        if (talent == null)
            return;

        var pct = talent.Cache.GetFloat("berserker_deferred_pain_pct", 0f);
        if (pct <= 0f)
            return;

        var damage = hit.m_damage.GetTotalDamage();
        if (damage <= 0f)
            return;

        var seman = instance.GetSEMan();
        // The effect is created on the first deferred hit and then read back to get the live
        // instance.
        if (seman.GetStatusEffect(EffectHash) is not SE_BerserkerDeferredPain effect)
        {
            seman.AddStatusEffect(EffectHash);
            effect = seman.GetStatusEffect(EffectHash) as SE_BerserkerDeferredPain;
        }

        if (effect == null)
            return;

        var added = effect.AddDamage(damage * pct);
        if (added <= 0f)
            return;

        // Scales the hit by what the pool actually accepted. 100 damage at pct 0.4 gives a factor
        // of 0.6; a nearly full pool taking only 10 gives 0.9.
        hit.m_damage.Modify(1f - added / damage);
    }
}
