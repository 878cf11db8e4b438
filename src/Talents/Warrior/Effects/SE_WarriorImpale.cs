/*
 * A bleed status effect for creatures that removes health once a second for four seconds, in the
 * amount given as the item level, and plays a randomly spun blood effect on each tick.
 */
using Integration;
using Talents.Shared;

namespace Talents.Warrior.Effects;

// Impale: a bleed that deals the stored damage each second for four seconds.
public class SE_WarriorImpale : SE_HealthBarStats
{
	public const string EffectName = "TT_Warrior_Impale";
	public const float Duration = 4f;

	public const int Ticks = 4;

	public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

	public override void Setup(Character character)
	{
		m_name = "$tt_warrior_impale_name";
		m_tooltip = "$tt_warrior_impale_desc";
		m_ttl = Duration;
		m_icon = Integration.IconRegistry.Get("warrior.master_at_arms");
		m_healthPerTick = 0;
		m_tickInterval = 1f;
		m_healthPerTickMinHealthPercentage = 0f;
		m_tickEffect = StatusEffectVfx.Valheim("vfx_BloodHit");

		// Each tick's blood effect spins randomly.
		foreach (var effect in m_tickEffect.m_effectPrefabs) effect.m_randomRotation = true;

		base.Setup(character);
	}

	public override void SetLevel(int itemLevel, float skillLevel)
	{
		base.SetLevel(itemLevel, skillLevel);

		// A negative value drains health, so an item level of 12 takes 12 on each of the four
		// ticks, 48 in all.
		m_healthPerTick = -itemLevel;
	}
}
