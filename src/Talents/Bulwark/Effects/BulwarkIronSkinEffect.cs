/*
 * Gives the local player an armor bonus that scales with how many living enemies are close by.
 * Once a second, OnUpdate counts enemies within Radius, up to the talent's enemy cap, and applies
 * SE_BulwarkIronSkin with that count passed in as the level. The status effect stores the count
 * and turns it into ArmorBonus and an armor multiplier, then recomputes both on every update.
 * Because the effect is re-added with a reset timer while enemies remain, it stays active; once it
 * stops being refreshed, its short ttl lets it expire.
 */
using System;
using System.Collections.Generic;

using Core;
using Integration;
using Talents.Shared;

using UnityEngine;

namespace Talents.Bulwark.Effects
{
    // Passive: armor scales with how many enemies are nearby, re-counted every second.
    public static class BulwarkIronSkinEffect
    {
        internal const float Interval = 1f;
        internal const float Radius = 8f;
        internal const float EffectTtl = 1.5f;
        private static float _timer;

        public static void Register() => SE_TalentPassives.RegisterUpdate(OnUpdate);

        private static void OnUpdate(Character character, float dt)
        {
            // Only the local player is processed, so the shared _timer advances once per frame,
            // not once per character.
            if (character is not Player player || player != Player.m_localPlayer) return;
            _timer += dt;
            if (_timer < Interval) return;
            // The timer goes back to zero rather than subtracting Interval, so any time past the
            // second is dropped.
            _timer = 0f;

            TalentRuntime runtime = TalentRuntimeService.GetCached(player);
            if (runtime is null || !runtime.Cache.HasFlag("bulwark_iron_skin")) return;

            // The cap is truncated and forced to at least 1: a stored value of 3.7 gives 3, and 0
            // gives 1, which also keeps CountEnemies from returning more than the cap.
            int cap = Mathf.Max(1, (int)runtime.Cache.GetFloat("bulwark_iron_skin_enemy_cap"));
            int enemies = CountEnemies(player, cap);
            // With no enemy nearby nothing is applied; the effect's short ttl lets the bonus wear off.
            if (enemies <= 0) return;
            // Passing resetTime keeps the ttl from running out between one-second checks while
            // enemies remain.
            player.GetSEMan().AddStatusEffect(SE_BulwarkIronSkin.Hash, resetTime: true, enemies);
        }

        // Living enemies of the player within Radius, counted up to max.
        private static int CountEnemies(Player player, int max)
        {
            // The buffer is a shared static list, so it is cleared before the query and again
            // afterwards so no Character references are kept.
            Buffer.Clear();
            Character.GetCharactersInRange(player.transform.position, Radius, Buffer);
            int count = 0;
            foreach (Character other in Buffer)
            {
                if (!BaseAI.IsEnemy(player, other) || other.IsDead()) continue;
                // The count stops as soon as it reaches max, so at a cap of 3, a crowd of ten
                // enemies still returns 3.
                if (++count >= max) break;
            }
            Buffer.Clear();
            return count;
        }

        private static readonly List<Character> Buffer = new List<Character>();
    }

    public class SE_BulwarkIronSkin : SE_Stats
    {
        public const string EffectName = "TT_Bulwark_IronSkin";
        public static int Hash => StringExtensionMethods.GetStableHashCode(EffectName);

        public override void Setup(Character character)
        {
            m_name = "$tt_bulwark_iron_skin_name";
            m_tooltip = "$tt_bulwark_iron_skin_desc";
            m_ttl = 1.5f;
            m_icon = IconRegistry.Get("bulwark.iron_skin");
            base.Setup(character);
        }

        // The enemy count arrives as itemLevel.
        public override void SetLevel(int itemLevel, float skillLevel)
        {
            base.SetLevel(itemLevel, skillLevel);
            Enemies = itemLevel;
            RefreshArmor();
        }
        
        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);

            RefreshArmor();
        }
        
        private void RefreshArmor()
        {
            if (m_character is not Player player) return;

            float perRank = TalentRuntimeService.GetValue(player, "bulwark_iron_skin_armor_pct");
            // Unlike OnUpdate, this cap is not truncated, only kept at least 1, so it also guards
            // the division below.
            float cap = Mathf.Max(1f, TalentRuntimeService.GetValue(player, "bulwark_iron_skin_enemy_cap"));
            // Example: armor_pct 0.3, cap 4, 2 enemies gives 0.3 * 2 / 4 = 0.15; at 4 or more
            // enemies the full 0.3 applies.
            ArmorBonus = perRank * Mathf.Min(Enemies, cap) / cap;
            m_armorMultiplier = ArmorPot.Multiplier(ArmorBonus, ArmorPot.BeforeIronSkin(player));
        }

        public int Enemies { get; private set; }

        public float ArmorBonus { get; private set; }

        public override string GetTooltipString()
        {
            // The tooltip is built with the raw bonus in place of the multiplier, and finally
            // restores the real multiplier even if building the tooltip throws.
            float previous = m_armorMultiplier;
            m_armorMultiplier = ArmorBonus;
            try { return base.GetTooltipString(); }
            finally { m_armorMultiplier = previous; }
        }

        public override string GetIconText()
        {
            // For a non-player the cap is 0, so the badge always shows the raw count.
            int cap = m_character is Player player
                ? (int)TalentRuntimeService.GetValue(player, "bulwark_iron_skin_enemy_cap")
                : 0;
            // "MAX" at the cap rather than the raw count keeps the badge short.
            return cap > 0 && Enemies >= cap ? "MAX" : Enemies.ToString();
        }
    }
}
