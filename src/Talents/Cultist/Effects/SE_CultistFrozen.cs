using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Effects
{
    // Ice stasis after a hit: no movement for 3 s, 1 s on bosses.
    public class SE_CultistFrozen : SE_HealthBarStats
    {
        public const string EffectName = "TT_Cultist_Frozen";
        public const float Duration = 3f;

        /// <summary>The stasis length on bosses.</summary>
        public const float BossDuration = 1f;

        /// <summary>The attribute bit set on a frozen character.</summary>
        private const StatusEffect.StatusAttribute FrozenAttribute = (StatusEffect.StatusAttribute)(1 << 26);

        public static int Hash => EffectName.GetStableHashCode();
        /// <summary>How many of these are alive right now, so per-frame checks can skip scanning while none exist.</summary>
        public static int ActiveCount { get; private set; }

        /// <summary>Whether this instance is currently included in ActiveCount.</summary>
        private bool m_counted;

        public override void Setup(Character character)
        {
            m_name = "$tt_cultist_frozen_name";
            m_tooltip = "$tt_cultist_frozen_desc";
            // A null character gets the full 3 s.
            m_ttl = character != null && character.IsBoss() ? BossDuration : Duration;
            m_icon = Integration.IconRegistry.Get("se.cultist_frozen");
            // A speed modifier of -1 takes away all movement.
            m_speedModifier = -1f;
            m_attributes |= FrozenAttribute;
            m_startEffects = Integration.StatusEffectVfx.StartEffects("vfx_cultist_frozen");
            // The count rises before the null check, so every Setup is counted.
            ActiveCount++;
            m_counted = true;
            base.Setup(character);
            if (character == null) return;
            // Freezing consumes any Chilled stacks.
            character.GetSEMan().RemoveStatusEffect(SE_CultistChilled.Hash, true);
            // The thaw gets the same length as the stasis.
            Patches.ElementalMasteryPatch.StartThaw(character, m_ttl);
        }

        public override void Stop()
        {
            if (m_counted)
            {
                ActiveCount--;
                m_counted = false;
            }
            if (m_character != null)
            {
                // Ice shatters on exit.
                var point = m_character.GetCenterPoint();
                // The shatter plays at the character's center point.
                Integration.StatusEffectVfx.PlayValheim("vfx_ice_hit", point);
                Integration.StatusEffectVfx.PlayValheim("sfx_ice_hit", point);
            }
            base.Stop();
        }

        public override void OnDestroy()
        {
            if (m_counted)
            {
                ActiveCount--;
                m_counted = false;
            }
            base.OnDestroy();
        }

    }
}
