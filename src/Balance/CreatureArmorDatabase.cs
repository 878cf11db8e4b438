using Integration;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace Balance
{
    // Built from the same biome classification the XP/coin reward uses
    // (LevelXpCalculator.GetMobBiome), so armor shares and creature rewards
    // always agree.
    internal static class CreatureArmorDatabase
    {
        /// <summary>
        /// The creature's biome bucket, as the reward calculator classifies it.
        /// </summary>
        public static Heightmap.Biome GetBiome(Character character) =>
            LevelXpCalculator.GetMobBiome(character);

        /// <summary>
        /// A null target and players carry no armor. Creatures take their biome's configured share.
        /// </summary>
        public static float GetShare(Character character)
        {
            if (character == null || character.IsPlayer())
                return 0f;

            return TalentConfig.CreatureArmorShare(GetBiome(character));
        }
    }
}
