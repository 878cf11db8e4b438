/*
 * Holds the health-bar icon settings, a fixed table of tracked talent status effects, and helpers
 * that publish an effect's state through the character's ZDO so other clients can show it.
 * Register binds every setting. Entries exposes the table, and ResolveIcon turns an entry's IconId
 * into a sprite. SyncActive writes an on/off flag, and SyncExpiry writes an absolute end time that
 * RemainingSeconds turns back into seconds left. Writers and readers agree only through the keys
 * built by ZdoKey and ExpiryZdoKey from the effect's name hash. The set of temporary hashes is
 * built from _entries on its first use, so the table must be complete before SyncExpiry or
 * IsTemporary runs.
 */
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Managers;
using UnityEngine;

namespace Integration
{
    /// <summary>
    /// Settings and shared data for showing tracked talent status effect icons next to
    /// health bars (creatures, bosses and other players), plus the ZDO helpers that sync
    /// an effect's active state and expiry time to other clients.
    /// </summary>
    internal static class HealthBarStatusEffects
    {
        /// <summary>
        /// Every ConfigEntry here is null until Register has run, so reading .Value earlier throws
        /// a NullReferenceException.
        /// </summary>
        public static ConfigEntry<bool> ShowOnPlayers;
        public static ConfigEntry<bool> ShowOnCreatures;
        public static ConfigEntry<bool> ShowOnBosses;
        public static ConfigEntry<bool> ShowArmorBar;
        public static ConfigEntry<float> ArmorBarHeight;
        public static ConfigEntry<float> ArmorBarOffsetY;
        /// <summary>
        /// There are three parallel sets of icon layout values: the unprefixed ones for regular
        /// creatures, the Player ones for other players' bars and the Boss ones for the boss bar.
        /// Each set holds a scale, a spacing and X/Y offsets in pixels.
        /// </summary>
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
        /// Pairs a status effect's name hash with the icon to draw for it. Fields are readonly, so
        /// an entry can't change after construction; Persistent defaults to false.
        /// </summary>
        public readonly struct Entry
        {
            /// <summary>
            /// This is compared with StatusEffect.NameHash() in IsTemporary, and it is also the
            /// number embedded in the ZDO keys.
            /// </summary>
            public readonly int Hash;
            /// <summary>
            /// Either "vanilla:" followed by a sprite name, or a key looked up in IconRegistry;
            /// ResolveIcon picks the route by the prefix.
            /// </summary>
            public readonly string IconId;
            public readonly bool Persistent;
            public Entry(int hash, string iconId, bool persistent = false) { Hash = hash; IconId = iconId; Persistent = persistent; }
        }

        /// <summary>
        /// This is a read-only view over the live list, not a copy.
        /// </summary>
        public static IReadOnlyList<Entry> Entries => _entries;

        // Persistent entries have no timer, so their expiry is never synced.
        private static readonly List<Entry> _entries = new List<Entry>
        {
            new Entry(Talents.Warcaller.Effects.SE_WarcallerFrostEmperor.Hash, "warcaller.frost_emperor", persistent: true),
            new Entry(Talents.Bulwark.SE_BulwarkBattleHardened.Hash, "bulwark.battle_hardened", persistent: true),
            new Entry(Talents.Warcaller.Effects.SE_WarcallerBannerBearerBuff.Hash, "warcaller.banner_bearer", persistent: true),
            new Entry(Talents.Warcaller.Effects.SE_WarcallerMarchBuff.Hash, "warcaller.battle_march", persistent: true),
            new Entry(Talents.Valkyrie.SE_ValkyrieLethalPatience.Hash, "vanilla:skill_sneak", persistent: true),
            new Entry(Talents.Warcaller.Effects.SE_WarcallerDemoralize.Hash, "warcaller.demoralize"),
            new Entry(Talents.Warcaller.Effects.SE_WarcallerChainLightning.Hash, "warcaller.chain_lightning"),
            new Entry(Talents.Valkyrie.SE_ValkyrieCrippled.Hash, "valkyrie.cripple"),
            new Entry(Talents.Warrior.Effects.SE_Hamstrung.Hash, "warrior.hamstring"),
            new Entry(Talents.Warrior.Effects.SE_WarriorImpale.Hash, "warrior.master_at_arms"),
            new Entry(Talents.Bulwark.SE_BulwarkWarden.Hash, "bulwark.warden"),
            new Entry(Talents.Valkyrie.SE_ValkyrieFlow.Hash, "valkyrie.weapon_flow"),
            new Entry(Talents.Warcaller.Effects.SE_WarcallerLifeline.Hash, "warcaller.lifeline"),
            new Entry(Talents.Hunter.SE_HunterHitAndRun.Hash, "hunter.hit_and_run"),
            new Entry(Talents.Valkyrie.SE_ValkyrieShadowDash.Hash, "valkyrie.shadow_dash"),
            new Entry(Talents.Valkyrie.SE_ValkyrieWeaponSwap.Hash, "valkyrie.weapon_swap"),
            new Entry(Talents.Valkyrie.SE_ValkyrieFeint.Hash, "valkyrie.feint"),
            new Entry(Talents.Berserker.Effects.SE_BerserkerForgedInPain.Hash, "berserker.forged_in_pain"),
            new Entry(Talents.Warrior.SE_WarriorLastBastionInvuln.Hash, "warrior.last_bastion"),
        };

