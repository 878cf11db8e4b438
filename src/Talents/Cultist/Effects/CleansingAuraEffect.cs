/*
 * Runs on the passive-talent update: the synced value is cached in _cut, and while it is positive,
 * every TickInterval seconds each player within Radius, the source included, gets
 * SE_CultistCleansing with _cut. Pulse.Advance runs every update, and Pulse.Tick runs once per
 * tick, told whether another nearby player carries HeldAttribute.
 */
using System.Collections.Generic;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects;

// pulses the cleansing buff onto players nearby while the passive is active
internal static class CleansingAuraEffect
{
	private static readonly AuraPulse Pulse = new("vfx_cultist_cleansing_source");
	internal const float Radius = 20f;
	internal const float TickInterval = 1f;
	private const StatusEffect.StatusAttribute HeldAttribute = (StatusEffect.StatusAttribute)(1 << 25);
	private static readonly List<Player> Nearby = new();
	private static float _cut;
	private static float _timer;

	public static void Register()
	{
		Core.SE_TalentPassives.RegisterSync(cache => _cut = cache.GetFloat("cultist_cleansing_aura_duration_cut_pct"));
		Core.SE_TalentPassives.RegisterUpdate((character, dt) =>
		{
			// With no cut the timer stops, and neither buffs nor pulse run.
			if (_cut <= 0f)
				return;
			_timer -= dt;
			Pulse.Advance(dt);
			if (_timer > 0f)
				return;
			// The timer resets before the work, so pulses keep a steady one-second spacing.
			_timer = TickInterval;
			Nearby.Clear();
			Player.GetPlayersInRange(character.transform.position, Radius, Nearby);
			bool held = false;
			foreach (Player one in Nearby)
			{
				one.GetSEMan().AddStatusEffect(SE_CultistCleansing.Hash, true, 0, _cut);
				if (one != character && Core.TalentStatusAttributes.Has(one, HeldAttribute))
					held = true;
			}
			Nearby.Clear();
			// keeps the pulse held while the source's own buff is shortening
			if ((character.GetSEMan().GetStatusEffect(SE_CultistCleansing.Hash) as SE_CultistCleansing)?.Shortening == true)
				Pulse.Hold();
			Pulse.Tick(character, held);
		});
	}
}
