/*
 * Tracks health spent on summoning to refund it, and heals a killer's summons. NoteCostPatch
 * stores what the local player paid for a summoning attack; TakePaid splits it per creature, and
 * Tag writes that share and the payer's id onto a creature's ZDO. On that creature's death its
 * owner gives the payer SE_CultistBloodReturn with the share, unless a player hit it first. When
 * an enemy dies, the killer's synced mend percent gives each summon following them within
 * MendRadius SE_CultistBloodMend.
 */
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects;

// Blood Pact mirrored onto the summon's ZDO, which goes where the instance doesn't: the client
// that dies is mostly not the host that spellcast it.
internal static class BloodPactEffect
{
	internal const float MendRadius = 30f;
	private const float PaidWindow = 5f;
	private static readonly int RefundKey = "tt_cultist_blood_refund".GetStableHashCode();
	private static readonly int PayerKey = "tt_cultist_blood_payer".GetStableHashCode();
	private static readonly int MendKey = "cultist_blood_pact_heal_pct".GetStableHashCode();

	public static void Register() => Core.ZdoSyncService.RegisterFloat("cultist_blood_pact_heal_pct");

	/// <summary>
	/// Example: a talent value of 0.25 gives a factor of 1.25.
	/// </summary>
	internal static float CostFactor(Player player) => 1f + Core.TalentRuntimeService.GetValue(player, "cultist_blood_pact_cost_pct");

	// notes the health the local player paid for a summoning spell
	[HarmonyPatch(typeof(Attack), nameof(Attack.GetAttackHealth))]
	private static class NoteCostPatch
	{
		/// <summary>
		/// Runs last among postfixes, so __result includes the other changes to the cost.
		/// </summary>
		[HarmonyPriority(Priority.Last)]
		private static void Postfix(Attack __instance, float __result)
		{
			if (__result <= 0f || __instance.m_character is not Player player || player != Player.m_localPlayer)
				return;
			if (Core.TalentRuntimeService.GetValue(player, "cultist_blood_pact_cost_pct") <= 0f)
				return;
			if (SummonSpawns.SummonOf(__instance) == null)
				return;
			// keeps the caster standing on what the pact asked for
			_paid = Mathf.Min(player.GetHealth() - 1f, __result);
			_paidUntil = Time.time + PaidWindow;
		}
	}

	internal static float TakePaid(int creatures)
	{
		// Zero outside PaidWindow; example: 19 paid over 2 creatures gives 9.5 each. The store is
		// emptied on every read, so only one call gets it.
		float each = _paid > 0f && Time.time <= _paidUntil ? _paid / creatures : 0f;
		_paid = 0f;
		return each;
	}

	private static float _paid;
	private static float _paidUntil;

	internal static bool HasRefund(ZDO zdo) => zdo.GetFloat(RefundKey) > 0f;

	internal static void Tag(Player payer, ZDO zdo, float refund)
	{
		// A zero share writes no tag and no payer.
		if (refund <= 0f)
			return;
		zdo.Set(RefundKey, refund);
		zdo.Set(PayerKey, payer.GetPlayerID());
	}

	// a tamed creature hit by a player loses its refund
	public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit)
	{
		if (instance.IsPlayer() || !instance.IsTamed() || hit.m_attacker.IsNone())
			return;
		ZNetView nview = instance.m_nview;
		// Only the creature's owner changes its ZDO.
		if (nview == null || !nview.IsValid() || !nview.IsOwner())
			return;
		ZDO zdo = nview.GetZDO();
		if (zdo.GetFloat(RefundKey) <= 0f || hit.GetAttacker() is not Player)
			return;
		// Cleared, so its death refunds nothing.
		Core.ZdoValues.ClearFloat(zdo, RefundKey);
	}

	public static void OnCharacterOnDeathPrefix(Character dying, HitData lastHit)
	{
		ZNetView nview = dying.m_nview;
		if (nview == null || !nview.IsValid() || !nview.IsOwner() || dying.IsPlayer())
			return;
		ZDO zdo = nview.GetZDO();
		// Refund does nothing without a tag; mending happens only for enemies.
		Refund(zdo);
		if (Shared.KillCredit.IsEnemy(dying))
			Mend(dying, lastHit);
	}

	// gives the payer back what the dying summon cost
	private static void Refund(ZDO zdo)
	{
		float portion = zdo.GetFloat(RefundKey);
		if (portion <= 0f)
			return;
		long payerId = zdo.GetLong(PayerKey);
		// A payer not among loaded players gets nothing.
		foreach (Player player in Player.GetAllPlayers())
			if (player.GetPlayerID() == payerId)
			{
				player.GetSEMan().AddStatusEffect(SE_CultistBloodReturn.Hash, true, 0, portion);
				break;
			}
	}

	private static void Mend(Character dying, HitData lastHit)
	{
		if (!Shared.KillCredit.TryKiller(dying, lastHit, out Player killer, out ZDO zdo))
			return;
		// Read from the killer's ZDO, the value Register makes synced.
		float percent = zdo.GetFloat(MendKey);
		if (percent <= 0f)
			return;
		Vector3 at = killer.transform.position;
		foreach (Character one in Character.GetAllCharacters())
		{
			if (one.IsDead() || !Shared.Followers.Follows(one, killer) || !SummonSpawns.IsSummon(one))
				continue;
			if (Vector3.Distance(one.transform.position, at) > MendRadius)
				continue;
			one.GetSEMan().AddStatusEffect(SE_CultistBloodMend.Hash, true, 0, percent);
		}
	}
}
