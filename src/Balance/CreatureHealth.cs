using HarmonyLib;
using Integration;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Scales a wild creature's base health by its biome's health factor.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.GetMaxHealthBase))]
    public static class CreatureHealthPatch
    {
        static void Postfix(Character __instance, ref float __result)
        {
            // Players and tamed creatures keep their stock base health.
            if (__instance.IsPlayer() || __instance.IsTamed())
                return;

            // For example, a base of 100 with a biome factor of 1.5 returns 150.
            __result *= TalentConfig.CreatureHealthFactor(CreatureArmorDatabase.GetBiome(__instance));
        }
    }

    /// <summary>
    /// When a creature becomes an event creature, its remembered spawn biome is
    /// cleared and, if it is still at full health, its health is recomputed
    /// from the new base.
    /// </summary>
    [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.SetEventCreature))]
    public static class CreatureHealthEventCreaturePatch
    {
        static void Postfix(MonsterAI __instance, bool despawn)
        {
            if (!despawn)
                return;

            Character character = __instance.GetComponent<Character>();
            MobBiomeTracker tracker = __instance.GetComponent<MobBiomeTracker>();
            if (character == null || tracker == null)
                return;

            // The biome is cleared on every peer. Only the owner goes on to rewrite health.
            tracker.SpawnBiome = Heightmap.Biome.None;
            if (!character.m_nview.IsOwner())
                return;

            float maxHealth = character.GetMaxHealth();
            // A creature that has already taken damage keeps its current health and maximum.
            if (character.GetHealth() < maxHealth)
                return;

            // For example, a base of 200 at level 2 gives 400 for both the maximum and the current
            // health.
            float health = character.GetMaxHealthBase() * character.GetLevel();
            character.SetMaxHealth(health);
            character.SetHealth(health);
        }
    }
}
