/*
 * OnStrike, called at the end of a blink, opens a Window-second span in milliseconds and fires a
 * nova in the staff's element. On the dying enemy's owner, a kill by a player whose ZDO carries
 * the talent flag is sent by RPC to that player, and only the local player's handler acts on it. A
 * kill stamped inside the span frees the ward, removes the cooldown and closes the span, so one
 * kill per strike counts.
 */
using System.Collections.Generic;
using HarmonyLib;
using Talents.Cultist.Patches;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects;

// on arrival a nova in the staff's element; a kill within the window frees the blink again
internal static class ChainBlinkEffect
{
	internal const float Window = 3f;
	internal const float NovaRadius = 4f;
	internal const float NovaEitrCost = 30f;
	private const float NovaDamageEitr = 15f;
	private const float EitrSkillCut = 0.33f;
	private const float NovaPushForce = 20f;
	private const string KillRpc = "TT_CultistChainKill";
	private static readonly List<Character> Nearby = new();
	private static long _windowFrom;
	private static long _windowTo;

	public static void Register()
	{
		Core.ZdoSyncService.RegisterFlag("cultist_chain_blink");
		Core.PlayerRpcRegistry.Register(RegisterRpc);
	}

	private static void RegisterRpc(Player player)
	{
		if (player.m_nview == null)
			return;
		player.m_nview.Register<long>(KillRpc, (_, killedAt) =>
		{
			if (player == Player.m_localPlayer)
				OnKill(player, killedAt);
		});
	}

	private static bool Has(Player player) => Core.TalentRuntimeService.HasTalent(player, "cultist_chain_blink");

	/// <summary>
	/// Example: 30 eitr at skill factor 0.5 gives 30 − 30 × 0.33 × 0.5 = 25.05 before
	/// CultistSpellEitrCostPatch.Cut.
	/// </summary>
	private static float AfterCuts(Player player, float eitr) => CultistSpellEitrCostPatch.Cut(player, eitr - eitr * EitrSkillCut * player.GetSkillFactor(Skills.SkillType.ElementalMagic));

	internal static void OnStrike(Player player, string element)
	{
		if (!Has(player))
			return;
		_windowFrom = ElementalHits.NowMs();
		// Opened before the nova, so kills count even when the nova does not fire.
		_windowTo = _windowFrom + ElementalHits.Ms(Window);
		Nova(player, element);
	}

	private static void Nova(Player player, string element)
	{
		float cost = AfterCuts(player, NovaEitrCost);
		// No nova without an elemental staff or enough eitr.
		if (!BlinkEffect.StaffDamagePerEitr(player, out HitData.DamageTypes perEitr) || !player.TryUseEitr(cost))
			return;
		player.UseEitr(cost);
		Vector3 at = player.transform.position;
		Integration.StatusEffectVfx.PlayOneShot(Integration.StatusEffectVfx.CultistBlink(element, "nova"), at, player.transform.rotation, Integration.SoundVariants.Blink(element, "nova"));
		HitData hit = new()
		{
			m_damage = perEitr,
			m_hitType = HitData.HitType.PlayerHit,
			m_skill = Skills.SkillType.ElementalMagic,
			m_ranged = true,
			m_pushForce = NovaPushForce,
			m_blockable = false,
			m_dodgeable = false
		};
		// Damage is the staff's damage per eitr times the cut nova eitr, the talent percent and a
		// random skill factor.
		hit.m_damage.Modify(AfterCuts(player, NovaDamageEitr) * Core.TalentRuntimeService.GetValue(player, "cultist_chain_blink_nova_pct") * player.GetRandomSkillFactor(Skills.SkillType.ElementalMagic));
		hit.SetAttacker(player);
		// Status-effect modifiers are applied once, before each target gets its own clone.
		player.GetSEMan().ModifyAttack(Skills.SkillType.ElementalMagic, ref hit);
		bool landed = false;
		foreach (Character one in ElementalHits.EnemiesAround(at, NovaRadius, player, Nearby))
		{
			HitData own = hit.Clone();
			DamagePot.CopyAttack(hit, own);
			own.m_point = one.GetCenterPoint();
			own.m_dir = (one.transform.position - at).normalized;
			one.Damage(own);
			landed = true;
		}
		Nearby.Clear();
		// Skill rises once per nova that hit anything.
		if (landed)
			player.RaiseSkill(Skills.SkillType.ElementalMagic);
	}

	// on the dying enemy's owner: tells a killer with the talent about the kill
	public static void OnCharacterOnDeathPrefix(Character dying, HitData lastHit)
	{
		ZNetView nview = dying.m_nview;
		if (nview == null || !nview.IsValid() || !nview.IsOwner() || !Shared.KillCredit.IsEnemy(dying))
			return;
		// The flag comes from the killer's ZDO, registered for sync in Register.
		if (!Shared.KillCredit.TryKiller(dying, lastHit, out Player player, out ZDO zdo) || !zdo.GetBool("cultist_chain_blink"))
			return;
		player.m_nview.InvokeRPC(KillRpc, ElementalHits.NowMs());
	}

	private static void OnKill(Player player, long killedAt)
	{
		if (killedAt < _windowFrom || killedAt > _windowTo || !Has(player))
			return;
		// Closing the span stops a second kill from counting again.
		_windowTo = 0L;
		SE_CultistBlinkWard.Free(player);
		player.GetSEMan().RemoveStatusEffect(SE_CultistBlinkCooldown.Hash, true);
	}
}
