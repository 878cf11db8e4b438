using UnityEngine;

namespace Talents.Cultist.Effects
{
    public class SE_CultistCleansing : SE_Stats
    {
        public const string EffectName = "TT_Cultist_Cleansing";

        /// <summary>The damage-over-time effects whose remaining window the cleansing shortens.</summary>
        private static readonly int[] Debuffs =
        {
            SEMan.s_statusEffectBurning, SEMan.s_statusEffectPoison, SEMan.s_statusEffectFrost,
            SEMan.s_statusEffectLightning, SEMan.s_statusEffectWet, SEMan.s_statusEffectTared,
        };

        /// <summary>Seconds between the effect's visual signs while it is shortening a debuff.</summary>
        internal const float SignInterval = 3.5f;

        /// <summary>Elapsed time past which a debuff counts as being shortened.</summary>
        private const float RenewedWithin = 0.5f;

        /// <summary>The attribute bit that marks a debuff being shortened.</summary>
        private const StatusEffect.StatusAttribute ShorteningAttribute = (StatusEffect.StatusAttribute)(1 << 25);

        private float _hurry;
        private float _signIn;

        public static int Hash => EffectName.GetStableHashCode();

        /// <summary>Whether the last update shortened a debuff.</summary>
        internal bool Shortening => (m_attributes & ShorteningAttribute) != 0;

        /// <summary>
        /// Any player can carry the cleansing, not only the local one.
        /// </summary>
        public override bool CanAdd(Character character) => character is Player;

        public override void Setup(Character character)
        {
            m_name = "$tt_cultist_cleansing_aura_name";
            m_tooltip = "$tt_cultist_cleansing_aura_buff_desc";
            m_ttl = 1.5f;
            m_icon = Integration.IconRegistry.Get("cultist.cleansing_aura");
            base.Setup(character);
        }

        public override string GetIconText() => "";

        /// <summary>The skill level is the share of debuff time cut: debuffs run 1/(1 - share) times as fast.</summary>
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            // For example, a share of 0.25 gives 1/0.75 - 1 = 0.333 extra debuff seconds per
            // second, so a 12 s debuff ends after 9 s. A share of 0 or less, or of 1 or more,
            // gives no speedup; this also avoids dividing by zero at 1.
            _hurry = skillLevel > 0f && skillLevel < 1f ? 1f / (1f - skillLevel) - 1f : 0f;
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            if (_hurry <= 0f) return;

            var seMan = m_character.GetSEMan();
            var renewed = false;
            foreach (int name in Debuffs)
            {
                var debuff = seMan.GetStatusEffect(name);
                if (debuff == null) continue;
                // Raising m_time ages the debuff faster without touching its ttl.
                debuff.m_time += dt * _hurry;
                // The flag lights only once some debuff has run longer than 0.5 s.
                if (debuff.m_time > RenewedWithin) renewed = true;
            }

            // The attribute tells whether a debuff is being shortened right now.
            m_attributes = renewed
                ? m_attributes | ShorteningAttribute
                : m_attributes & ~ShorteningAttribute;

            // _signIn starts at 0, so the first shortening plays the sign at once, and after that
            // at most every 3.5 s.
            _signIn -= dt;
            if (!renewed || _signIn > 0f) return;
            _signIn = SignInterval;
            Integration.StatusEffectVfx.PlayOnCharacter("vfx_cultist_cleansing", m_character);
        }
    }
}
