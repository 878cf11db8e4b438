using UnityEngine;

namespace Talents.Shared
{
    // Timed status shown in the HUD's cooldown row after a talent is used.
    public abstract class SE_TalentCooldown : StatusEffect
    {
        protected abstract string NameKey { get; }
        protected abstract string TooltipKey { get; }
        protected abstract string IconKey { get; }
        protected abstract float Seconds { get; }

        /// <summary>
        /// All fields are filled before base.Setup, so the base sees the final ttl and icon.
        /// m_cooldownIcon places it in the cooldown row.
        /// </summary>
        public override void Setup(Character character)
        {
            m_name = NameKey;
            m_tooltip = TooltipKey;
            m_ttl = Seconds;
            m_cooldownIcon = true;
            m_icon = Integration.IconRegistry.Get(IconKey);
            base.Setup(character);
        }
    }
}
