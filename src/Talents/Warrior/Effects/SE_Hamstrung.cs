using Talents.Shared;

namespace Talents.Warrior.Effects;

// Hamstring: the desc promises both halves from the single value, so the armour strip is part of the effect, not bookkeeping.
public class SE_Hamstrung : SE_HealthBarStats
{
	public const string EffectName = "TT_Warrior_Hamstrung";
	public const float Duration = 12f;

	public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

	public override void Setup(Character character)
	{
		m_name = "$tt_warrior_hamstrung_name";
		m_tooltip = "$tt_warrior_hamstrung_desc";
		m_ttl = Duration;
		m_icon = Integration.IconRegistry.Get("warrior.hamstring");
		m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warrior_hamstrung");

		base.Setup(character);
	}

	public override void Stop()
	{
		// Publishing 0 removes the armour debuff when the slow ends.
		Balance.CreatureArmor.PublishDebuff(m_character, Balance.CreatureArmor.HamstringDebuffKey, 0f);
		base.Stop();
	}

	public override void SetLevel(int itemLevel, float skillLevel)
	{
		base.SetLevel(itemLevel, skillLevel);

		// The item level carries the speed percentage. Worked example: 30 becomes -0.3.
		m_speedModifier = -(itemLevel / 100f);

		// skillLevel carries the armour percentage from the hit that applied the debuff.
		Balance.CreatureArmor.PublishDebuff(m_character, Balance.CreatureArmor.HamstringDebuffKey, skillLevel > 0 ? skillLevel : 0.15f);
	}
}
