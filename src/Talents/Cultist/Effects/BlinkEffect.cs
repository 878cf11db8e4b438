/*
 * Runs one blink at a time, held in static fields. OnPlayerUpdatePrefix starts it when the talent
 * key goes down while blocking, and Begin pays dodge stamina and enters Raising. From then on the
 * UpdateDodge patch runs Tick in place of the game's dodge update. Tick moves through Raising,
 * Gone (path found, visuals hidden), Landing (shown again, invulnerable no more) and Strike (ward
 * and chain nova), and aborts once MaxDuration passes. Because the state is static, only the
 * player in _blinker counts as blinking, and the other patches zero root motion and all control
 * input for that player only.
 */
using System.Collections.Generic;
using HarmonyLib;
using Talents.Cultist.Patches;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects;

internal static class BlinkEffect
{
	/// <summary>
	/// Reach at zero skill; ReachAt adds DistanceSkillBonus per unit of skill factor, so a factor
	/// of 0.5 gives 5 × (1 + 0.5) = 7.5.
	/// </summary>
	internal const float BaseDistance = 5f;
	internal const float DistanceSkillBonus = 1f;
	/// <summary>
	/// Measured from _start, like RaiseTime: vanish at 0.88 s, travel runs from 0.93 s to 1.18 s,
	/// and the strike comes at 1.23 s.
	/// </summary>
	private const float GroundContactTime = 1.23f;
	/// <summary>
	/// Keeps travel progress negative for this long after vanishing, so Travel leaves the player in
	/// place at first.
	/// </summary>
	private const float ArriveLead = 0.05f;
	internal const float WardDuration = 3f;
	private const float MoveDelay = 0.05f;
	private const float TransitTime = 0.25f;
	/// <summary>
	/// Both the wait before vanishing and the span over which holding the key grows the distance
	/// from BaseDistance to full reach.
	/// </summary>
	internal const float RaiseTime = 0.8800001f;
	/// <summary>
	/// Cap from _start after which Tick aborts with no strike.
	/// </summary>
	private const float MaxDuration = 4f;
	private const float DodgeNoise = 5f;
	private const string StrikeAnimation = "staff_shield";
	private static Phase _phase;
	private static Player _blinker;
	private static float _start;
	/// <summary>
	/// Time the key was released while raising; positive infinity while it is still held.
	/// </summary>
	private static float _goneAt;
	private static float _heldUntil;
	private static Vector3 _direction;
	private static Element _element;
	/// <summary>
	/// Reused path list, filled by BlinkPath.Find at vanish and read by Travel.
	/// </summary>
	private static readonly List<Vector3> Way = new();

	private static bool CanBlink(Player player) => Core.TalentRuntimeService.HasTalent(player, "cultist_blink");

	private static bool Blinking(Character character) => _phase != Phase.None && character == _blinker;

	/// <summary>
	/// Refused while this player is already blinking, in the air, dead, held back by the ward, on
	/// cooldown or short of the dodge stamina cost.
	/// </summary>
	internal static bool CanStart(Player player) =>
		!Blinking(player) && CanBlink(player) && player.IsOnGround() && !player.IsDead()
		&& !SE_CultistBlinkWard.HoldsBack(player) && !player.GetSEMan().HaveStatusEffect(SE_CultistBlinkCooldown.Hash)
		&& player.HaveStamina(player.GetDodgeStaminaUse());

	// damage per eitr of the equipped elemental staff's attack, counting all its projectiles
	internal static bool StaffDamagePerEitr(Player player, out HitData.DamageTypes perEitr)
	{
		perEitr = default;
		ItemDrop.ItemData weapon = player.GetCurrentWeapon();
		if (weapon == null || weapon.m_shared.m_skillType != Skills.SkillType.ElementalMagic)
			return false;
		Attack attack = weapon.m_shared.m_attack;
		// Eitr per cast is the attack's eitr cost, or for reloading staves the reload drain times
		// the loading time; any staff costing no eitr is rejected.
		float eitr = attack.m_attackEitr > 0f ? attack.GetAttackEitr(player, weapon) : attack.m_requiresReload ? attack.m_reloadEitrDrain * weapon.GetWeaponLoadingTime() : 0f;
		if (eitr <= 0f)
			return false;
		HitData.DamageTypes one = weapon.GetDamage();
		// Only fire, frost, lightning and poison count, so a staff with no elemental damage is
		// rejected.
		if (one.m_fire + one.m_frost + one.m_lightning + one.m_poison <= 0f)
			return false;
		// Example: 2 projectiles whose prefab spawns 3 inheriting splinters give 2 × 4 = 8 hits;
		// at 20 eitr the damage is scaled by 8 / 20 = 0.4.
		int hits = Mathf.Max(1, attack.m_projectiles) * (1 + InheritingSplinters(attack.m_attackProjectile));
		one.Modify(hits / eitr);
		perEitr = one;
		return true;
	}

