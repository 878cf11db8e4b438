/*
 * Holds fixed combat tuning numbers: two stagger damage multipliers, a weapon block skill factor,
 * a switch that turns creature armor on, and three per-biome lookups for creature armor share,
 * creature health factor and armor effectiveness.
 */
using Talents.Shared;

namespace Integration;

/// <summary>
/// All members are constants or pure switches, so each result depends only on the biome passed in.
/// Biomes not listed fall to the default arm: armor share 0, health factor 1 and effectiveness 1.
/// Meadows appears only in the health switch, so it gets a 1.1 health factor, no armor share and
/// full effectiveness.
/// </summary>
internal static class TalentConfig
{
    /// <summary>
    /// A flat 1.5 stagger damage multiplier. StaggerDamageMultiplierMax below holds 2.0 as a
    /// separate value.
    /// </summary>
    public const float StaggerDamageMultiplier = 1.50f;

    public const float StaggerDamageMultiplierMax = 2.0f;

    /// <summary>
    /// Because this is 0, any term scaled by it adds nothing.
    /// </summary>
    public const float WeaponBlockSkillFactor = 0f;

    /// The share of a creature's armor, by biome.
    public static float CreatureArmorShare(Heightmap.Biome biome) => biome switch
    {
        Heightmap.Biome.BlackForest        => 0.09f,
        Heightmap.Biome.Swamp              => 0.10f,
        Heightmap.Biome.Plains             => 0.24f,
        Heightmap.Biome.Mistlands          => 0.27f,
        Heightmap.Biome.Ocean              => 0.24f,
        Heightmap.Biome.Mountain           => 0.20f,
        Heightmap.Biome.DeepNorth          => 0.31f,
        Heightmap.Biome.AshLands           => 0.29f,
        _ => 0f,
    };

    /// A creature's health factor, by biome.
    public static float CreatureHealthFactor(Heightmap.Biome biome) => biome switch
    {
        Heightmap.Biome.Meadows            => 1.1f,
        Heightmap.Biome.BlackForest        => 1.15f,
        Heightmap.Biome.Swamp              => 1.2f,
        Heightmap.Biome.Plains             => 1.3f,
        Heightmap.Biome.Mistlands          => 1.35f,
        Heightmap.Biome.Ocean              => 1.3f,
        Heightmap.Biome.Mountain           => 1.25f,
        Heightmap.Biome.DeepNorth          => 1.45f,
        Heightmap.Biome.AshLands           => 1.4f,
        _ => 1f,
    };

    /// Effectiveness of armor reduction.
    public static float ArmorEffectiveness(Heightmap.Biome biome) => biome switch
    {
        Heightmap.Biome.BlackForest        => 0.91f,
        Heightmap.Biome.Swamp              => 0.90f,
        Heightmap.Biome.Plains             => 0.76f,
        Heightmap.Biome.Mistlands          => 0.73f,
        Heightmap.Biome.Ocean              => 0.76f,
        Heightmap.Biome.Mountain           => 0.8f,
        Heightmap.Biome.DeepNorth          => 0.68f,
        Heightmap.Biome.AshLands           => 0.71f,
        _ => 1f,
    };

    /// <summary>
    /// This is static readonly rather than const, so its value is read at runtime and not copied
    /// into the code that uses it.
    /// </summary>
    public static readonly bool CreatureArmorEnabled = true;
}
