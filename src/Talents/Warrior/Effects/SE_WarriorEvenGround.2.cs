/*
 * Stacking armor buff built up by perfect blocks in WarriorEvenGroundPatch, lasting for that
 * patch's window. Each re-add passes the stack count as the item level. SetLevel stores that count
 * and scales armor by it, the icon shows progress toward the cap, and Stop clears the max-stack
 * ZDO entry that the patch set.
 */
using Jotunn.Managers;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warrior.Effects;

public class SE_WarriorEvenGround : SE_Stats
{
    public const string EffectName = "TT_Warrior_EvenGround";
    public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

    public override void Setup(Character character)
    {
        m_name = "$tt_warrior_even_ground_name";
        m_tooltip = "$tt_warrior_even_ground_desc";
        m_ttl = Patches.WarriorEvenGroundPatch.WindowDuration;
        m_icon = Integration.IconRegistry.Get("warrior.even_ground");
        base.Setup(character);
    }

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        base.SetLevel(itemLevel, skillLevel);
        // WarriorEvenGroundPatch reads Stacks back to work out the next count.
        Stacks = itemLevel;

        if (m_character is Player player)
        {
            float pct = Core.TalentRuntimeService.GetValue(player, "warrior_even_ground_armor_pct", 0f);
            // Armor grows linearly to the full talent value at max stacks, so a value of 0.05 at 3
            // of 5 stacks gives 0.05 × 3 / 5 = 0.03.
            m_armorMultiplier = pct * itemLevel / (float)Patches.WarriorEvenGroundPatch.MaxStacks;
        }
    }

    public int Stacks { get; private set; }

    public override void Stop()
    {
        // Passing 0 stacks removes the resistance-easing entry from the player's ZDO when the buff
        // ends.
        if (m_character is Player player)
            Patches.WarriorEvenGroundPatch.SyncMaxStacksFlag(player, 0);
        base.Stop();
    }

    public override string GetIconText()
    {
        // Shows "3/5" below the cap and "MAX" at or above it.
        return Stacks >= Patches.WarriorEvenGroundPatch.MaxStacks ? "MAX" : $"{Stacks}/{Patches.WarriorEvenGroundPatch.MaxStacks}";
    }
}
