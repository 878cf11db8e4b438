/*
 * Status effect that holds Rampage kill stacks. The stack count arrives through SetLevel's
 * itemLevel, and the effect's lifetime is the Rampage window.
 */
using Core;
using Integration;
using Talents.Berserker.Patches;

namespace Talents.Berserker.Effects;

public class SE_BerserkerRampage : SE_Stats
{
    public const string EffectName = "TT_Berserker_Rampage";
    public const int MaxStacks = 5;

    public int Stacks { get; private set; }

    public static int Hash => EffectName.GetStableHashCode();

    public override void Setup(Character character)
    {
        m_name = "$tt_berserker_rampage_name";
        m_tooltip = "$tt_berserker_rampage_desc";
        m_ttl = BerserkerRampagePatch.WindowDuration;
        m_icon = IconRegistry.Get("berserker.rampage");
        base.Setup(character);
    }

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        base.SetLevel(itemLevel, skillLevel);
        // BerserkerRampagePatch passes the new stack count as the item level when it re-adds this
        // effect, so Stacks follows each kill.
        Stacks = itemLevel;
    }

    public override string GetIconText()
    {
        // The icon shows, for example, 3/5, or MAX once Stacks reaches MaxStacks.
        return Stacks >= MaxStacks ? "MAX" : $"{Stacks}/{MaxStacks}";
    }
}