        // Hashes of the non-persistent entries, built lazily; only these get their expiry synced.
        private static HashSet<int> _temporaryHashes;
        /// <summary>
        /// Example: the hash of SE_WarcallerDemoralize (not persistent) gives true, while
        /// SE_WarcallerFrostEmperor (persistent) gives false. A hash that isn't in the table also
        /// gives false, so untracked effects never get an expiry key.
        /// </summary>
        private static bool IsTemporary(int hash)
        {
            // The set is built once on the first call and never rebuilt, so later changes to
            // _entries would not be reflected.
            if (_temporaryHashes == null)
            {
                _temporaryHashes = new HashSet<int>();
                foreach (var e in _entries) if (!e.Persistent) _temporaryHashes.Add(e.Hash);
            }
            // The hash set makes this lookup constant-time, which matters because SyncExpiry can
            // be called often.
            return _temporaryHashes.Contains(hash);
        }

        /// <summary>Resolves an entry's IconId: "vanilla:" prefix → a sprite looked up by name
        /// through Jotunn's GUIManager, anything else → our own icon via IconRegistry.</summary>
        public static Sprite ResolveIcon(string iconId)
        {
            // Example: "vanilla:skill_sneak" becomes GetSprite("skill_sneak"), while
            // "warcaller.lifeline" becomes IconRegistry.Get("warcaller.lifeline"). The prefix test
            // is case-sensitive, and a null result from either lookup is passed straight back to
            // the caller.
            return iconId.StartsWith("vanilla:")
                ? GUIManager.Instance.GetSprite(iconId.Substring("vanilla:".Length))
                : IconRegistry.Get(iconId);
        }

        // ZDO key holding whether an effect is active on a character.
        public static string ZdoKey(int hash) => "tt_hbse_" + hash;
        /// <summary>Writes the effect's active state to the character's ZDO, if it has one.</summary>
        public static void SyncActive(Character character, int hash, bool active)
        {
            // The null-conditional chain makes the call a no-op when the character, its network
            // view or its ZDO is missing.
            var zdo = character?.m_nview?.GetZDO();
            // Example: hash 12345 gives the key "tt_hbse_12345".
            zdo?.Set(ZdoKey(hash), active);
        }

        /// <summary>ZDO key holding the absolute end time (network time, in ms) of a temporary entry.</summary>
        public static string ExpiryZdoKey(int hash) => "tt_hbse_end_" + hash;
        /// <summary>Writes the end time of a temporary tracked effect to its character's ZDO.
        /// Only the ZDO's owner writes, and only when the stored value differs by at least 50 ms.</summary>
        public static void SyncExpiry(StatusEffect se)
        {
            // An effect with m_ttl of 0 or less has no timer, so there is no end time to publish.
            // Without ZNet there is no shared clock to measure one against.
            if (se == null || se.m_ttl <= 0f || ZNet.instance == null) return;
            // Persistent entries and effects missing from the table stop here.
            if (!IsTemporary(se.NameHash())) return;
            var nview = se.m_character != null ? se.m_character.m_nview : null;
            // Only the client that owns the character's view writes, so a single client sets the
            // value and the others just read it.
            if (nview == null || !nview.IsValid() || !nview.IsOwner()) return;
            string key = ExpiryZdoKey(se.NameHash());
            // The end time is absolute: network time plus seconds remaining, in ms. Example:
            // network time 1200.25 s with 4.5 s left gives (1200.25 + 4.5) × 1000 = 1,204,750.
            // Readers can then count down locally without a new write each frame.
            long wallEndMs = (long)((ZNet.instance.GetTimeSeconds() + se.GetRemaningTime()) * 1000d);
            var zdo = nview.GetZDO();
            // A missing key reads as 0, so the first call writes. Example: a stored 1,204,750
            // against a new 1,204,780 differs by 30 and is skipped. A refreshed effect ending at
            // 1,210,000 is written, so near-identical values are not re-sent on every call.
            if (Math.Abs(zdo.GetLong(key, 0L) - wallEndMs) < 50L) return;
            zdo.Set(key, wallEndMs);
        }

