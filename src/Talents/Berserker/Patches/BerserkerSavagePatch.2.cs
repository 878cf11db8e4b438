using Core;
using UnityEngine;

namespace Talents.Berserker.Patches;

public static class BerserkerSavagePatch {
    /// <summary>True only while the proc hit is being applied; guards against re-entry.</summary>
    public static bool IsSavageProc;

    private static HitData? _pendingProc;

    /// <summary>
    ///     Captures a copy of the hit as a pending proc before vanilla applies the hit.
    /// </summary>
    public static void OnCharacterDamagePrefix(Character instance, HitData hit) {
        // Cleared first so that a stale proc from an earlier hit that exited early can never fire
        // on this one.
        _pendingProc = null;

        if (IsSavageProc) return; // proc hit re-entering Damage.
        if (instance.IsPlayer()) return; // PvP untouched.
        if (hit.m_ranged) return; // melee only.
        if (hit.GetAttacker() is not Player player) return;
        if (player != Player.m_localPlayer) return;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        if (!runtime.Cache.HasFlag("berserker_savage")) return; // purchased.

        // The clone carries the original damage but no push and no stagger, so the proc hit adds
        // neither knockback nor stagger.
        HitData clone = new();
        clone.m_damage = hit.m_damage;
        clone.m_skill = hit.m_skill;
        clone.m_hitType = HitData.HitType.PlayerHit;
        clone.m_pushForce = 0f;
        clone.m_staggerMultiplier = 0f;
        clone.m_dir = hit.m_dir;
        clone.m_point = hit.m_point;
        clone.SetAttacker(player);

        _pendingProc = clone;
    }

    public static void OnCharacterDamagePostfix(Character instance) {
        if (_pendingProc == null) return;
        if (_pendingProc.GetAttacker() is not Player player) return;

        HitData pending = _pendingProc;
        _pendingProc = null;

        TalentRuntime runtime = Core.TalentRuntimeService.Get(player);
        float extraPct = runtime.Cache.GetFloat("berserker_savage_dmg_pct", 0f);
        if (extraPct <= 0f) return;

        float procChance = runtime.Cache.GetFloat("berserker_savage_proc_chance_pct", 0f);
        // Random.value is in [0,1], so procChance is read as a 0–1 fraction.
        if (Random.value > procChance) return; // didn't proc this swing.

        // The multiplier is extraPct itself, not 1 + extraPct. Example: 0.5 makes the proc deal
        // half of the captured damage.
        pending.ApplyModifier(extraPct);

        // The flag makes the nested Damage call skip the prefix capture, which prevents an endless
        // proc chain.
        IsSavageProc = true;
        try {
            instance.Damage(pending);
        } finally {
            IsSavageProc = false;
        }
    }
}