	// the whole fan comes from the primary and inherits its hit data — a secondary that casts its
	// own projectiles, or splits the one hit among them, keeps its per-projectile damage
	private static int InheritingSplinters(GameObject projectilePrefab)
	{
		Projectile projectile = projectilePrefab != null ? projectilePrefab.GetComponent<Projectile>() : null;
		// Splinters count only when the spawned prefab is itself a projectile that inherits hit
		// data without dividing it; otherwise zero.
		return projectile == null || projectile.m_spawnOnHit == null || !projectile.m_projectilesInheritHitData || projectile.m_divideDamageBetweenProjectiles
			|| projectile.m_spawnOnHit.GetComponent<Projectile>() == null
			? 0
			: Mathf.Max(0, projectile.m_spawnCount);
	}

	internal static float ReachAt(float skillFactor) => BaseDistance * (1f + skillFactor * DistanceSkillBonus);

	private static float ReachFor(Player player) => ReachAt(player.GetSkillFactor(Skills.SkillType.ElementalMagic));

	/// <summary>
	/// Mathf.Lerp clamps its fraction, so holding past RaiseTime gives full reach; releasing at
	/// 0.44 s with reach 7.5 gives 5 + 0.5 × 2.5 = 6.25.
	/// </summary>
	private static float DistanceFor(Player player) => Mathf.Lerp(BaseDistance, ReachFor(player), (Mathf.Min(_heldUntil, Time.time) - _start) / RaiseTime);

	// dodge-state invulnerability, mirrored to the ZDO the way the game syncs it
	private static void SetInvulnerable(Player player, bool on)
	{
		player.m_dodgeInvincible = on;
		// The ZDO is written only when the cached value changes.
		if (player.m_dodgeInvincibleCached == on)
			return;
		player.m_dodgeInvincibleCached = on;
		player.m_nview.GetZDO()?.Set(ZDOVars.s_dodgeinv, on);
	}

	/// <summary>
	/// Ties keep the earlier of fire, frost, lightning, poison; a staff StaffDamagePerEitr rejects
	/// gives Eitr.
	/// </summary>
	private static Element ElementOf(Player player)
	{
		if (!StaffDamagePerEitr(player, out HitData.DamageTypes perEitr))
			return Element.Eitr;
		Element element = Element.Fire;
		float highest = perEitr.m_fire;
		if (perEitr.m_frost > highest)
		{
			element = Element.Frost;
			highest = perEitr.m_frost;
		}
		if (perEitr.m_lightning > highest)
		{
			element = Element.Lightning;
			highest = perEitr.m_lightning;
		}
		if (perEitr.m_poison > highest)
			element = Element.Poison;
		return element;
	}

	/// <summary>
	/// Picks the effect and sound variants; Eitr falls to the default.
	/// </summary>
	private static string Key(Element element) => element switch
	{
		Element.Lightning => "lightning",
		Element.Fire => "fire",
		Element.Frost => "frost",
		Element.Poison => "poison",
		_ => "eitr"
	};

	// clears queued actions and the current attack, picks the direction, pays stamina and
	// starts the raise
	private static void Begin(Player player, float stamina)
	{
		// Queued actions, a queued dodge and a running attack are cleared so none of them resumes
		// during the blink.
		player.ClearActionQueue();
		player.m_queuedDodgeTimer = 0f;
		if (player.m_currentAttack != null)
		{
			player.m_currentAttack.Stop();
			player.m_previousAttack = player.m_currentAttack;
			player.m_currentAttack = null;
		}
		Vector3 move = Vector3.ProjectOnPlane(player.m_moveDir, Vector3.up);
		// With under 0.1 of planar move input the blink goes opposite the look direction, so
		// standing still blinks backward.
		_direction = move.magnitude >= 0.1f ? move.normalized : -Vector3.ProjectOnPlane(player.m_lookDir, Vector3.up).normalized;
		player.UseStamina(stamina);
		player.AddNoise(DodgeNoise);
		SetInvulnerable(player, true);
		_phase = Phase.Raising;
		_blinker = player;
		_start = Time.time;
		// Infinity marks the key as not yet released, which OnPlayerUpdatePrefix tests before
		// noting the release.
		_heldUntil = float.PositiveInfinity;
		player.m_zanim.SetTrigger(StrikeAnimation);
		// Chosen once here and reused for every later effect of this blink.
		_element = ElementOf(player);
		Integration.StatusEffectVfx.PlayOnBone(Integration.StatusEffectVfx.CultistBlink(Key(_element), "charge"), player, "RightHand_Attach", Integration.SoundVariants.Blink(Key(_element), "charge"));
	}

	private static void Vanish(Player player)
	{
		_phase = Phase.Gone;
		_goneAt = Time.time;
		// Distance is fixed here, so later key state no longer matters.
		BlinkPath.Find(player, _direction, DistanceFor(player), Way);
		Integration.StatusEffectVfx.PlayOnCharacter(Integration.StatusEffectVfx.CultistBlink(Key(_element), "depart"), player, Integration.SoundVariants.Blink(Key(_element), "travel"));
		BlinkVisibility.Gone(player);
	}

