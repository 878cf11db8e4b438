using Core;
using System;
using Talents.Shared;

namespace Talents.Berserker.Patches;

// Savage (N3, savage): a melee hit by the local player on a non-player is captured
// in the Prefix. Once Character.Damage has run, the Postfix rolls the proc chance
// and sends an extra hit that carries a fraction of the captured damage.
public static class BerserkerSavagePatch
{
    /// <summary>
    /// Carries the proc from the Prefix to the Postfix of the same Damage call. The field is
    /// static, so only one proc can be pending at a time.
    /// </summary>
    private static HitData _pendingProc;

    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        // Cleared first so a hit that fails a check never fires a proc left over from an earlier
        // hit.
        _pendingProc = null;

        if (instance.IsPlayer())
            return;

        // Melee only.
        if (hit.m_ranged)
            return;

        if (hit.GetAttacker() is not Player player)
            return;

        if (player != Player.m_localPlayer)
            return;

        var talent = TalentRuntimeService.Get(player);
        if (!talent.Cache.HasFlag("berserker_savage"))
            return;

        // The proc has no push and no stagger; only its damage matters.
        var proc = new HitData();
        proc.m_damage = hit.m_damage;
        proc.m_skill = hit.m_skill;
        proc.m_hitType = HitData.HitType.PlayerHit;
        proc.m_pushForce = 0f;
        proc.m_staggerMultiplier = 0f;
        proc.m_dir = hit.m_dir;
        proc.m_point = hit.m_point;
        proc.SetAttacker(player);
        _pendingProc = proc;
    }

    public static void OnCharacterDamagePostfix(Character instance)
    {
        if (_pendingProc == null)
            return;

        if (_pendingProc.GetAttacker() is not Player player)
            return;

        var proc = _pendingProc;
        // Cleared before sending, so any Damage call triggered by the send starts with an empty
        // slot.
        _pendingProc = null;

        var talent = TalentRuntimeService.Get(player);
        var dmgPct = talent.Cache.GetFloat("berserker_savage_dmg_pct", 0f);
        if (dmgPct <= 0f)
            return;

        var chance = talent.Cache.GetFloat("berserker_savage_proc_chance_pct", 0f);
        // The chance is a 0-to-1 fraction. 0.15 procs on about 15% of hits.
        if (UnityEngine.Random.value > chance)
            return;

        // A dmgPct of 0.3 scales the copied damage to 30% of the captured hit.
        proc.ApplyModifier(dmgPct);
        ProcHits.Send(instance, proc);
    }
}
