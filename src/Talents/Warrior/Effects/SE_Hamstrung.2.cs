/*
 * Status effect that slows a creature and debuffs its armor, with both strengths packed into the
 * SetLevel arguments by WarriorHamstringPatch. Setup fixes a 12 second lifetime and marks the
 * health bar, SetLevel turns the item level into a speed penalty and publishes the armor debuff,
 * and Stop withdraws both.
 */
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Warrior.Effects;

/// <summary>
/// Applied to a staggering non-player hit by a player with Hamstring.
/// </summary>
public class SE_Hamstrung : SE_Stats
{
    public const string EffectName = "TT_Warrior_Hamstrung";
    /// <summary>
    /// Worked out from EffectName on each access; it is the key used with SEMan and with the health
    /// bar sync.
    /// </summary>
    public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);
    public const float Duration = 12f;

    public override void Setup(Character character)
    {
        m_name = "$tt_warrior_hamstrung_name";
        m_tooltip = "$tt_warrior_hamstrung_desc";
        m_ttl = Duration;
        m_icon = Integration.IconRegistry.Get("warrior.hamstring");
        m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_warrior_hamstrung");
        base.Setup(character);
        Integration.HealthBarStatusEffects.SyncActive(character, Hash, true);
    }

    public override void Stop()
    {
        // Publishing 0 under the same key withdraws the armor debuff that SetLevel published, so
        // the debuff ends together with the effect.
        Balance.CreatureArmor.PublishDebuff(m_character, Balance.CreatureArmor.HamstringDebuffKey, 0f);
        Integration.HealthBarStatusEffects.SyncActive(m_character, Hash, false);
        base.Stop();
    }

    public override void SetLevel(int itemLevel, float skillLevel)
    {
        base.SetLevel(itemLevel, skillLevel);
        // The item level carries the slow as a whole percent, so 25 becomes a speed modifier of
        // -0.25.
        m_speedModifier = -(itemLevel / 100f);
        // With no armor value passed in, 0.4 is used; otherwise the value given is used.
        Balance.CreatureArmor.PublishDebuff(m_character, Balance.CreatureArmor.HamstringDebuffKey, skillLevel > 0f ? skillLevel : 0.4f);
    }
}