	// places the player at the point along the way for this progress, with no velocity and no
	// fall height; true once the end is reached
	private static bool Travel(Player player, float progress)
	{
		if (progress < 0f)
			return false;
		Vector3 point = BlinkPath.PointAlong(Way, progress);
		player.transform.position = point;
		player.m_body.position = point;
		player.m_body.linearVelocity = Vector3.zero;
		player.m_maxAirAltitude = point.y;
		return progress >= 1f;
	}

	private static void Land(Player player)
	{
		_phase = Phase.Landing;
		BlinkVisibility.Back(player);
		SetInvulnerable(player, false);
		Integration.StatusEffectVfx.PlayOnCharacter(Integration.StatusEffectVfx.CultistBlink(Key(_element), "arrive"), player);
	}

	private static void Strike(Player player)
	{
		// Phase is cleared before the effects; _element is left as it was and still read below.
		_phase = Phase.None;
		_blinker = null;
		Integration.StatusEffectVfx.PlayValheim("sfx_cultist_blink_strike", player.transform.position);
		player.GetSEMan().AddStatusEffect(SE_CultistBlinkWard.Hash, true);
		ChainBlinkEffect.OnStrike(player, Key(_element));
	}

	/// <summary>
	/// Ends with visuals and vulnerability restored but without the ward or the nova.
	/// </summary>
	private static void Abort(Player player)
	{
		_phase = Phase.None;
		_blinker = null;
		BlinkVisibility.Back(player);
		SetInvulnerable(player, false);
	}

	private static void Tick(Player player)
	{
		// Zeroed every tick so a dodge pressed during the blink is never carried out.
		player.m_queuedDodgeTimer = 0f;
		if (Time.time - _start > MaxDuration)
		{
			Abort(player);
			return;
		}
		switch (_phase)
		{
			case Phase.Raising when Time.time - _start >= RaiseTime:
				Vanish(player);
				break;
			// Example: 0.1 s after vanishing, progress is (0.1 − 0.05) / 0.25 = 0.2 of the way.
			case Phase.Gone when Travel(player, (Time.time - _goneAt - ArriveLead) / TransitTime):
				Land(player);
				break;
			case Phase.Landing when Time.time - _start >= GroundContactTime:
				Strike(player);
				break;
		}
	}

	// runs before the player's update: notes the key's release while raising and starts a blink
	// on the key while blocking
	public static void OnPlayerUpdatePrefix(Player player)
	{
		// Notes the release only once, the first frame the key is no longer held during Raising.
		if (Blinking(player) && _phase == Phase.Raising && float.IsPositiveInfinity(_heldUntil) && !PatchGuards.TalentKeyStillHeld(player, Integration.KeyBindings.CultistBlink))
			_heldUntil = Time.time;
		if (Blinking(player) || !CanBlink(player))
			return;
		if (!PatchGuards.TalentKeyDown(player, Integration.KeyBindings.CultistBlink))
			return;
		// Runs whenever the key goes down, even if the blink then fails to start.
		ZInput.ResetButtonStatus("JoyAutoPickup");
		if (!player.IsBlocking() || !CanStart(player))
			return;
		Begin(player, player.GetDodgeStaminaUse());
	}

	// replaces Player.UpdateDodge while a blink is running
	[HarmonyPatch(typeof(Player), nameof(Player.UpdateDodge))]
	private static class TickPatch
	{
		private static bool Prefix(Player __instance)
		{
			if (!Blinking(__instance))
				return true;
			Tick(__instance);
			// Returning false skips the game's own dodge update.
			return false;
		}
	}

	// no root motion moves the player while blinking
	[HarmonyPatch(typeof(Character), nameof(Character.AddRootMotion))]
	private static class RootMotionPatch
	{
		private static void Prefix(Character __instance, ref Vector3 vel)
		{
			if (Blinking(__instance))
				vel = Vector3.zero;
		}
	}

	// all movement and action input is dropped while blinking
	[HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
	private static class HoldPatch
	{
		private static void Prefix(Player __instance, ref Vector3 movedir, ref bool attack, ref bool attackHold, ref bool secondaryAttack, ref bool secondaryAttackHold, ref bool block, ref bool blockHold, ref bool jump, ref bool crouch, ref bool run, ref bool autoRun, ref bool dodge)
		{
			if (!Blinking(__instance))
				return;
			movedir = Vector3.zero;
			attack = attackHold = secondaryAttack = secondaryAttackHold = block = blockHold = jump = crouch = run = autoRun = dodge = false;
		}
	}

	private enum Element { Eitr, Lightning, Fire, Frost, Poison }

	/// <summary>
	/// Tick advances in this order; None means no blink is running.
	/// </summary>
	private enum Phase { None, Raising, Gone, Landing }
}
