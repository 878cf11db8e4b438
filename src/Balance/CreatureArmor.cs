using System;
using HarmonyLib;
using Integration;
using SkillsReworked.Systems.Progression;
using UnityEngine;

namespace Balance
{
    // Creature armor, percentage form.
    //
    // The creature is worth a percentage: hits deal (100 - a)% of what they
    // would have dealt. A percentage is size-agnostic — 50% is half whether the
    // hit is 100 or 1,000.
    //
    // While one of the armor debuffs runs on the target, its strength cuts the
    // share:
    //   • Warcaller chain lightning
    //   • Warrior hamstring
    //   • Cultist corrosion
    //
    // The attacker's penetration then cuts what is left: Hunter Dead Eye and
    // Valkyrie Weapon Flow.
    public static class CreatureArmor
    {
        /// <summary>
        /// The largest share any biome can reach.
        /// </summary>
        public static readonly float MaxShare = HighestShare();

        /// <summary>
        /// This runs once, when the class initializes. Configured shares that change afterwards do
        /// not move MaxShare.
        /// </summary>
        private static float HighestShare()
        {
            float max = 0f;
            foreach (Heightmap.Biome biome in
                     Enum.GetValues(typeof(Heightmap.Biome)))
                max = Mathf.Max(max, TalentConfig.CreatureArmorShare(biome));
            return max;
        }

        /// <summary>
        /// Writes a debuff's armor reduction onto the target's ZDO. The value is
        /// rewritten only when it changes; a reduction of zero or less clears it.
        /// </summary>
        public static void PublishDebuff(Character target, int key, float reduction)
        {
            ZDO zdo = target != null && target.m_nview != null ? target.m_nview.GetZDO() : null;
            if (zdo == null)
                return;

            if (reduction > 0f)
            {
                // A stored value within float tolerance of the new one is left as it is.
                if (!Mathf.Approximately(zdo.GetFloat(key, 0f), reduction))
                    zdo.Set(key, reduction);
            }
            else
            {
                // A zero or negative reduction removes the key instead of storing it.
                Core.ZdoValues.ClearFloat(zdo, key);
            }
        }

        /// <summary>
        /// The ZDO float keys holding the armor reduction of each debuff.
        /// </summary>
        public static readonly int ChainLightningDebuffKey = "tt_armor_debuff_chain_lightning".GetStableHashCode();
        public static readonly int HamstringDebuffKey = "tt_armor_debuff_hamstring".GetStableHashCode();
        public static readonly int CorrosionDebuffKey = "tt_armor_debuff_corrosion".GetStableHashCode();

        // Each reduction key paired with the ZDO expiry key of its status effect,
        // as the health bar's helpers compute it.
        private static readonly (int key, string endKey)[] Debuffs =
        {
            (ChainLightningDebuffKey,
                HealthBarStatusEffects.ExpiryZdoKey(Talents.Warcaller.Effects.SE_WarcallerChainLightning.Hash)),
            (HamstringDebuffKey,
                HealthBarStatusEffects.ExpiryZdoKey(Talents.Warrior.Effects.SE_Hamstrung.Hash)),
            (CorrosionDebuffKey,
                HealthBarStatusEffects.ExpiryZdoKey(Talents.Cultist.Effects.SE_CultistCorroded.Hash)),
        };

        /// <summary>
        /// The creature's take on each hit, minus whatever debuff is running and
        /// the attacker's penetration.
        /// </summary>
        public static float BlockedShare(Character target, Player attacker, Skills.SkillType skill) =>
            BlockedShare(CreatureArmorDatabase.GetShare(target), target, attacker, skill);

        /// <summary>
        /// The same, with the creature's base share already looked up.
        /// </summary>
        public static float BlockedShare(float baseShare, Character target, Player attacker, Skills.SkillType skill)
        {
            // When armor is disabled, the target has no share, or there is no target, the whole
            // hit passes.
            if (!TalentConfig.CreatureArmorEnabled || baseShare <= 0f || target == null)
                return 0f;

            float blocked = baseShare;

            ZDO zdo = target.m_nview != null ? target.m_nview.GetZDO() : null;
            if (zdo != null)
            {
                // Debuffs multiply rather than add. A share of 0.4 under two running 0.5 debuffs
                // blocks 0.4 × 0.5 × 0.5 = 0.1.
                foreach ((int key, string endKey) in Debuffs)
                {
                    // Clamped so a reduction never inverts the damage.
                    if (IsRunning(zdo, endKey))
                        blocked *= 1f - Mathf.Clamp01(zdo.GetFloat(key, 0f));
                }
            }

            // With no attacker, penetration is skipped. For example, 0.2 blocked under 0.25
            // penetration becomes 0.15.
            if (attacker != null)
                blocked *= 1f - Mathf.Clamp01(Penetration(attacker, skill));

            // A configured share above 1 still blocks at most the whole hit.
            return Mathf.Clamp01(blocked);
        }