        /// <summary>Remaining seconds computed from the synced end time, or null when no
        /// end time is stored or there is no network instance. May be negative once expired.</summary>
        public static float? RemainingSeconds(ZDO zdo, string expiryKey)
        {
            // 0 doubles as "never set", which is why zero and negative values return null below.
            long wallEndMs = zdo.GetLong(expiryKey, 0L);
            if (wallEndMs <= 0L || ZNet.instance == null) return null;
            // Example: stored 1,204,750 with the network time now at 1202.0 s gives 1204.75 −
            // 1202.0 = 2.75 s. After the end time passes the result goes negative rather than
            // being clamped.
            return (float)(wallEndMs / 1000d - ZNet.instance.GetTimeSeconds());
        }

        /// <summary>
        /// All settings go under the "HealthBar" section. The defaults given here only apply when a
        /// key is absent from the config file; otherwise the saved value is used.
        /// </summary>
        public static void Register(ConfigFile config)
        {
            ShowOnPlayers = config.Bind("HealthBar", "ShowStatusEffectsOnPlayers", true, "Also show tracked talent status effects above other players' health bars, not just creatures'.");
            ShowOnCreatures = config.Bind("HealthBar", "ShowStatusEffectsOnCreatures", true, "Show tracked talent status effects above regular (non-boss) creatures' health bars.");
            ShowOnBosses = config.Bind("HealthBar", "ShowStatusEffectsOnBosses", true, "Show tracked talent status effects above the boss health bar. Independent from ShowStatusEffectsOnCreatures.");
            ShowArmorBar = config.Bind("HealthBar", "ShowCreatureArmorBar", true, "Show a grey bar under a creature's health bar whose length is the share of your hits its armor blocks.\nArmor debuffs and your own armor penetration shrink it live.");
            ArmorBarHeight = config.Bind("HealthBar", "CreatureArmorBarHeight", 3f, "Height in pixels of the creature armor bar.");
            ArmorBarOffsetY = config.Bind("HealthBar", "CreatureArmorBarOffsetY", 1f, "Vertical offset in pixels of the creature armor bar from the health bar's bottom edge. Positive moves it up into the bar (closes the gap the bar sprite's padding leaves), negative moves it down.");
            // Icon size is a factor of the game's own status-bar icon size, so 0.25 draws icons at
            // a quarter of that size.
            IconScale = config.Bind("HealthBar", "StatusEffectIconScale", 0.25f, "Size of the status effect icons next to a health bar (1 = Valheim's own full status-bar icon size).");
            IconSpacing = config.Bind("HealthBar", "StatusEffectIconSpacing", 18f, "Horizontal distance in pixels between two status effect icons.");
            IconXOffset = config.Bind("HealthBar", "StatusEffectIconOffsetX", -75f, "Horizontal offset in pixels of the status effect icons from the health bar's right edge.");
            IconYOffset = config.Bind("HealthBar", "StatusEffectIconOffsetY", 45f, "Vertical offset in pixels of the status effect icons, relative to the middle of the health bar. Positive moves up.");
            PlayerIconScale = config.Bind("HealthBar", "PlayerStatusEffectIconScale", 0.25f, "Same as StatusEffectIconScale, but only for other players' health bars (different prefab, may need different values).");
            PlayerIconSpacing = config.Bind("HealthBar", "PlayerStatusEffectIconSpacing", 18f, "Same as StatusEffectIconSpacing, but only for other players' health bars.");
            PlayerIconXOffset = config.Bind("HealthBar", "PlayerStatusEffectIconOffsetX", -75f, "Same as StatusEffectIconOffsetX, but only for other players' health bars.");
            PlayerIconYOffset = config.Bind("HealthBar", "PlayerStatusEffectIconOffsetY", 45f, "Same as StatusEffectIconOffsetY, but only for other players' health bars.");
            BossIconScale = config.Bind("HealthBar", "BossStatusEffectIconScale", 0.4f, "Same as StatusEffectIconScale, but only for the boss health bar (different prefab, may need different values).");
            BossIconSpacing = config.Bind("HealthBar", "BossStatusEffectIconSpacing", 30f, "Same as StatusEffectIconSpacing, but only for the boss health bar.");
            BossIconXOffset = config.Bind("HealthBar", "BossStatusEffectIconOffsetX", -65f, "Same as StatusEffectIconOffsetX, but only for the boss health bar.");
            BossIconYOffset = config.Bind("HealthBar", "BossStatusEffectIconOffsetY", 45f, "Same as StatusEffectIconOffsetY, but only for the boss health bar.");
        }

        /// <summary>
        /// This threshold is in seconds, the same unit that RemainingSeconds returns.
        /// </summary>
        public const float ExpiryWarningSeconds = 3f;
    }
}
