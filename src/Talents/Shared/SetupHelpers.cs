/*
 * Creates and registers status effects, and provides an SE_Stats base whose active state is
 * reported to the health-bar integration on Setup and Stop.
 */
using UnityEngine;

namespace Talents.Shared
{
    // Small setup helpers shared across the mod's modules.

    public static class SetupHelpers
    {
        /// <summary>
        /// Each call makes a new instance named effectName, adds it to object database content and
        /// to HUD visibility tracking, then returns it.
        /// </summary>
        public static T RegisterStatusEffect<T>(string effectName) where T : StatusEffect
        {
            T effect = ScriptableObject.CreateInstance<T>();
            effect.name = effectName;
            M2Core.Content.ObjectDbContent.AddStatusEffect(effect);
            Integration.HudStatusEffectVisibility.Track(effect);
            return effect;
        }
    }

    // Stat effect that mirrors its active state onto the health bar.
    public abstract class SE_HealthBarStats : SE_Stats
    {
        /// <summary>
        /// When an override returns true, a refresh through ResetTime also replays the start
        /// effects.
        /// </summary>
        protected virtual bool RestartOnRefresh => false;

        public override void Setup(Character character)
        {
            base.Setup(character);
            Integration.HealthBarStatusEffects.SyncActive(character, NameHash(), true);
        }

        public override void ResetTime()
        {
            base.ResetTime();
            if (RestartOnRefresh)
            {
                TriggerStartEffects();
            }
        }

        public override void Stop()
        {
            // Reported inactive before base.Stop runs.
            Integration.HealthBarStatusEffects.SyncActive(m_character, NameHash(), false);
            base.Stop();
        }
    }
}