        // A marker whose clock has run out is inert.
        private static bool IsRunning(ZDO zdo, string endKey)
        {
            // A missing expiry counts as not running, so a stale reduction value is ignored.
            return HealthBarStatusEffects.RemainingSeconds(zdo, endKey) is float left && left > 0f;
        }

        // The two sources combine as independent multipliers.
        public static float Penetration(Player attacker, Skills.SkillType skill)
        {
            float bow  = Mathf.Clamp01(Talents.Hunter.HunterDeadeyePatch.ArmorPenetration(attacker, skill));
            float melee = Mathf.Clamp01(Talents.Valkyrie.ValkyrieWeaponFlowPatch.ArmorPenetration(attacker, skill));
            // For example, bow 0.3 and melee 0.5 give 1 − 0.7 × 0.5 = 0.65. The result never
            // exceeds 1, even when both sources are at full strength.
            return 1f - (1f - bow) * (1f - melee);
        }

        /// <summary>
        /// The fraction of a hit that gets through the creature's armor. Players,
        /// a missing target and a missing hit pass 1.
        /// </summary>
        public static float HitKeep(Character target, HitData hit)
        {
            if (target == null || target.IsPlayer() || hit == null)
                return 1f;

            // Penetration is only counted for the local player's own hits.
            Player attacker = hit.GetAttacker() as Player;
            // Hits from other players still meet the creature's armor, but their penetration is
            // dropped.
            if (attacker != Player.m_localPlayer)
                attacker = null;

            return 1f - BlockedShare(target, attacker, hit.m_skill);
        }

        // Scale every damage type by the kept fraction, so anything reading the
        // summed type values sees the damage that actually landed.
        //
        // Runs from CreatureArmorPatch's prefix on Character.Damage.
        public static bool Apply(Character target, HitData hit)
        {
            float keep = HitKeep(target, hit);
            // When nothing is blocked, Apply returns false so the patch stores no state to
            // restore.
            if (keep >= 1f)
                return false;

            // Taken by ref, so each scaling below writes into the hit's own field.
            ref HitData.DamageTypes d = ref hit.m_damage;
            d.m_blunt     *= keep;
            d.m_slash     *= keep;
            d.m_pierce    *= keep;
            d.m_fire      *= keep;
            d.m_frost     *= keep;
            d.m_lightning *= keep;
            d.m_poison    *= keep;
            d.m_spirit    *= keep;
            d.m_nonPlayer *= keep;
            return true;
        }
    }

    /// <summary>
    /// Applies creature armor for the duration of Character.Damage and puts the
    /// hit's original damage back afterwards.
    /// </summary>
    [HarmonyPatch(typeof(Character), nameof(Character.Damage))]
    internal static class CreatureArmorPatch
    {
        /// <summary>
        /// Priority.Last makes this prefix run after the other prefixes, so they see the full
        /// damage.
        /// </summary>
        [HarmonyPriority(Priority.Last)]
        static void Prefix(Character __instance, HitData hit, out HitData.DamageTypes? __state)
        {
            // The copy is taken before Apply scales the hit, so it holds the unarmored damage.
            HitData.DamageTypes original = hit != null ? hit.m_damage : default(HitData.DamageTypes);
            // A null state means Apply changed nothing and the postfix restores nothing.
            __state = CreatureArmor.Apply(__instance, hit) ? original : (HitData.DamageTypes?)null;
        }

        /// <summary>
        /// Priority.First restores the damage before any other postfix reads the hit.
        /// </summary>
        [HarmonyPriority(Priority.First)]
        static void Postfix(HitData hit, HitData.DamageTypes? __state)
        {
            if (__state.HasValue && hit != null)
                hit.m_damage = __state.Value;
        }
    }
}
