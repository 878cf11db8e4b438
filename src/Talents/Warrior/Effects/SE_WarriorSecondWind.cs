/*
 * A three-second player buff that restores stamina based on body armour, spread evenly over its
 * duration. Stamina is given only on frames where the character is neither attacking nor dodging.
 * When the buff ends, it passes a cooldown effect on through CooldownChain.
 */
using Core;
using Integration;
using Talents.Shared;

namespace Talents.Warrior.Effects;

// Warrior Second Wind: restores stamina from body armour over a few seconds, paused while attacking or dodging.
public class SE_WarriorSecondWind : SE_Stats
{
	public const string EffectName = "TT_Warrior_SecondWind";
	public const float Duration = 3f;
	private static readonly int CooldownHash = StringExtensionMethods.GetStableHashCode("TT_Warrior_SecondWind_CD");

	private float _perSecond;

	public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

	public override void Setup(Character character)
	{
		m_name = "$tt_warrior_second_wind_name";
		m_tooltip = "$tt_warrior_second_wind_desc";
		m_ttl = Duration;
		m_icon = Integration.IconRegistry.Get("warrior.second_wind");
		m_startEffects = StatusEffectVfx.StartEffects("vfx_shared_stamina", "sfx_warrior_second_wind");

		base.Setup(character);

		// The rate is fixed at setup: 60 body armour and a value of 0.5 give 30 stamina over 3
		// seconds, or 10 a second.
		if (character is Player player)
			_perSecond = player.GetBodyArmor() * TalentRuntimeService.GetValue(player, "warrior_second_wind_armor_pct") / Duration;
	}

	public override void UpdateStatusEffect(float dt)
	{
		base.UpdateStatusEffect(dt);

		// Time spent attacking or dodging is skipped, not made up later, so the full amount comes
		// only from idle frames.
		if (m_character is Humanoid humanoid && !humanoid.InAttack() && !humanoid.InDodge())
			humanoid.AddStamina(_perSecond * dt);
	}

	// Starts the cooldown once the effect ends.
	public override void Stop()
	{
		base.Stop();
		CooldownChain.StartAfter(this, CooldownHash);
	}
}
