/*
 * Carries several Hunter bow and crossbow talents. Two of them mark projectiles at
 * Projectile.Setup and act on the mark at Projectile.OnHit. Explosive Shot consumes a bomb at
 * launch and spawns that bomb's explosion where the projectile hits. Hawk Eye stores a maximum
 * bonus at launch and scales damage by travel distance just before the hit is processed. Both keep
 * their marks in ConditionalWeakTables keyed by the projectile, so a projectile that is gone
 * leaves no entry behind. The remaining patches do four things: toggle and ease a camera zoom,
 * apply a move-speed status effect after projectile attacks, force early bow release, and let ammo
 * use be skipped on a save roll.
 */
using System.Runtime.CompilerServices;
using HarmonyLib;
using Core;
using Talents.Hunter.Effects;
using Talents.Shared;
using UnityEngine;

namespace Talents.Hunter
{
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    public static class HunterExplosiveShotPatch
    {
        /// <summary>
        /// Written by the Setup postfix and read and cleared by HunterExplosiveShotDetonatePatch.
        /// </summary>
        internal static readonly ConditionalWeakTable<Projectile, MarkedExplosion> MarkedForExplosion =
            new ConditionalWeakTable<Projectile, MarkedExplosion>();

        internal class MarkedExplosion
        {
            public GameObject Prefab;
            public ItemDrop.ItemData Bomb;
        }

        /// <summary>
        /// Acts only for the local player's bow or crossbow shots, while the toggle is on and the
        /// talent is owned.
        /// </summary>
        static void Postfix(Projectile __instance, Character owner, HitData hitData, ItemDrop.ItemData item)
        {
            if (__instance == null || hitData == null) return;

            var player = owner as Player;
            if (player == null || player != Player.m_localPlayer) return;

            if (!ExplosiveShotToggleEffect.Enabled) return;

            var skill = item?.m_shared?.m_skillType;
            if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows)
                return;

            if (!TalentRuntimeService.HasTalent(player, "hunter_explosive_shot"))
                return;

            // The second argument is the inverted quiver-economy roll, so a successful save passes
            // false.
            var bomb = BombHelper.TryConsumeBomb(player, !HunterQuiverEconomy.TryRollSave(player));
            // If no bomb is available, or the bomb has no explosion prefab, the projectile stays
            // an ordinary shot.
            if (bomb == null) return;

            if (!BombHelper.TryGetExplosionPrefab(bomb, out var prefab)) return;

            // Re-marking a pooled/recycled projectile must not trip
            // ConditionalWeakTable.Add's "already has a value" throw.
            MarkedForExplosion.Remove(__instance);
            MarkedForExplosion.Add(__instance, new MarkedExplosion { Prefab = prefab, Bomb = bomb });
        }
    }

    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    public static class HunterExplosiveShotDetonatePatch
    {
        static void Postfix(Projectile __instance, Vector3 hitPoint)
        {
            if (__instance == null) return;

            // The mark is removed before the explosion spawns, so a later OnHit on the same
            // projectile does not detonate a second time.
            if (!HunterExplosiveShotPatch.MarkedForExplosion.TryGetValue(__instance, out var marked))
                return;

            HunterExplosiveShotPatch.MarkedForExplosion.Remove(__instance);

            // The explosion spawns at the impact point with no rotation. Its Aoe is owned by the
            // local player and set up with the consumed bomb item.
            var explosion = UnityEngine.Object.Instantiate(marked.Prefab, hitPoint, Quaternion.identity);
            var aoe = explosion.GetComponentInChildren<Aoe>();
            if (aoe != null)
            {
                aoe.Setup(Player.m_localPlayer, Vector3.zero, 0f, null, marked.Bomb, null);
                // When the talent value is positive, the Aoe damage is multiplied by it. Otherwise
                // the damage set by Aoe.Setup stands.
                var damagePct = TalentRuntimeService.GetValue(Player.m_localPlayer, "hunter_explosive_shot_damage_pct");
                if (damagePct > 0f)
                    aoe.m_damage.Modify(damagePct);
            }
        }
    }

    // Hawk Eye bow distance damage
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.Setup))]
    public static class HunterHawkEyeDistancePatch
    {
        /// <summary>
        /// Holds the per-shot maximum bonus fraction until HunterHawkEyeDistanceApplyPatch consumes
        /// it.
        /// </summary>
        internal static readonly ConditionalWeakTable<Projectile, MarkedShot> MarkedForDistanceBonus =
            new ConditionalWeakTable<Projectile, MarkedShot>();

        internal class MarkedShot
        {
            public float MaxBonus;
        }

        static void Postfix(Projectile __instance, Character owner, ItemDrop.ItemData item)
        {
            if (__instance == null) return;

            var player = owner as Player;
            if (player == null || player != Player.m_localPlayer) return;

            var skill = item?.m_shared?.m_skillType;
            if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows)
                return;

            // No mark is made unless the talent value is positive, so shots without Hawk Eye skip
            // the OnHit work.
            var maxBonus = TalentRuntimeService.GetValue(player, "hunter_hawk_eye_distance_damage_pct");
            if (maxBonus <= 0f) return;

            // Re-marking a pooled/recycled projectile must not trip
            // ConditionalWeakTable.Add's "already has a value" throw.
            MarkedForDistanceBonus.Remove(__instance);
            MarkedForDistanceBonus.Add(__instance, new MarkedShot { MaxBonus = maxBonus });
        }
    }

    // Hawk Eye damage application. The multiplier is applied to the projectile's
    // damage in Prefix, before Projectile.OnHit builds the HitData it sends to the
    // target (which would otherwise ignore any post-hoc multiplier).
    [HarmonyPatch(typeof(Projectile), nameof(Projectile.OnHit))]
    public static class HunterHawkEyeDistanceApplyPatch
    {
        /// <summary>
        /// Bonus begins above 20 m of travel and reaches its full value at 80 m.
        /// </summary>
        private const float MinDistance = 20f;
        private const float MaxDistance = 80f;

        static void Prefix(Projectile __instance, Collider collider, Vector3 hitPoint)
        {
            if (__instance == null || collider == null) return;

            if (!HunterHawkEyeDistancePatch.MarkedForDistanceBonus.TryGetValue(__instance, out var marked))
                return;

            var go = Projectile.FindHitObject(collider);
            // The mark is consumed only on a hit against an object with IDestructible. Hitting
            // anything else leaves the mark for a later OnHit call.
            if (go == null || go.GetComponent<IDestructible>() == null) return;

            HunterHawkEyeDistancePatch.MarkedForDistanceBonus.Remove(__instance);

            // Distance runs from the projectile's start point to the impact. With MaxBonus 0.1 and
            // 50 m, t is (50−20)/60 = 0.5 and the multiplier is 1.05. At 20 m or less, t is 0, so
            // the mark is spent with no bonus.
            var distance = Vector3.Distance(__instance.m_startPoint, hitPoint);
            var t = Mathf.InverseLerp(MinDistance, MaxDistance, distance);
            if (t <= 0f) return;

            var multiplier = 1f + marked.MaxBonus * t;
            __instance.m_damage.Modify(multiplier);
            DamageTextHelper.ShowBonusPercent(hitPoint, multiplier);
        }
    }

    [HarmonyPatch(typeof(GameCamera), nameof(GameCamera.UpdateCamera))]
    public static class HunterHawkEyePatch
    {
        /// <summary>
        /// These values are shared statics for the local camera. _cacheVersion starts at −1 so the
        /// first frame with a runtime always reads the talent cache.
        /// </summary>
        private static float _currentZoom;
        private static float _zoomFov = 30f;
        private static bool _zoomEnabled;
        private static int _cacheVersion = -1;
        private static bool _hawkEyeActive;

        private const float ZoomInSpeed = 20f;
        private const float ZoomOutSpeed = 15f;

        static void Postfix(GameCamera __instance, float dt)
        {
            if (__instance == null || Player.m_localPlayer == null) return;

            var player = Player.m_localPlayer;

            var runtime = TalentRuntimeService.GetCached(player);
            if (runtime != null && runtime.CacheVersion != _cacheVersion)
            {
                _hawkEyeActive = runtime.Cache.HasFlag("hunter_hawk_eye");
                // The stored value is negated, so a negative talent value becomes a positive
                // number of degrees taken off the field of view.
                _zoomFov = -runtime.Cache.GetFloat("hunter_hawk_eye_zoom_fov");
                _cacheVersion = runtime.CacheVersion;
            }

            // While zoom is off, fully eased out and the talent is absent, nothing runs.
            if (_currentZoom == 0f && !_zoomEnabled && !_hawkEyeActive) return;

            // The toggle key flips zoom only while a bow or crossbow is held.
            if (_hawkEyeActive && PatchGuards.TalentKeyDown(player, Integration.KeyBindings.HunterHawkEyeToggle))
            {
                var weapon = player.GetCurrentWeapon();
                var isBowOrCrossbow = weapon?.m_shared != null &&
                                      (weapon.m_shared.m_skillType == Skills.SkillType.Bows ||
                                       weapon.m_shared.m_skillType == Skills.SkillType.Crossbows);

                if (isBowOrCrossbow)
                    _zoomEnabled = !_zoomEnabled;
            }

            var targetZoom = 0f;
            if (_zoomEnabled && _hawkEyeActive)
            {
                var weapon = player.GetCurrentWeapon();
                var isBowOrCrossbow = weapon?.m_shared != null &&
                                      (weapon.m_shared.m_skillType == Skills.SkillType.Bows ||
                                       weapon.m_shared.m_skillType == Skills.SkillType.Crossbows);

                // Switching to another weapon turns zoom off, and the view then eases back out.
                if (isBowOrCrossbow)
                    targetZoom = _zoomFov;
                else
                    _zoomEnabled = false;
            }

            // The zoom eases at 20°/s going in and 15°/s going out. Reaching a 30° zoom therefore
            // takes 1.5 s.
            var zoomSpeed = targetZoom > _currentZoom ? ZoomInSpeed : ZoomOutSpeed;
            _currentZoom = Mathf.MoveTowards(_currentZoom, targetZoom, zoomSpeed * dt);

            // The field of view is written only while some zoom remains. At 0, the camera's own
            // value is left alone. For example, with m_fov 65 and 30° of zoom, the view is 35°.
            if (_currentZoom > 0f)
            {
                var zoomedFov = __instance.m_fov - _currentZoom;
                if (__instance.m_camera != null)
                    __instance.m_camera.fieldOfView = zoomedFov;
                if (__instance.m_skyCamera != null)
                    __instance.m_skyCamera.fieldOfView = zoomedFov;
            }
        }
    }

    [HarmonyPatch(typeof(Attack), "OnAttackTrigger")]
    public static class HunterHitAndRunPatch
    {
        /// <summary>
        /// The status effect is found by the stable hash of its name and computed once.
        /// </summary>
        private static readonly int EffectHash = StringExtensionMethods.GetStableHashCode("TT_Hunter_HitAndRun");

        static void Postfix(Attack __instance)
        {
            if (__instance == null) return;

            var player = __instance.m_character as Player;
            if (player == null || player != Player.m_localPlayer) return;

            var weapon = __instance.m_weapon;
            var skill = weapon?.m_shared?.m_skillType;
            if (skill != Skills.SkillType.Bows && skill != Skills.SkillType.Crossbows &&
                skill != Skills.SkillType.ElementalMagic)
                return;

            // Only projectile-type attacks with a bow, crossbow or elemental magic trigger the
            // effect. The talent value here only gates it and is not passed in.
            if (__instance.m_attackType != Attack.AttackType.Projectile)
                return;

            var runtime = TalentRuntimeService.Get(player);
            if (runtime == null) return;

            var moveSpeedPct = runtime.Cache.GetFloat("hunter_after_attack_move_speed_pct");
            if (moveSpeedPct <= 0f) return;

            var seman = player.GetSEMan();
            if (seman == null) return;

            // The effect is added with resetTime true, so repeated shots restart its timer rather
            // than stacking it.
            seman.AddStatusEffect(EffectHash, true, 0, 0f, -1);
        }
    }

    /// <summary>
    /// Releases the string when fully drawn while the quickshot flag is active.
    /// </summary>
    [HarmonyPatch(typeof(Player), "PlayerAttackInput")]
    public static class HunterQuickshotPatch
    {
        /// <summary>
        /// After a forced release, m_attackHold is held false for 0.3 s. The timer is a single
        /// static shared across calls.
        /// </summary>
        private const float ReleaseHoldTime = 0.3f;
        private static float _forceReleaseUntil = 0f;

        static void Prefix(Player __instance)
        {
            if (!(bool)__instance || __instance != Player.m_localPlayer) return;

            var runtime = TalentRuntimeService.Get(__instance);
            if (runtime == null || !runtime.Cache.HasFlag("quickshot")) return;

            var weapon = __instance.GetCurrentWeapon();
            if (weapon?.m_shared?.m_attack == null) return;
            if (weapon.m_shared.m_skillType != Skills.SkillType.Bows) return;

            // Runs before PlayerAttackInput reads the hold state. Inside the window, any hold is
            // cancelled.
            if (Time.time < _forceReleaseUntil)
            {
                __instance.m_attackHold = false;
                return;
            }

            if (!PatchGuards.TalentKeyHeld(__instance, Integration.KeyBindings.HunterQuickshotRelease)) return;
            // The release is forced only at a full draw, while the bound key is held.
            if (__instance.GetAttackDrawPercentage() < 1f) return;

            __instance.m_attackHold = false;
            _forceReleaseUntil = Time.time + ReleaseHoldTime;
        }
    }

    [HarmonyPatch(typeof(Attack), "UseAmmo")]
    public static class HunterQuiverEconomyPatch
    {
        /// <summary>
        /// The out parameter must be set on every path, so it is cleared first. Returning true lets
        /// the game's UseAmmo run normally; returning false after a successful save skips it, so no
        /// ammo is removed while the attack still gets its ammo item and a true result.
        /// </summary>
        static bool Prefix(Attack __instance, ref bool __result, out ItemDrop.ItemData ammoItem)
        {
            ammoItem = null;
            if (__instance == null) return true;

            var attackingHumanoid = __instance.m_character;
            var player = attackingHumanoid as Player;
            if (player == null || player != Player.m_localPlayer)
                return true;

            var weapon = __instance.m_weapon;
            if (weapon?.m_shared == null)
                return true;

            // Only intervene when the engine *would* need to consume ammo.
            if (string.IsNullOrWhiteSpace(weapon.m_shared.m_ammoType))
                return true;

            // The save is rolled before ammo is looked up. If no ammo is then found, the game's
            // UseAmmo runs and handles the empty case.
            if (!HunterQuiverEconomy.TryRollSave(player))
                return true;

            ammoItem = Attack.FindAmmo(attackingHumanoid, weapon);
            if (ammoItem == null)
                return true;

            __instance.m_ammoItem = ammoItem;
            __result = true;
            return false;
        }
    }
}
