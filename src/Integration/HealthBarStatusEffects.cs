using System.Collections.Generic;
using BepInEx.Configuration;
using Talents.Berserker.Effects;
using Talents.Bulwark;
using Talents.Cultist;
using Talents.Cultist.Effects;
using Talents.Hunter;
using Talents.Hunter.Effects;
using Talents.Valkyrie;
using Talents.Warcaller;
using Talents.Warcaller.Effects;
using Talents.Warrior;
using Talents.Warrior.Effects;
using M2Core.UI;
using UnityEngine;

namespace Integration
{
    /// <summary>
    /// Tracked talent status effects shown above creature, player and boss health bars.
    /// The owner publishes each effect's active flag and expiry time on the character's ZDO,
    /// so every client can read them, even for creatures it isn't the owner of.
    /// </summary>
    internal static class HealthBarStatusEffects
    {
        /// <summary>
        /// All config entries stay null until Register runs.
        /// </summary>
        public static ConfigEntry<bool> ShowOnPlayers;
        public static ConfigEntry<bool> ShowOnCreatures;
        public static ConfigEntry<bool> ShowOnBosses;
        public static ConfigEntry<bool> ShowArmorBar;
        public static ConfigEntry<float> ArmorBarHeight;
        public static ConfigEntry<float> ArmorBarOffsetY;
        public static ConfigEntry<float> IconScale;
        public static ConfigEntry<float> IconSpacing;
        public static ConfigEntry<float> IconXOffset;
        public static ConfigEntry<float> IconYOffset;
        public static ConfigEntry<float> PlayerIconScale;
        public static ConfigEntry<float> PlayerIconSpacing;
        public static ConfigEntry<float> PlayerIconXOffset;
        public static ConfigEntry<float> PlayerIconYOffset;
        public static ConfigEntry<float> BossIconScale;
        public static ConfigEntry<float> BossIconSpacing;
        public static ConfigEntry<float> BossIconXOffset;
        public static ConfigEntry<float> BossIconYOffset;

        /// <summary>
        /// Hash is a status effect's name hash. IconId is either a talent icon id or "vanilla:"
        /// plus a vanilla sprite key. Persistent entries never get an expiry published.
        /// </summary>
        public readonly struct Entry
        {
            public readonly int Hash;
            public readonly string IconId;
            public readonly bool Persistent;
            public Entry(int hash, string iconId, bool persistent = false) { Hash = hash; IconId = iconId; Persistent = persistent; }
        }

        /// <summary>
        /// IsTemporary builds its lookup from this list, so adding or removing an entry also
        /// changes which effects publish an expiry.
        /// </summary>
        private static readonly List<Entry> _entries = new List<Entry>
        {
            // --- Warcaller ---
            // Persistent effects are flagged explicitly; the others leave persistent at its default of false.
            new Entry(SE_WarcallerFrostEmperor.Hash, "warcaller.frost_emperor", persistent: true), // tree's own sprite
            new Entry(SE_BulwarkBattleHardened.Hash, "bulwark.battle_hardened", persistent: true), // tree's own sprite
            new Entry(SE_WarcallerBannerBearerBuff.Hash, "warcaller.banner_bearer", persistent: true), // tree's own sprite
            new Entry(SE_WarcallerMarchBuff.Hash, "warcaller.battle_march", persistent: true), // tree's own sprite
            new Entry(SE_ValkyrieLethalPatience.Hash, "vanilla:skill_sneak", persistent: true), // vanilla sneak icon by name
            
            new Entry(SE_WarcallerDemoralize.Hash, "warcaller.demoralize"), // tree's own sprite
            new Entry(SE_WarcallerChainLightning.Hash, "warcaller.chain_lightning"), // tree's own sprite
            // --- Valkyrie ---
            new Entry(SE_ValkyrieCrippled.Hash, "valkyrie.cripple"), // tree's own sprite
            // --- Warrior ---
            new Entry(SE_Hamstrung.Hash, "warrior.hamstring"), // tree's own sprite
            new Entry(SE_WarriorImpale.Hash, "warrior.master_at_arms"), // tree's own sprite
            new Entry(SE_BulwarkWarden.Hash, "bulwark.warden"), // tree's own sprite

            // --- Valkyrie ---
            new Entry(SE_ValkyrieFlow.Hash, "valkyrie.weapon_flow"), // tree's own sprite

            // --- Hunter ---
            new Entry(SE_HunterMarked.Hash, "hunter.hunters_mark"), // tree's own sprite

            // --- Warcaller ---
            new Entry(SE_WarcallerLifeline.Hash, "warcaller.lifeline"), // tree's own sprite

            // --- Hunter ---
            new Entry(SE_HunterHitAndRun.Hash, "hunter.hit_and_run"), // tree's own sprite
            // --- Valkyrie ---
            new Entry(SE_ValkyrieShadowDash.Hash, "valkyrie.shadow_dash"), // tree's own sprite
            new Entry(SE_ValkyrieWeaponSwap.Hash, "valkyrie.weapon_swap"), // tree's own sprite
            new Entry(SE_ValkyrieFeint.Hash, "valkyrie.feint"), // tree's own sprite
            // --- Berserker ---
            new Entry(SE_BerserkerForgedInPain.Hash, "berserker.forged_in_pain"), // tree's own sprite
            // --- Warrior ---
            new Entry(SE_WarriorLastBastionInvuln.Hash, "warrior.last_bastion"), // tree's own sprite
            // --- Cultist ---
            new Entry(SE_CultistChilled.Hash, "se.cultist_chilled"), // tree's own sprite
            new Entry(SE_CultistFrozen.Hash, "se.cultist_frozen"), // tree's own sprite
            new Entry(SE_CultistCorroded.Hash, "se.cultist_corroded"), // tree's own sprite
        };

