using HarmonyLib;
using Core;
using UnityEngine;
using Talents.Shared;

namespace Talents.Hunter;

// Flat-bonus counter paired with Quickshot. Every 4th hit on the same
// target with a bow or crossbow adds the Quickshot damage value as a hit
// bonus.
public static class HunterQuickshotSeriesPatch
{
    // Same-shot-volley tolerance. A volley can damage the target several
    // times in a few milliseconds; without this guard those hits would all
    // count as separate Quickshot hits and fill the 4-hit counter in a
    // single shot. 200 ms separates one volley from deliberate shots.
    private const float SameShotWindow = 0.2f;

    private static Character _target;
    private static int _count;
    /// <summary>
    /// Time of the last counted hit. Volley hits that are skipped do not update it.
    /// </summary>
    private static float _lastCount;

    public const int ShotsPerProc = 4;
    public const float Timeout = 10f;

    // Registered manually as a damage prefix so the series counter runs
    // on every Character hit.
    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (hit.GetAttacker() is not Player player || player != Player.m_localPlayer) return;
        if (instance == null || instance.IsPlayer()) return;
        if (!IsRanged(hit.m_skill)) return;

        // Same-shot tolerance runs BEFORE the talent gate.
        if (instance == _target && Time.time - _lastCount < SameShotWindow) return;

        var runtime = TalentRuntimeService.Get(player);
        if (runtime == null || !runtime.Cache.HasFlag("quickshot")) return;

        // Per-target counter: switching to a second target resets rather
        // than carrying the old tally, so the series means "4 hits on the
        // SAME target". _lastCount doubles as last-hit timestamp so a gap
        // longer than Timeout restarts the series on the same target too.
        if (instance != _target || Time.time - _lastCount > Timeout) _count = 0;
        _target = instance;
        _lastCount = Time.time;

        _count++;
        if (_count < ShotsPerProc) return;

        // Reset before the bonus check, so a series with a zero bonus is still used up.
        _count = 0;

        float bonus = runtime.Cache.GetFloat("hunter_quickshot_damage_pct", 0f);
        if (bonus <= 0f) return;

        // A bonus of 0.5 adds half a hit and displays as 150%.
        DamagePot.AddHitBonus(bonus);
        Talents.Shared.DamageTextHelper.ShowBonusPercent(
            hit.m_point != Vector3.zero ? hit.m_point : instance.GetCenterPoint(),
            1f + bonus);
    }

    private static bool IsRanged(Skills.SkillType skill) =>
        skill == Skills.SkillType.Bows
        || skill == Skills.SkillType.Crossbows;
}
