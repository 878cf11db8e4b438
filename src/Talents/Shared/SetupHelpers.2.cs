/*
 * Creates a status effect of the given type, names it, adds it to Jotunn's item manager and to HUD
 * visibility tracking, and returns the instance.
 */
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace Talents.Shared
{
    /// <summary>Talent mod status-effect registration helpers.</summary>
    public static class SetupHelpers
    {
        public static T RegisterStatusEffect<T>(string effectName) where T : StatusEffect
        {
            T effect = ScriptableObject.CreateInstance<T>();
            // The name is set before registration, so callers such as HunterSetup can pass the
            // same constant their effect's hash is built from.
            effect.name = effectName;
            ItemManager.Instance.AddStatusEffect(new CustomStatusEffect(effect, fixReference: false));
            Integration.HudStatusEffectVisibility.Track(effect);
            return effect;
        }
    }
}
