using Core;
using Talents.Warrior.Effects;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Revenge: after taking a hit, boost your next hit on a creature by a % of the damage taken.
public static class WarriorRevengePatch
{
	private static readonly int ReadyHash = SE_WarriorRevengeReady.Hash;

	public const float RevengeWindow = 2.5f;

	/// <summary>
	/// Only the latest hit is kept; a second hit before payout replaces the first amount and does
	/// not add to it.
	/// </summary>
	private static float _receivedDamage;

	public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit)
	{
		// Local player only.
		if (instance != Player.m_localPlayer) return;
		var runtime = TalentRuntimeService.GetCached(instance as Player);
		if (runtime == null || !runtime.Cache.HasFlag("warrior_revenge")) return;

		var dmg = hit.m_damage.GetTotalDamage();
		if (dmg <= 0f) return;

		_receivedDamage = dmg;
		// Re-adding with a reset restarts the 2.5 s window on every damaging hit.
		instance.GetSEMan().AddStatusEffect(ReadyHash, true);
	}

	public static void OnCharacterDamagePrefix(Character instance, HitData hit)
	{
		// Only the local player's own attack on a creature consumes the bonus.
		var player = Player.m_localPlayer;

		if (player == null || !player.GetSEMan().HaveStatusEffect(ReadyHash)) return;

		if (hit.GetAttacker() != player) return; // only our own attacks consume the buff

		// Hits on other players leave the bonus pending.
		if (instance.IsPlayer()) return;

		var runtime = TalentRuntimeService.Get(player);
		if (!runtime.Cache.HasFlag("warrior_revenge")) return;

		var damagePercentage = runtime.Cache.GetFloat("warrior_revenge_dmg_pct", 0);
		if (damagePercentage <= 0f) return;

		// Added as blunt damage. Worked example: 40 taken × 0.5 adds 20 blunt.
		hit.m_damage.m_blunt += _receivedDamage * damagePercentage;
		_receivedDamage = 0f;
		player.GetSEMan().RemoveStatusEffect(ReadyHash, true);
	}
}
