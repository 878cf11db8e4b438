using Core;
using HarmonyLib;
using Talents.Shared;
using Talents.Warrior.Effects;
using UnityEngine;

namespace Talents.Warrior.Patches;

// Warrior Even Ground: a perfect block adds a stack of an armour bonus. At max stacks, your hits also ease the target's physical resistances toward normal.
public static class WarriorEvenGroundPatch
{
	public const float WindowDuration = 15f;
	public const int MaxStacks = 5;

	public static void OnHumanoidBlockAttackPostfix(Humanoid instance, bool perfectParry)
	{
		if (instance is not Player player || player != Player.m_localPlayer) return;
		if (!TalentRuntimeService.HasTalent(player, "warrior_even_ground")) return;
		if (!perfectParry) return;

		var se = player.GetSEMan();
		var existing = se.GetStatusEffect(SE_WarriorEvenGround.Hash) as SE_WarriorEvenGround;
		// Capped at MaxStacks; perfect blocks at the cap re-add the effect at MaxStacks.
		var stacks = System.Math.Min((existing != null ? existing.Stacks : 0) + 1, MaxStacks);
		se.AddStatusEffect(SE_WarriorEvenGround.Hash, true, stacks);

		// Synced after every stack change, so other clients see the flag appear once the cap is
		// reached.
		SyncMaxStacksFlag(player, stacks);
	}

	// Publishes the resist-easing steps on the player's ZDO while at max stacks.
	internal static void SyncMaxStacksFlag(Player player, int stacks)
	{
		// Steps count only at max stacks; any lower count publishes 0, which clears the key.
		var steps = stacks >= MaxStacks ? (int)TalentRuntimeService.GetValue(player, "warrior_even_ground_resist_steps", 0) : 0;
		var zdo = player.m_nview?.GetZDO();
		if (zdo == null) return;

		// The reader treats a missing key and 0 the same way, as no easing.
		if (steps > 0) zdo.Set("warrior_even_ground_max_stacks", steps);
		else ZdoValues.ClearInt(zdo, "warrior_even_ground_max_stacks");
	}
}

// Reads (never writes) the attacker's ZDO for Even Ground.
[HarmonyPatch(typeof(HitData), nameof(HitData.ApplyResistance))]
internal static class WarriorEvenGroundNormalizePatch
{
	/// <summary>
	/// Runs for hits on every character. The attacker's published steps are read, so the easing
	/// follows the attacking player on any client.
	/// </summary>
	private static void Prefix(HitData __instance, ref HitData.DamageModifiers modifiers)
	{
		if (__instance.m_attacker == ZDOID.None)
			return; // skip environmental/status damage, like the other attack talents

		var zdo = ZDOMan.instance?.GetZDO(__instance.m_attacker);
		var steps = zdo?.GetInt("warrior_even_ground_max_stacks", 0) ?? 0;
		if (steps <= 0) return;

		modifiers.m_blunt = EaseTowardNormal(modifiers.m_blunt, steps);
		modifiers.m_slash = EaseTowardNormal(modifiers.m_slash, steps);
		modifiers.m_pierce = EaseTowardNormal(modifiers.m_pierce, steps);
	}

	private static HitData.DamageModifier EaseTowardNormal(HitData.DamageModifier mod, int steps)
	{
		// Resistances sit one to three steps above normal; weaknesses and immunity are left alone
		var away = mod switch
		{
			HitData.DamageModifier.VeryResistant => 3,
			HitData.DamageModifier.Resistant => 2,
			HitData.DamageModifier.SlightlyResistant => 1,
			_ => 0
		};
		if (away == 0) return mod;

		// Move that many steps toward Normal, clamping at Normal.
		var eased = away - steps;
		// Worked example: Resistant (2) with 1 step becomes SlightlyResistant; VeryResistant with
		// 3 or more steps becomes Normal. Easing never raises a resistance.
		return eased switch
		{
			<= 0 => HitData.DamageModifier.Normal,
			1 => HitData.DamageModifier.SlightlyResistant,
			2 => HitData.DamageModifier.Resistant,
			_ => HitData.DamageModifier.VeryResistant
		};
	}
}