        /// <summary>
        /// Built lazily on the first IsTemporary call and never rebuilt afterwards.
        /// </summary>
        private static HashSet<int> _temporaryHashes;

        public static IReadOnlyList<Entry> Entries => _entries;

        /// <summary>
        /// True only for listed, non-persistent entries. An unlisted hash is false, so SyncExpiry
        /// ignores it.
        /// </summary>
        private static bool IsTemporary(int hash)
        {
            if (_temporaryHashes == null)
            {
                _temporaryHashes = new HashSet<int>();
                foreach (Entry entry in _entries)
                    if (!entry.Persistent) _temporaryHashes.Add(entry.Hash);
            }
            return _temporaryHashes.Contains(hash);
        }

        /// <summary>
        /// A talent icon id (e.g. <c>"warcaller.frost_emperor"</c>) resolves through <see cref="IconRegistry"/>;
        /// <c>"vanilla:<i>key</i>"</c> resolves a vanilla sprite by its key (e.g. <c>"skill_sneak"</c>).
        /// </summary>
        public static Sprite ResolveIcon(string iconId) => iconId.StartsWith("vanilla:")
            ? UiSprites.Get(iconId.Substring("vanilla:".Length))
            : IconRegistry.Get(iconId);

        /// <summary>
        /// Example: hash 12345 gives "tt_hbse_12345"; a negative hash keeps its minus sign. The
        /// active flag and the expiry use different prefixes, so their keys never collide.
        /// </summary>
        public static string ZdoKey(int hash) => "tt_hbse_" + hash;

        /// <summary>
        /// A null character, view or ZDO makes this do nothing. Unlike SyncExpiry, it has no owner
        /// check.
        /// </summary>
        public static void SyncActive(Character character, int hash, bool active)
        {
            ZDO zdo = character?.m_nview?.GetZDO();
            zdo?.Set(ZdoKey(hash), active);
        }

        public static string ExpiryZdoKey(int hash) => "tt_hbse_end_" + hash;

        /// <summary>
        /// For a temporary status effect (<c>m_ttl &gt; 0</c>), publishes its absolute
        /// expiry time (milliseconds) on the owner's character ZDO, so other clients can
        /// show how much time is left. Only the owner publishes, and only when the
        /// expiry has moved by at least 50 ms, to avoid needless ZDO updates.
        /// </summary>
        public static void SyncExpiry(StatusEffect se)
        {
            // A ttl of 0 or less means the effect has no countdown to publish.
            if (se == null || se.m_ttl <= 0f || ZNet.instance == null) return;
            if (!IsTemporary(se.NameHash())) return;
            ZNetView view = se.m_character != null ? se.m_character.m_nview : null;
            if (view == null || !view.IsValid()) return;
            // Only the owner writes, so clients never overwrite each other's expiry.
            if (!view.IsOwner()) return;
            string key = ExpiryZdoKey(se.NameHash());
            // Absolute network time in ms. Example: time 100.0 s plus 7.25 s remaining gives
            // 107250.
            long end = (long)((ZNet.instance.GetTimeSeconds() + se.GetRemaningTime()) * 1000.0);
            ZDO zdo = view.GetZDO();
            // Skip the write while it is within 50 ms of the stored value. The stored default of 0
            // means the first publish writes.
            if (System.Math.Abs(zdo.GetLong(key, 0) - end) < 50) return;
            zdo.Set(key, end);
        }

        /// Remaining seconds until the expiry published under <paramref name="expiryKey"/> via
        /// <see cref="SyncExpiry"/>, or null when nothing has been published.
        public static float? RemainingSeconds(ZDO zdo, string expiryKey)
        {
            // A stored value of 0 or less counts as never published and returns null.
            long end = zdo.GetLong(expiryKey, 0L);
            if (end <= 0 || ZNet.instance == null) return null;
            // Example: end 107250 at time 105.0 gives 2.25 s. The result goes negative once the
            // expiry has passed.
            return (float)((end / 1000.0) - ZNet.instance.GetTimeSeconds());
        }

