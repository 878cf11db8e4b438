/*
 * Defines the small stat boosts shared across talent wheels. Each MinorType bundles localization
 * keys, a node id prefix, a cache key, a per-rank amount and the effect that writes that key.
 * MinorEffects holds six presets and an All array listing them.
 */
using Core;

namespace Talents.Shared
{
    /// <summary>
    /// Immutable descriptor. CacheKey and AmountPerRank repeat the arguments given to Effect, so
    /// when one side changes the other has to be changed by hand to match.
    /// </summary>
    public readonly struct MinorType
    {
        public readonly string NameKey;
        public readonly string DescKey;
        public readonly string IdPrefix;
        public readonly string CacheKey;
        public readonly float AmountPerRank;
        public readonly ITalentEffect Effect;

        public MinorType(string nameKey, string descKey, string idPrefix,
                         string cacheKey, float amountPerRank, ITalentEffect effect)
        {
            NameKey = nameKey;
            DescKey = descKey;
            IdPrefix = idPrefix;
            CacheKey = cacheKey;
            AmountPerRank = amountPerRank;
            Effect = effect;
        }
    }

    public static class MinorEffects
    {
        /// <summary>
        /// MinorStatPatches reads hp_pct as a fraction. A cache value of 0.03 would scale food
        /// health by 1.03.
        /// </summary>
        public static readonly MinorType Hp = new(
            nameKey: "tt_minor_hp_name",
            descKey: "tt_minor_hp_desc",
            idPrefix: "minor_hp",
            cacheKey: "hp_pct",
            amountPerRank: 0.015f,
            effect: new PercentStatEffect("hp_pct", 0.015f));

        public static readonly MinorType Stamina = new(
            nameKey: "tt_minor_stamina_name",
            descKey: "tt_minor_stamina_desc",
            idPrefix: "minor_stamina",
            cacheKey: "stamina_pct",
            amountPerRank: 0.015f,
            effect: new PercentStatEffect("stamina_pct", 0.015f));

        public static readonly MinorType CarryWeight = new(
            nameKey: "tt_minor_carry_name",
            descKey: "tt_minor_carry_desc",
            idPrefix: "minor_carry",
            cacheKey: "carry_weight_pct",
            amountPerRank: 0.01f,
            effect: new PercentStatEffect("carry_weight_pct", 0.01f));

        /// <summary>
        /// A negative amount lowers maximum adrenaline. MinorStatPatches multiplies it by 1 plus
        /// this value and clamps the result at zero.
        /// </summary>
        public static readonly MinorType Adrenaline = new(
            nameKey: "tt_minor_adrenaline_name",
            descKey: "tt_minor_adrenaline_desc",
            idPrefix: "minor_adrenaline",
            cacheKey: "adrenaline_pct",
            amountPerRank: -0.01f,
            effect: new PercentStatEffect("adrenaline_pct", -0.01f));

        /// <summary>
        /// Armor stores under passive_armor_multiplier rather than a _pct key. Nothing here
        /// multiplies it, unlike the hp, stamina, adrenaline and carry keys.
        /// </summary>
        public static readonly MinorType Armor = new(
            nameKey: "tt_minor_armor_name",
            descKey: "tt_minor_armor_desc",
            idPrefix: "minor_armor",
            cacheKey: "passive_armor_multiplier",
            amountPerRank: 0.015f,
            effect: new PercentStatEffect("passive_armor_multiplier", 0.015f));

        public static readonly MinorType PhysDamage = new(
            nameKey: "tt_minor_physdmg_name",
            descKey: "tt_minor_physdmg_desc",
            idPrefix: "minor_physdmg",
            cacheKey: "phys_dmg_pct",
            amountPerRank: 0.015f,
            effect: new PercentStatEffect("phys_dmg_pct", 0.015f));

        /// <summary>
        /// Lists each preset once, in declaration order. A new preset must be added here to be
        /// included in any iteration over All.
        /// </summary>
        public static readonly MinorType[] All =
        {
            Hp, Stamina, CarryWeight, Adrenaline, Armor, PhysDamage,
        };
    }
}
