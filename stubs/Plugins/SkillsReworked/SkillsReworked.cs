// Stand-in for SkillsReworked (a sibling plug-in with character levels, prestige, boss progress and
// kill credit): its public API, answered from the state it keeps per player in the player's saved
// custom data, which the host raises through the setters below as that plug-in's levelling would.
using System;
using System.Globalization;
using SkillsReworked.Systems.Rewards;
using UnityEngine;

namespace SkillsReworked.Api
{
    public static class SkillsReworkedApi
    {
        private const string LevelKey = "SkillsReworked_Level";
        private const string PrestigeKey = "SkillsReworked_Prestige";
        private const string BossesKey = "SkillsReworked_DefeatedBosses";
        private const string CreditKey = "SkillsReworked_DamageCreditPeer";

        public static int GetLevel(Player player) => Read(player, LevelKey);
        public static int GetPrestigeLevel(Player player) => Read(player, PrestigeKey);
        public static int GetDefeatedBossCount(Player player) => Read(player, BossesKey);

        public static void SetLevel(Player player, int level) => Write(player, LevelKey, level);
        public static void SetPrestigeLevel(Player player, int prestige) => Write(player, PrestigeKey, prestige);
        public static void SetDefeatedBossCount(Player player, int bosses) => Write(player, BossesKey, bosses);

        /// <summary>Records that the attacker damaged the character: the credit goes to the peer owning the attacker.</summary>
        public static void CreditDamage(Character character, Player attacker) =>
            character.m_nview.GetZDO().Set(CreditKey, attacker.m_nview.GetZDO().GetOwner());

        /// <summary>The peer of the last player credited with damage to the character; false when none was.</summary>
        public static bool TryGetDamageCreditPeer(Character character, ref long peer)
        {
            ZDO zdo = character != null && character.m_nview != null ? character.m_nview.GetZDO() : null;
            long credited = zdo != null ? zdo.GetLong(CreditKey, 0L) : 0L;
            if (credited == 0L) return false;
            peer = credited;
            return true;
        }

        private static int Read(Player player, string key) =>
            player != null && player.m_customData.TryGetValue(key, out string text) ? int.Parse(text, CultureInfo.InvariantCulture) : 0;

        private static void Write(Player player, string key, int value) =>
            player.m_customData[key] = value.ToString(CultureInfo.InvariantCulture);
    }
}

namespace SkillsReworked.Systems.Rebirth
{
    public static class RebirthFlow
    {
        public static event Action<Player> OnExecuted;

        public static void Execute(Player player) => OnExecuted?.Invoke(player);
    }
}

namespace SkillsReworked.Systems.Prestige
{
    public static class PrestigeFlow
    {
        public static event Action<Player> OnExecuted;

        /// <summary>Raises the player's prestige level by one, then tells the listeners.</summary>
        public static void Execute(Player player)
        {
            Api.SkillsReworkedApi.SetPrestigeLevel(player, Api.SkillsReworkedApi.GetPrestigeLevel(player) + 1);
            OnExecuted?.Invoke(player);
        }
    }
}

namespace SkillsReworked.Systems.Rewards
{
    /// <summary>The biome a creature spawned in; None when it does not count.</summary>
    public class MobBiomeTracker : MonoBehaviour
    {
        public Heightmap.Biome SpawnBiome = Heightmap.Biome.None;
    }
}

namespace SkillsReworked.Systems.Progression
{
    public static class LevelXpCalculator
    {
        /// <summary>The creature's spawn biome when tracked, else the biome it stands in.</summary>
        public static Heightmap.Biome GetMobBiome(Character character)
        {
            var tracker = character.GetComponent<MobBiomeTracker>();
            return tracker != null && tracker.SpawnBiome != Heightmap.Biome.None
                ? tracker.SpawnBiome
                : Heightmap.FindBiome(character.transform.position);
        }
    }
}
