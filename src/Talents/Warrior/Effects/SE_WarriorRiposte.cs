using Core;

namespace Talents.Warrior.Effects;

// Warrior Immediate Strike. A perfect block opens a short window; the next attack made inside it swings faster.
public class SE_WarriorRiposte : SE_Stats
{
	public const string EffectName = "TT_Warrior_Riposte";
	public const float TriggerWindow = 2f;  // seconds to start an attack after the parry
	private const float MaxAttackSeconds = 4f; // longest the bonused attack is left to run before winding the effect down

	private Attack _attack;
	public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

	public float AttackSpeedBonus { get; private set; }

	// Active while the attack started inside the window runs. The effect is otherwise just a window waiting for one.
	public bool Active { get; private set; }

	public override void Setup(Character character)
	{
		m_name = "$tt_warrior_riposte_name";
		m_tooltip = "$tt_warrior_riposte_desc";
		m_ttl = TriggerWindow;
		Active = false;
		_attack = null;
		if (character is Player player)
			AttackSpeedBonus = TalentRuntimeService.GetValue(player, "warrior_riposte_speed_pct");
		base.Setup(character);
	}

	public override void UpdateStatusEffect(float dt)
	{
		// "The next attack" means the first one started inside the window.
		if (m_character is Humanoid humanoid)
		{
			if (!Active && humanoid.InAttack())
			{
				Active = true;
				_attack = humanoid.m_currentAttack;
				// Restarting the clock with a 4 s limit lets the attack run past the 2 s trigger
				// window.
				m_time = 0f;
				m_ttl = MaxAttackSeconds;
			}
			// Once that attack ends or another one starts, the bonus has been spent.
			else if (Active && (!humanoid.InAttack() || !ReferenceEquals(humanoid.m_currentAttack, _attack)))
				m_time = m_ttl;
		}

		base.UpdateStatusEffect(dt);
	}

	// A second parry restarts the window.
	public override void ResetTime()
	{
		base.ResetTime();
		// A repeat parry drops any attack already in progress, so the next attack is the one that
		// counts.
		Active = false;
		_attack = null;
		m_ttl = TriggerWindow;
	}
}
