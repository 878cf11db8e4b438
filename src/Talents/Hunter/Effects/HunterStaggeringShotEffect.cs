using Core;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter.Effects
{
    // Staggering Shot: holding a drawn bow or a loaded crossbow builds a charge, capped at
    // RampSeconds. The charge is spent when a ranged attack lands and adds stagger to it.
    // While charging, a hand effect is shown in two stages and a status icon shows the charge.
    internal static class HunterStaggeringShotEffect
    {
        /// <summary>
        /// Charge keeps growing only up to this point, so ChargeFraction never goes above 1.
        /// </summary>
        public const float RampSeconds = 3f;
        // The shot must have been held this long before any charge counts.
        public const float HoldDelay = 0.5f;
        /// <summary>
        /// After the bow or crossbow stops being armed, the charge is kept this long. Releasing the
        /// shot does not wipe it before the hit lands.
        /// </summary>
        private const float ReleaseGrace = 0.25f;

        // Max stagger bonus, refreshed on talent sync.
        private static float _maxBonus;

        private static float _held;
        private static float _armedUntil;
        // Last hand stage shown, so the same stage isn't re-driven every frame.
        private static int _handStage;
        private static Player _handOwner;

        /// <summary>
        /// The first HoldDelay seconds give no charge; negative values clamp to 0. For example,
        /// holding for 1.75s gives (1.75 - 0.5) / (3 - 0.5) = 0.5.
        /// </summary>
        public static float ChargeFraction => Mathf.Clamp01((_held - HoldDelay) / (RampSeconds - HoldDelay));

        public static void Register()
        {
            SE_TalentPassives.RegisterSync(cache =>
                _maxBonus = cache.GetFloat("hunter_staggering_shot_stagger_pct"));
            SE_TalentPassives.RegisterUpdate(OnUpdate);
            SE_TalentPassives.RegisterAttack(OnAttack);
        }

        // Ranged weapons that can charge a shot: bows and crossbows.
        private static bool IsRanged(Skills.SkillType skill) =>
            skill is Skills.SkillType.Bows or Skills.SkillType.Crossbows;

        // Armed for the current frame: a fully drawn bow, or a loaded crossbow.
        private static bool Armed(Player player)
        {
            var weapon = player.GetCurrentWeapon()?.m_shared;
            if (weapon == null)
                return false;
            if (weapon.m_skillType == Skills.SkillType.Bows)
                return player.GetAttackDrawPercentage() >= 1f;
            return weapon.m_skillType == Skills.SkillType.Crossbows && player.IsWeaponLoaded();
        }

        private static void OnUpdate(Character character, float dt)
        {
            if (character is not Player player)
                return;
            if (_maxBonus <= 0f)
            {
                // With no talent, the hand effect is cleared and no charge builds up.
                ShowOnHand(player, 0);
                return;
            }

            if (Armed(player))
            {
                _armedUntil = Time.time + ReleaseGrace;
                _held = Mathf.Min(_held + dt, RampSeconds);
            }
            else if (!player.InAttack() && Time.time >= _armedUntil)
                _held = 0f;

            var charge = ChargeFraction;
            if (charge > 0f)
                StateDisplay.Refresh(player, SE_HunterStaggeringShot.Hash);
            // Stage 2 means full charge, 1 means a partial charge, and 0 means no charge.
            ShowOnHand(player, charge >= 1f ? 2 : charge > 0f ? 1 : 0);
        }

        // Drives the hand effect's two stages, remembered per player.
        private static void ShowOnHand(Player player, int stage)
        {
            // For a different player, the remembered stage starts again at 0.
            if (player != _handOwner)
            {
                _handOwner = player;
                _handStage = 0;
            }

            if (stage == _handStage)
                return;
            _handStage = stage;
            TalentHandVfx.SetActive(player, "hunter_staggering_shot_vfx_active", stage >= 1);
            TalentHandVfx.SetActive(player, "hunter_staggering_shot_full_vfx_active", stage >= 2);
        }

        // Releases the charge into the ranged hit as extra stagger.
        private static void OnAttack(Character character, Skills.SkillType skill, ref HitData hitData)
        {
            // Every bow or crossbow hit empties the charge, even a hit that got no bonus.
            if (character is not Player || !IsRanged(skill))
                return;
            // Read before the reset below, because ChargeFraction comes from _held.
            var charge = ChargeFraction;
            // Fired => consumed.
            _held = 0f;
            if (charge > 0f && _maxBonus > 0f)
                hitData.m_staggerMultiplier *= 1f + _maxBonus * charge;
        }
    }

    // Visual-only status showing the current draw charge (Staggering Shot).
    public class SE_HunterStaggeringShot : SE_Stats
    {
        public const string EffectName = "TT_Hunter_StaggeringShot";
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character)
        {
            m_name = "$tt_hunter_staggering_shot_name";
            m_tooltip = "$tt_hunter_staggering_shot_desc";
            m_icon = Integration.IconRegistry.Get("hunter.staggering_shot");
            m_ttl = 0.5f;
            base.Setup(character);
        }

        public override string GetIconText() =>
            $"{HunterStaggeringShotEffect.ChargeFraction * 100f:0}%";
    }
}
