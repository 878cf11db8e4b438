/*
 * Reduces the damage that non-player characters take by a share drawn from their biome and armor
 * tier. That share is then lowered by armor debuffs stored in the target's ZDO and by the local
 * attacker's talent penetration. OnCharacterDamagePrefix is the entry point: it calls
 * BlockedShare, which gets the base share from CreatureArmorDatabase.GetReduction and multiplies
 * each reduction into it. Debuffs are stored under fixed hashed keys, so PublishDebuff and
 * BlockedShare agree on where to look. The table's highest value is 0.45, the same as MaxShare.
 */
using System.Collections.Generic;
using Core;
using HarmonyLib;
using Integration;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace Balance
{
    /// <summary>
    /// Biome and armor-weight damage reduction on damage creatures take. Not a Harmony patch by itself.
    /// </summary>
    public static class CreatureArmor
    {
        /// <summary>Highest reduction share a creature can have.</summary>
        public static float MaxShare => 0.45f;

        // ZDO keys for armor debuffs on a target, identical on every client.
        public static readonly int ChainLightningDebuffKey = "tt_armor_debuff_chain_lightning".GetStableHashCode();
        public static readonly int HamstringDebuffKey = "tt_armor_debuff_hamstring".GetStableHashCode();

        /// <summary>Writes a debuff into the target's ZDO. A non-positive value clears the key.</summary>
        public static void PublishDebuff(Character target, int key, float reduction)
        {
            // A target without a network view, or whose view gives no ZDO, has nowhere to hold the
            // debuff, so the call does nothing.
            ZDO zdo = target != null && target.m_nview != null ? target.m_nview.GetZDO() : null;
            if (zdo == null)
                return;

            // Zero or a negative value clears instead of storing, so BlockedShare then reads 0 and
            // that debuff multiplies by 1; ClearFloat only writes when the key holds a nonzero
            // value.
            if (reduction > 0f)
                zdo.Set(key, reduction);
            else ZdoValues.ClearFloat(zdo, key);
        }

        /// <summary>
        /// Share of the damage the target's armor blocks, after the debuffs on the target and the
        /// attacker's penetration from talents.
        /// </summary>
        public static float BlockedShare(Character target, Player attacker, Skills.SkillType skill)
            => BlockedShare(CreatureArmorDatabase.GetReduction(target), target, attacker, skill);

        /// <param name="baseShare">The creature's reduction to use for this hit.</param>
        public static float BlockedShare(float baseShare, Character target, Player attacker, Skills.SkillType skill)
        {
            // Returns 0 when creature armor is switched off in config, when the base share is 0 or
            // less, or when there is no target, so 0 always means leave the hit alone.
            if (!JotunnConfig.CreatureArmorEnabled || baseShare <= 0f || target == null)
                return 0f;

            float share = baseShare;
            // Without a ZDO the debuff step is skipped and only penetration can lower the share.
            ZDO zdo = target.m_nview != null ? target.m_nview.GetZDO() : null;

            if (zdo != null)
            {
                // Each debuff is clamped to 0..1 and applied multiplicatively, not summed: Swamp
                // Medium 0.15 with a 0.2 chain lightning debuff and a 0.1 hamstring debuff gives
                // 0.15 × 0.8 × 0.9 = 0.108.
                share *= 1f - Mathf.Clamp01(zdo.GetFloat(ChainLightningDebuffKey, 0f));
                share *= 1f - Mathf.Clamp01(zdo.GetFloat(HamstringDebuffKey, 0f));
            }

            // Penetration scales what is left in the same way; with 0.5 penetration the 0.108
            // above becomes 0.054. A null attacker skips this step.
            if (attacker != null)
                share *= 1f - Mathf.Clamp01(Penetration(attacker, skill));

            // The final clamp keeps the share within 0..1 even when a caller passes a baseShare
            // above 1 to this overload.
            return Mathf.Clamp01(share);
        }

        /// <summary>
        /// Takes the larger of the two talent penetrations rather than their sum, so the sources do
        /// not stack; BlockedShare clamps the result to 0..1.
        /// </summary>
        public static float Penetration(Player attacker, Skills.SkillType skill)
            => Mathf.Max(
                Talents.Hunter.HunterDeadeyePatch.ArmorPenetration(attacker, skill),
                Talents.Valkyrie.ValkyrieWeaponFlowPatch.ArmorPenetration(attacker, skill));

        /// <summary>Prefix core for Character.RPC_Damage — scales every damage type of a hit on a creature by 1 - blocked share.</summary>
        public static void OnCharacterDamagePrefix(Character instance, HitData hit)
        {
            // Only non-player characters are scaled here, and a null hit or instance leaves the
            // damage unchanged.
            if (instance == null || instance.IsPlayer() || hit == null)
                return;

            // Only the local player's penetration counts.
            Player attacker = hit.GetAttacker() as Player;
            // Hits from remote players keep a null attacker, so they get no penetration; only the
            // table share and the target's debuffs apply. Creature attackers are not Players, so
            // the cast already gives them null.
            if (attacker != Player.m_localPlayer) attacker = null;

            float blocked = BlockedShare(instance, attacker, hit.m_skill);
            // No share to apply, so the hit passes through untouched.
            if (blocked <= 0f)
                return;

            // Example: a blocked share of 0.054 gives a pass of 0.946, so 100 slash becomes 94.6.
            float pass = 1f - blocked;
            // The ref alias writes straight into hit.m_damage, so the scaling lands on the hit
            // itself and not on a local copy.
            ref HitData.DamageTypes d = ref hit.m_damage;
            // These nine fields all get the same factor; any damage field not listed here keeps
            // its value.
            d.m_blunt *= pass;
            d.m_slash *= pass;
            d.m_pierce *= pass;
            d.m_fire *= pass;
            d.m_frost *= pass;
            d.m_lightning *= pass;
            d.m_poison *= pass;
            d.m_spirit *= pass;
            d.m_nonPlayer *= pass;
        }
    }

    /// <summary>
    /// Biome and armor-weight reduction table. Bosses count as Heavy; unlisted prefabs as Medium.
    /// </summary>
    internal static class CreatureArmorDatabase
    {
        /// <summary>Reduction share (0 to MaxShare) of the character.</summary>
        public static float GetReduction(Character character)
        {
            // Null and players always get 0, the same rule OnCharacterDamagePrefix applies before
            // it calls in.
            if (character == null || character.IsPlayer())
                return 0f;

            // The biome the creature spawned in when tracked, else the biome at its position.
            MobBiomeTracker tracker = character.GetComponent<MobBiomeTracker>();
            // Example: a creature tracked as spawned in Swamp keeps the Swamp share even after it
            // walks into Meadows; an untracked one uses the biome where it stands when hit.
            Heightmap.Biome biome = tracker != null ? tracker.SpawnBiome : Heightmap.FindBiome(character.transform.position);

            // Bosses skip the prefab table and are always Heavy, so a boss in one of the top-row
            // biomes gets 0.45.
            ArmorTier tier = character.IsBoss() ? ArmorTier.Heavy : GetTier(Utils.GetPrefabName(character.gameObject));

            return GetReduction(biome, tier);
        }

        private static float GetReduction(Heightmap.Biome biome, ArmorTier tier)
        {
            // Unarmored gives 0 in every biome, before the biome is even checked.
            if (tier == ArmorTier.Unarmored)
                return 0f;
            switch (biome)
            {
                // Meadows gives 0 for every tier, Heavy included.
                case Heightmap.Biome.Meadows: return 0f;
                case Heightmap.Biome.BlackForest: return Pick(tier, 0f, .05f, .10f);
                case Heightmap.Biome.Swamp: return Pick(tier, .05f, .15f, .25f);
                case Heightmap.Biome.Mountain: return Pick(tier, .10f, .25f, .35f);
                // These five biomes share the top row: Light 0.15, Medium 0.30, Heavy 0.45.
                case Heightmap.Biome.Plains:
                case Heightmap.Biome.AshLands:
                case Heightmap.Biome.DeepNorth:
                case Heightmap.Biome.Ocean:
                case Heightmap.Biome.Mistlands:
                    return Pick(tier, .15f, .30f, .45f);
                // Any biome value not listed above gives 0, whatever the tier.
                default: return 0f;
            }
        }

        /// <summary>Value for the tier; anything but Light and Medium gets the heavy value.</summary>
        private static float Pick(ArmorTier tier, float light, float medium, float heavy)
        {
            // The default arm covers Heavy and would also cover Unarmored, but Unarmored never
            // reaches it because GetReduction returns 0 first.
            switch (tier)
            {
                case ArmorTier.Light: return light;
                case ArmorTier.Medium: return medium;
                default: return heavy;
            }
        }

        private static ArmorTier GetTier(string prefabName)
        {
            // The lookup uses the dictionary's default case-sensitive comparer, so a name that
            // differs from a key only in letter case falls back to Medium.
            return _defaultTiers.TryGetValue(prefabName, out ArmorTier tier) ? tier : ArmorTier.Medium;
        }

        /// <summary>Armor weight per prefab. Unlisted prefabs -> Medium.</summary>
        private static readonly Dictionary<string, ArmorTier> _defaultTiers = new Dictionary<string, ArmorTier>
        {
            { "Neck", ArmorTier.Unarmored },
            { "Boar", ArmorTier.Unarmored },
            { "Greyling", ArmorTier.Unarmored },
            { "Greydwarf", ArmorTier.Light },
            { "Greydwarf_Shaman", ArmorTier.Light },
            { "Greydwarf_Elite", ArmorTier.Medium },
            { "Troll", ArmorTier.Heavy },
            { "Skeleton", ArmorTier.Light },
            { "Skeleton_NoArcher", ArmorTier.Light },
            { "Skeleton_Poison", ArmorTier.Light },
            { "TentaRoot", ArmorTier.Unarmored },
            { "Bjorn", ArmorTier.Medium },
            { "Blob", ArmorTier.Unarmored },
            { "BlobElite", ArmorTier.Light },
            { "Draugr", ArmorTier.Light },
            { "Draugr_Ranged", ArmorTier.Light },
            { "Draugr_Elite", ArmorTier.Medium },
            { "Ghost", ArmorTier.Unarmored },
            { "Leech", ArmorTier.Unarmored },
            { "Wraith", ArmorTier.Unarmored },
            { "Surtling", ArmorTier.Unarmored },
            { "Abomination", ArmorTier.Heavy },
            { "BogWitchKvastur", ArmorTier.Medium },
            { "Bat", ArmorTier.Unarmored },
            { "Hatchling", ArmorTier.Unarmored },
            { "BlobFrost", ArmorTier.Unarmored },
            { "Wolf", ArmorTier.Light },
            { "Wolf_cub", ArmorTier.Unarmored },
            { "Fenring", ArmorTier.Medium },
            { "Fenring_Cultist", ArmorTier.Medium },
            { "Fenring_Cultist_Hildir", ArmorTier.Medium },
            { "Fenring_Cultist_Hildir_nochest", ArmorTier.Medium },
            { "Geirrhafa", ArmorTier.Light },
            { "StoneGolem", ArmorTier.Heavy },
            { "Deathsquito", ArmorTier.Unarmored },
            { "Goblin", ArmorTier.Light },
            { "GoblinArcher", ArmorTier.Light },
            { "GoblinShaman", ArmorTier.Unarmored },
            { "GoblinBrute", ArmorTier.Medium },
            { "BlobTar", ArmorTier.Unarmored },
            { "Lox", ArmorTier.Heavy },
            { "Lox_calf", ArmorTier.Unarmored },
            { "Unbjorn", ArmorTier.Heavy },
            { "SeekerBrood", ArmorTier.Unarmored },
            { "Tick", ArmorTier.Unarmored },
            { "Mistile", ArmorTier.Unarmored },
            { "Hare", ArmorTier.Unarmored },
            { "Gjall", ArmorTier.Medium },
            { "Seeker", ArmorTier.Medium },
            { "SeekerBrute", ArmorTier.Heavy },
            { "Dverger", ArmorTier.Medium },
            { "DvergerMage", ArmorTier.Light },
            { "Charred_Archer", ArmorTier.Light },
            { "Charred_Archer_Fader", ArmorTier.Light },
            { "Charred_Mage", ArmorTier.Light },
            { "Charred_Melee", ArmorTier.Medium },
            { "Charred_Melee_Dyrnwyn", ArmorTier.Heavy },
            { "Charred_Melee_Fader", ArmorTier.Medium },
            { "Charred_Twitcher", ArmorTier.Unarmored },
            { "Charred_Twitcher_Fader", ArmorTier.Unarmored },
            { "Charred_Twitcher_Summoned", ArmorTier.Unarmored },
            { "BlobLava", ArmorTier.Unarmored },
            { "Morgen", ArmorTier.Heavy },
            { "Morgen_NonSleeping", ArmorTier.Heavy },
            { "Asksvin", ArmorTier.Light },
            { "Asksvin_hatchling", ArmorTier.Unarmored },
            { "Ulv", ArmorTier.Light },
            { "Volture", ArmorTier.Light },
            { "FallenValkyrie", ArmorTier.Medium },
            { "Serpent", ArmorTier.Heavy },
            { "BonemawSerpent", ArmorTier.Heavy },
            { "Skeleton_Hildir", ArmorTier.Light },
            { "Skeleton_Hildir_nochest", ArmorTier.Light },
            { "GoblinBruteBros", ArmorTier.Heavy },
            { "GoblinBruteBros_nochest", ArmorTier.Heavy },
            { "GoblinShaman_Hildir", ArmorTier.Unarmored },
            { "GoblinShaman_Hildir_nochest", ArmorTier.Unarmored },
        };
    }
}
