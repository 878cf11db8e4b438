using Core;
using Talents.Shared;

namespace Talents.Warrior.Effects;

// Warrior Even Ground: armour stacks from perfect blocks.
public class SE_WarriorEvenGround : SE_Stats
{
	public const string EffectName = "TT_Warrior_EvenGround";

	public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

	public int Stacks { get; private set; }
	public float ArmorBonus { get; private set; }

	public override void Setup(Character character)
	{
		m_name = "$tt_warrior_even_ground_name";
		m_tooltip = "$tt_warrior_even_ground_desc";
		m_ttl = Talents.Warrior.Patches.WarriorEvenGroundPatch.WindowDuration;
		m_icon = Integration.IconRegistry.Get("warrior.even_ground");
		base.Setup(character);
	}

	// Stacks arrive as the item level passed to AddStatusEffect.
	public override void SetLevel(int itemLevel, float skillLevel)
	{
		base.SetLevel(itemLevel, skillLevel);
		// The item level is the stack count, from 1 to MaxStacks.
		Stacks = itemLevel;
		RefreshArmor();
	}

	public override void UpdateStatusEffect(float dt)
	{
		base.UpdateStatusEffect(dt);

		// Keeps the bonus in step with the current talent values.
		RefreshArmor();
	}

	private void RefreshArmor()
	{
		if (m_character is not Player player) return;

		// Each stack adds a fifth of the full armour bonus.
		var perStack = TalentRuntimeService.GetValue(player, "warrior_even_ground_armor_pct");
		// Worked example: a full bonus of 0.25 at 3 of 5 stacks gives 0.15.
		ArmorBonus = perStack * Stacks / Talents.Warrior.Patches.WarriorEvenGroundPatch.MaxStacks;

		m_armorMultiplier = ArmorPot.Multiplier(ArmorBonus, ArmorPot.Passive(player));
	}

	// The tooltip shows only this effect's own bonus.
	public override string GetTooltipString()
	{
		var armorMultiplier = m_armorMultiplier;
		// Swapped only while the base text is built, and restored in finally even if that throws.
		m_armorMultiplier = ArmorBonus;
		try
		{
			return base.GetTooltipString();
		}
		finally
		{
			m_armorMultiplier = armorMultiplier;
		}
	}

	// Clears the normalisation flag when the buff ends.
	public override void Stop()
	{
		// Clearing the flag here ends the resistance easing on other clients together with the
		// buff.
		if (m_character is Player player)
			Talents.Warrior.Patches.WarriorEvenGroundPatch.SyncMaxStacksFlag(player, 0);
		base.Stop();
	}

	public override string GetIconText() => Stacks >= Talents.Warrior.Patches.WarriorEvenGroundPatch.MaxStacks ? "MAX" : $"{Stacks}/{Talents.Warrior.Patches.WarriorEvenGroundPatch.MaxStacks}";
}