        /// <summary>
        /// Binds every entry under the "HealthBar" section. Run it before anything reads these
        /// fields.
        /// </summary>
        public static void Register(ConfigFile config)
        {
            ShowOnPlayers = config.Bind(
                "HealthBar",
                "ShowStatusEffectsOnPlayers",
                true,
                "Also show tracked talent status effects above other players' health bars, not just creatures'.");
            ShowOnCreatures = config.Bind(
                "HealthBar",
                "ShowStatusEffectsOnCreatures",
                true,
                "Show tracked talent status effects above regular (non-boss) creatures' health bars.");
            ShowOnBosses = config.Bind(
                "HealthBar",
                "ShowStatusEffectsOnBosses",
                true,
                "Show tracked talent status effects above the boss health bar. Independent from ShowStatusEffectsOnCreatures.");

            // The armor bar has its own toggle, separate from the icon toggles above.
            ShowArmorBar = config.Bind(
                "HealthBar",
                "ShowCreatureArmorBar",
                true,
                "Show a grey bar under a creature's health bar whose length is the share of your hits its armor blocks.\n" +
                "Armor debuffs and your own armor penetration shrink it live.");
            ArmorBarHeight = config.Bind(
                "HealthBar",
                "CreatureArmorBarHeight",
                3f,
                "Height in pixels of the creature armor bar.");
            ArmorBarOffsetY = config.Bind(
                "HealthBar",
                "CreatureArmorBarOffsetY",
                1f,
                "Vertical offset in pixels of the creature armor bar from the health bar's bottom edge. Positive moves it up into the bar (closes the gap the bar sprite's padding leaves), negative moves it down.");

            // The plain Icon* settings cover regular creatures. Players and bosses use their own
            // sets below.
            IconScale = config.Bind(
                "HealthBar",
                "StatusEffectIconScale",
                0.25f,
                "Size of the status effect icons next to a health bar (1 = Valheim's own full status-bar icon size).");
            IconSpacing = config.Bind(
                "HealthBar",
                "StatusEffectIconSpacing",
                18f,
                "Horizontal distance in pixels between two status effect icons.");
            IconXOffset = config.Bind(
                "HealthBar",
                "StatusEffectIconOffsetX",
                -75f,
                "Horizontal offset in pixels of the status effect icons from the health bar's right edge.");
            IconYOffset = config.Bind(
                "HealthBar",
                "StatusEffectIconOffsetY",
                45f,
                "Vertical offset in pixels of the status effect icons, relative to the middle of the health bar. Positive moves up.");

            // Other players' bars use a different prefab, so these values are tuned separately.
            PlayerIconScale = config.Bind(
                "HealthBar",
                "PlayerStatusEffectIconScale",
                0.25f,
                "Same as StatusEffectIconScale, but only for other players' health bars (different prefab, may need different values).");
            PlayerIconSpacing = config.Bind(
                "HealthBar",
                "PlayerStatusEffectIconSpacing",
                18f,
                "Same as StatusEffectIconSpacing, but only for other players' health bars.");
            PlayerIconXOffset = config.Bind(
                "HealthBar",
                "PlayerStatusEffectIconOffsetX",
                -75f,
                "Same as StatusEffectIconOffsetX, but only for other players' health bars.");
            PlayerIconYOffset = config.Bind(
                "HealthBar",
                "PlayerStatusEffectIconOffsetY",
                45f,
                "Same as StatusEffectIconOffsetY, but only for other players' health bars.");

            // The boss bar uses larger defaults: scale 0.4 and spacing 30 instead of 0.25 and 18.
            BossIconScale = config.Bind(
                "HealthBar",
                "BossStatusEffectIconScale",
                0.4f,
                "Same as StatusEffectIconScale, but only for the boss health bar (different prefab, may need different values).");
            BossIconSpacing = config.Bind(
                "HealthBar",
                "BossStatusEffectIconSpacing",
                30f,
                "Same as StatusEffectIconSpacing, but only for the boss health bar.");
            BossIconXOffset = config.Bind(
                "HealthBar",
                "BossStatusEffectIconOffsetX",
                -65f,
                "Same as StatusEffectIconOffsetX, but only for the boss health bar.");
            BossIconYOffset = config.Bind(
                "HealthBar",
                "BossStatusEffectIconOffsetY",
                45f,
                "Same as StatusEffectIconOffsetY, but only for the boss health bar.");
        }

        /// <summary>
        /// Remaining effect duration in seconds at or below which an effect counts as about to expire.
        /// </summary>
        public const float ExpiryWarningSeconds = 3f;
    }
}
