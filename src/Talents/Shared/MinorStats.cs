/*
 * Declares the minor talent table and the hooks that apply its cached totals. Each MinorType pairs
 * a stat id, text keys and a cache key with an ITalentEffect that writes that same key into a
 * player's TalentCache. The hooks read the totals back through TalentRuntimeService. They fold
 * them into food-derived health, stamina and eitr, and into maximum adrenaline. A missing cache
 * entry reads as 0, which leaves each value unchanged.
 */
using HarmonyLib;
using Core;

namespace Talents.Shared
{
    public readonly struct MinorType
    {
        public readonly string StatId;
        public readonly string DescKey;
        public readonly string IdPrefix;
        public readonly string CacheKey;
        public readonly float AmountPerRank;
        public readonly ITalentEffect Effect;

        /// <summary>
        /// Looked up through StatCatalog on every read rather than stored, so the name follows
        /// whatever the catalog holds for StatId.
        /// </summary>
        public string NameKey => StatCatalog.Stat(StatId).NameKey;

        public MinorType(string statId, string descKey, string idPrefix, string cacheKey, float amountPerRank, ITalentEffect effect)
        {
            StatId = statId;
            DescKey = descKey;
            IdPrefix = idPrefix;
            CacheKey = cacheKey;
            AmountPerRank = amountPerRank;
            Effect = effect;
        }
    }

    // Minor talents: one stat each. `AmountPerRank` is in the stat's own unit
    // (a fraction for percent stats, raw points for flat ones).
    public static class MinorEffects
    {
        public const float StatMidFactor = 3f;

        /// <summary>
        /// Cache key and amount are written twice, once on the MinorType and once on its effect.
        /// The hooks read MinorType.CacheKey while the effect writes its own key, so the two must
        /// match or the bonus lands where no hook looks.
        /// </summary>
        public static readonly MinorType Hp = new MinorType(
            "health", "tt_minor_hp_desc",
            "minor_hp", "hp_pct", 0.0075f, new PercentStatEffect("hp_pct", 0.0075f));

        public static readonly MinorType Stamina = new MinorType(
            "stamina", "tt_minor_stamina_desc",
            "minor_stamina", "stamina_pct", 0.0075f, new PercentStatEffect("stamina_pct", 0.0075f));

        public static readonly MinorType CarryWeight = new MinorType(
            "max_carry_weight", "tt_minor_carry_desc",
            "minor_carry", "carry_weight_flat", 2f, new FlatStatEffect("carry_weight_flat", 2f));

        public static readonly MinorType Adrenaline = new MinorType(
            "adrenaline", "tt_minor_adrenaline_desc",
            "minor_adrenaline", "adrenaline_pct", -0.005f, new PercentStatEffect("adrenaline_pct", -0.005f));

        public static readonly MinorType Armor = new MinorType(
            "armour", "tt_minor_armor_desc",
            "minor_armor", "passive_armor_multiplier", 0.0075f, new PercentStatEffect("passive_armor_multiplier", 0.0075f));

        public static readonly MinorType PhysDamage = new MinorType(
            "physical_damage", "tt_minor_physdmg_desc",
            "minor_physdmg", "phys_dmg_pct", 0.0075f, new PercentStatEffect("phys_dmg_pct", 0.0075f));

        public static readonly MinorType AttackSpeed = new MinorType(
            "attack_speed", "tt_minor_attackspeed_desc",
            "minor_attackspeed", "attack_speed_pct", 0.004f, new PercentStatEffect("attack_speed_pct", 0.004f));

        public static readonly MinorType ElementalDamage = new MinorType(
            "elemental_damage", "tt_minor_elemental_desc",
            "minor_elemental", "elemental_dmg_pct", 0.0075f, new PercentStatEffect("elemental_dmg_pct", 0.0075f));

        public static readonly MinorType Eitr = new MinorType(
            "eitr", "tt_minor_eitr_desc",
            "minor_eitr", "eitr_flat", 2f, new FlatStatEffect("eitr_flat", 2f));

        /// <summary>
        /// Zero amount, a no-op effect, and left out of All.
        /// </summary>
        public static readonly MinorType Placeholder = new MinorType(
            "placeholder", "tt_minor_placeholder_desc",
            "minor_placeholder", "talent_placeholder", 0f, NoOpEffect.Instance);

        public static readonly MinorType[] All = new[] { Hp, Stamina, CarryWeight, Adrenaline, Armor, PhysDamage, AttackSpeed, ElementalDamage, Eitr };
    }

    // Scales the food-derived hp/stamina by their percent bonus, adds the flat
    // eitr bonus, and scales max adrenaline.
    public static class MinorStatPatches
    {
        public static void OnPlayerGetTotalFoodValuePostfix(Player instance, ref float hp, ref float stamina, ref float eitr)
        {
            // Uses Get, where the adrenaline hook below uses GetCached and returns early on null.
            TalentRuntime runtime = TalentRuntimeService.Get(instance);
            // Percent totals multiply: 4 ranks of Hp put 4 × 0.0075 = 0.03 in the cache, so 100
            // food health becomes 103. Eitr is added instead, so 3 ranks give +6.
            hp      = hp      * (1f + runtime.Cache.GetFloat(MinorEffects.Hp.CacheKey, 0f));
            stamina = stamina * (1f + runtime.Cache.GetFloat(MinorEffects.Stamina.CacheKey, 0f));
            eitr    = eitr             + runtime.Cache.GetFloat(MinorEffects.Eitr.CacheKey, 0f);
        }

        [HarmonyPatch(typeof(Player), "GetMaxAdrenaline")]
        public static class AdrenalinePatch
        {
            // Never lets the scaled maximum drop below zero.
            private static void Postfix(Player __instance, ref float __result)
            {
                TalentRuntime runtime = TalentRuntimeService.GetCached(__instance);
                if (runtime == null)
                {
                    return;
                }

                // The per-rank amount is negative, so ranks shrink the maximum: 4 ranks give -0.02
                // and turn 100 into 98. The factor only goes negative once the cached total is
                // below -1.
                __result *= 1f + runtime.Cache.GetFloat(MinorEffects.Adrenaline.CacheKey, 0f);
                if (__result < 0f)
                {
                    __result = 0f;
                }
            }
        }

    }
}
