using Talents.Shared;

namespace Talents.Warrior.Effects;

// Revenge Ready marker: short buff that a pending bonus is ready to be consumed by the next hit.
public class SE_WarriorRevengeReady : StatusEffect
{
	public const string EffectName = "TT_Warrior_RevengeReady";

	public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

	public override void Setup(Character character)
	{
		m_ttl = Talents.Warrior.Patches.WarriorRevengePatch.RevengeWindow;
		base.Setup(character);
		// The effect is set up before the hand effect is switched on.
		SetVfx(character, true);
	}

	public override void Stop()
	{
		// Runs on expiry and on removal when the bonus is spent, so the hand effect never outlives
		// the window.
		SetVfx(m_character, false);
		base.Stop();
	}

	private static void SetVfx(Character character, bool active)
		=> TalentHandVfx.SetActive(character, "warrior_revenge_vfx_active", active);
}
