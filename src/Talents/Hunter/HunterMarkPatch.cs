using HarmonyLib;
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter;

// Hunter's Mark. A bow or crossbow hit from a player whose ZDO carries
// the mark flag tags a non-player target with a status effect carrying the
// payoff stamina. Any weapon-skill hit by the local player on a tagged
// target then grants a stamina refund, gated by a 0.5 s lockout so a burst
// of hits pays once.
public static class HunterMarkPatch
{
    // Registers the flag and value the mark reads off the attacker's ZDO.
    public static void Register()
    {
        ZdoSyncService.RegisterFlag("hunter_hunters_mark");
        ZdoSyncService.RegisterFloat("hunter_hunters_mark_stamina");
    }

    // For every bow or crossbow hit by a player on a non-player Character,
    // reads the attacker's hunters-mark flag off its ZDO; when set, tags
    // the target with the Hunter's Mark status effect carrying the payoff
    // stamina.
    //
    // Guard on an existing tag with > 5 s remaining so a second arrow does
    // not reset the timer; it only refreshes once less than 5 s are left.
    public static void OnSEManDamagedPostfix(SEMan __instance, HitData hit, Character attacker)
    {
        var target = __instance.m_character;
        // Applies to hits from any player, not only the local one, and only on non-player targets.
        if (attacker is not Player || target == null || target.IsPlayer()) return;
        if (hit.m_skill != Skills.SkillType.Bows && hit.m_skill != Skills.SkillType.Crossbows) return;

        // The mark flag is read from the attacker's ZDO, so a remote archer's talent counts too.
        var zdo = ZDOMan.instance.GetZDO(hit.m_attacker);
        if (zdo == null || !zdo.GetBool("hunter_hunters_mark", false)) return;

        var existing = __instance.GetStatusEffect(Effects.SE_HunterMarked.Hash);
        if (existing != null && existing.GetRemaningTime() > 5f) return;

        // The attacker's stamina value rides along as the effect's fourth argument.
        __instance.AddStatusEffect(Effects.SE_HunterMarked.Hash, true, 0,
            zdo.GetFloat("hunter_hunters_mark_stamina", 0f));
    }

    // Damage prefix. Order of guards: local attacker -> non-player target
    // -> weapon skill -> lockout -> ZDO mark -> expiry -> payoff amount.
    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (hit.GetAttacker() is not Player player || player != Player.m_localPlayer) return;
        if (instance == null || instance.IsPlayer()) return;
        if (!PatchGuards.IsWeaponSkill(hit.m_skill)) return;
        // The lockout is checked before any ZDO reads, so hits during the 0.5 s window cost almost
        // nothing.
        if (Time.time < _nextPayoff) return;

        // The mark is read off the target's ZDO.
        var nview = instance.m_nview;
        if (nview == null || !nview.IsValid()) return;
        var z = nview.GetZDO();
        if (z == null || !z.GetBool(MarkKey, false)) return;

        // Expiry: if the mark is already past its window, skip the payoff.
        var remaining = HealthBarStatusEffects.RemainingSeconds(z, ExpiryKey);
        // A missing expiry still allows the payoff. Only a known remaining time of zero or less
        // blocks it.
        if (remaining.HasValue && remaining.Value <= 0f) return;

        float amount = z.GetFloat(VisualKey, 0f);
        // A zero or absent amount pays nothing and does not start the lockout.
        if (amount <= 0f) return;

        // The lockout starts only on a payout. A payout at 10.0 s allows the next one no earlier
        // than 10.5 s.
        _nextPayoff = Time.time + PayoffGate;
        player.GetSEMan().AddStatusEffect(Effects.SE_HunterMarkStamina.Hash, true, 0, amount);
    }

    // 0.5 s lockout between payoff refunds so a burst of hits still pays
    // once.
    public const float PayoffGate = 0.5f;
    /// <summary>
    /// One static gate is shared by every target, so hits on different marked targets also wait 0.5
    /// s.
    /// </summary>
    private static float _nextPayoff;
    // ZDO keys for the mark's activation state and expiry time, shared with
    // the health bar integration.
    private static readonly string MarkKey = HealthBarStatusEffects.ZdoKey(Effects.SE_HunterMarked.Hash);
    private static readonly string ExpiryKey = HealthBarStatusEffects.ExpiryZdoKey(Effects.SE_HunterMarked.Hash);
    // ZDO key of the payoff stamina amount on the marked target.
    private static readonly string VisualKey = "tt_hunter_mark_stamina";
}
