/*
 * Runs a tower-shield charge for the local player. While blocking, pressing run with forward input
 * spends stamina, adds the charge status effect and attaches a trigger Aoe hitbox in front of the
 * player. While that status effect is present, the look postfix steers by keys or stick, and the
 * SetMouseLook prefix cancels mouse look. In the same state, the SetControls prefix locks input
 * and holds block, and the UpdateWalking prefix pushes the player forward. The static fields hold
 * one charge's heading, pitch, timing, damage share and hitbox, so only the local player's charge
 * is tracked.
 */
using Core;
using HarmonyLib;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark;

public static class BulwarkShieldChargePatch
{
    /// <summary>
    /// Degrees per second of turning at full left or right input.
    /// </summary>
    private const float TurnSpeed = 90f;

    private static readonly int ChargeHash = "TT_Bulwark_ShieldCharge".GetStableHashCode();
    private static readonly int CooldownHash = "TT_Bulwark_ShieldCharge_CD".GetStableHashCode();

    private const float HitHeight = 0.6f;
    private const float HitForwardOffset = 0.4f;
    private const float HitRadius = 0.8f;
    private const float PushForce = 120f;
    private const float BushChopDamage = 20f;
    private const int BushToolTier = 100;

    /// <summary>
    /// Seconds after the start before releasing block can end the charge.
    /// </summary>
    private const float MinAbortDuration = 1f;
    /// <summary>
    /// Seconds over which the look pitch blends to 15.
    /// </summary>
    private const float SmoothInDuration = 0.3f;
    private const float StickForwardThreshold = 0.5f;

    /// <summary>
    /// Only the local player counts as charging, so the shared static state never drives another
    /// character through these patches.
    /// </summary>
    private static bool IsCharging(Character character) =>
        character == Player.m_localPlayer && character.GetSEMan().HaveStatusEffect(ChargeHash);

    private static GameObject? _hitObject;
    private static float _damagePct;
    private static float _chargeYaw;
    private static float _originalPitch;
    private static float _smoothInTime;
    private static float _chargeStartTime;
    private static GameObject? _hitSfxPrefab;

    /// <summary>
    /// When AltKeys is held and JoyAutoPickup is pressed as a charge request, resets that button's
    /// status if a charge would start. The charge itself starts in the postfix.
    /// </summary>
    public static void OnShieldChargeInputPrefix(Player instance)
    {
        if (!ZInput.GetButtonDown("JoyAutoPickup") || !ZInput.GetButton("JoyAltKeys")) return;
        if (WantsCharge(instance, out _, out _)) ZInput.ResetButtonStatus("JoyAutoPickup");
    }

    private static bool WantsCharge(Player instance, out float damagePct, out float staminaCost)
    {
        damagePct = 0f;
        staminaCost = 0f;

        if (instance != Player.m_localPlayer) return false;
        if (!instance.IsBlocking()) return false;
        if (!PatchGuards.IsTowerShieldEquipped(instance)) return false;
        if (!ZInput.GetButtonDown("Run") && !ZInput.GetButtonDown("JoyRun")) return false;
        // Require forward intent: WASD forward or analog stick pushed forward,
        // so a stationary block + run press is a no-op.
        if (!ZInput.GetButton("Forward") && ZInput.GetJoyLeftStick().y < StickForwardThreshold) return false;

        var runtime = TalentRuntimeService.GetCached(instance);
        if (runtime is null) return false;

        // A damage share of zero or less blocks the charge.
        damagePct = runtime.Cache.GetFloat("bulwark_shield_charge_damage_pct");
        if (damagePct <= 0f) return false;

        // Already charging or on cooldown — ignore even though this is a fresh
        // press, so G/AltKeys+run can still re-trigger once those clear.
        var se = instance.GetSEMan();
        if (se == null) return false;
        if (se.HaveStatusEffect(ChargeHash) || se.HaveStatusEffect(CooldownHash)) return false;

        staminaCost = runtime.Cache.GetFloat("bulwark_shield_charge_cost");
        // Only checks stamina here. The prefix also calls this method, so spending stamina here
        // would charge it twice; the postfix spends it.
        return instance.HaveStamina(staminaCost);
    }

    public static void OnShieldChargeInputPostfix(Player instance)
    {
        // Every check runs again in the postfix, and the outputs give this charge's damage share
        // and stamina cost.
        if (!WantsCharge(instance, out var damagePct, out var staminaCost)) return;

        instance.UseStamina(staminaCost);

        // If the status effect can't be added, no charge state is set and no hitbox is made.
        if (instance.GetSEMan().AddStatusEffect(ChargeHash) == null) return;

        // Captures the heading to hold and the pitch to blend from, then restarts the pitch blend
        // and the one-second minimum clock.
        _chargeYaw = instance.m_lookYaw.eulerAngles.y;
        _originalPitch = instance.m_lookPitch;
        _smoothInTime = 0f;
        _chargeStartTime = Time.time;
        _damagePct = damagePct;

        // Must come after _damagePct is set, since CreateHitAoe reads it for the blunt damage.
        CreateHitAoe(instance);

        instance.Message(MessageHud.MessageType.Center, "$tt_bulwark_shield_charge_shout");
    }

    private static void CreateHitAoe(Player player)
    {
        // Removing any earlier hitbox first keeps at most one charge hitbox alive.
        DestroyHitAoe();

        _hitObject = new GameObject("TT_ShieldCharge_Hit");
        // Kept inactive while components are added and configured; Unity runs their startup
        // callbacks only at SetActive(true), after Setup.
        _hitObject.SetActive(false);
        _hitObject.transform.SetParent(player.transform, false);
        // As a child of the player it sits 0.6 up and 0.4 ahead in local space and moves with
        // them. The sphere and the Aoe both use radius 0.8.
        _hitObject.transform.localPosition = new Vector3(0f, HitHeight, HitForwardOffset);
        _hitObject.transform.localRotation = Quaternion.identity;

        var collider = _hitObject.AddComponent<SphereCollider>();
        collider.isTrigger = true;
        collider.radius = HitRadius;

        var aoe = _hitObject.AddComponent<Aoe>();
        aoe.m_hitCharacters = true;
        aoe.m_hitProps = true;
        aoe.m_hitTerrain = false;
        aoe.m_hitFriendly = false;
        aoe.m_hitEnemy = true;
        aoe.m_hitOwner = false;
        aoe.m_hitSame = false;
        aoe.m_useTriggers = true;
        aoe.m_radius = HitRadius;
        aoe.m_ttl = 0f;
        aoe.m_hitInterval = 0f;
        aoe.m_attackForceForward = true;

        // The sound prefab is looked up once and cached. If it can't be found, the Aoe gets no hit
        // effects.
        if (_hitSfxPrefab == null) _hitSfxPrefab = ZNetScene.instance?.GetPrefab("sfx_wood_blocked");
        if (_hitSfxPrefab != null)
            aoe.m_hitEffects = new EffectList
            {
                m_effectPrefabs = new[]
                {
                    new EffectList.EffectData { m_prefab = _hitSfxPrefab, m_enabled = true }
                }
            };

        var hit = new HitData();
        // Fixed when the hitbox is made. For example, 200 max health × 0.25 gives 50 blunt damage
        // per hit.
        hit.m_damage.m_blunt = player.GetMaxHealth() * _damagePct;
        hit.m_damage.m_chop = BushChopDamage;
        hit.m_pushForce = PushForce;
        hit.m_toolTier = BushToolTier;
        hit.m_hitType = HitData.HitType.PlayerHit;
        hit.SetAttacker(player);
        aoe.Setup(player, Vector3.zero, 0f, hit, null, null);

        _hitObject.SetActive(true);
    }

    internal static void DestroyHitAoe()
    {
        // The field is cleared at once even though Unity destroys the object later in the frame,
        // so a following CreateHitAoe starts fresh.
        if (_hitObject != null) Object.Destroy(_hitObject);
        _hitObject = null;
    }

    public static void OnShieldChargeLookPostfix(Player instance)
    {
        if (!IsCharging(instance)) return;

        // Keys give -1, 0 or 1, and the stick X is added and clamped back to [-1, 1]. Holding
        // Right for 0.5 s turns the heading 45°.
        var arrowInput = (ZInput.GetButton("Right") ? 1f : 0f) - (ZInput.GetButton("Left") ? 1f : 0f);
        arrowInput = Mathf.Clamp(arrowInput + ZInput.GetJoyLeftStickX(), -1f, 1f);
        _chargeYaw += arrowInput * TurnSpeed * Time.deltaTime;

        instance.m_lookYaw = Quaternion.Euler(0f, _chargeYaw, 0f);

        _smoothInTime += Time.deltaTime;
        // Blends linearly from the captured pitch to 15 over 0.3 s, so at 0.15 s the pitch is
        // halfway there.
        var pitch = _smoothInTime < SmoothInDuration
            ? Mathf.Lerp(_originalPitch, 15f, _smoothInTime / SmoothInDuration)
            : 15f;
        instance.m_lookPitch = pitch;
    }

    [HarmonyPatch(typeof(Player), "SetMouseLook")]
    public static class ShieldChargeMouseLookPatch
    {
        private static void Prefix(Player __instance, ref Vector2 mouseLook)
        {
            // Mouse look is discarded, so only the steering in OnShieldChargeLookPostfix turns the
            // player.
            if (IsCharging(__instance)) mouseLook = Vector2.zero;
        }
    }

    // Zero player controls while charging and pin block; releasing block once
    // the minimum duration has passed ends the charge and starts the cooldown.
    [HarmonyPatch(typeof(Player), "SetControls")]
    public static class ShieldChargeBlockForcePatch
    {
        private static void Prefix(Player __instance, ref Vector3 movedir,
            ref bool attack, ref bool attackHold, ref bool secondaryAttack,
            ref bool secondaryAttackHold, ref bool block, ref bool blockHold,
            ref bool jump, ref bool crouch, ref bool run, ref bool autoRun, ref bool dodge)
        {
            if (!IsCharging(__instance)) return;

            // blockHold here is still the player's real input, read before it is forced true
            // below. On the ending frame the method returns early, so that frame's controls pass
            // through unchanged.
            if (Time.time - _chargeStartTime >= MinAbortDuration && !blockHold)
            {
                var se = __instance.GetSEMan();
                se?.RemoveStatusEffect(ChargeHash);
                se?.AddStatusEffect(CooldownHash);
                return;
            }

            movedir = Vector3.zero;
            attack = attackHold = secondaryAttack = secondaryAttackHold = false;
            jump = crouch = dodge = false;
            run = autoRun = false;
            // Forcing block held means releasing block before the one-second mark does nothing.
            blockHold = true;
            block = true;
        }
    }

    [HarmonyPatch(typeof(Character), "UpdateWalking")]
    public static class ShieldChargeDrivePatch
    {
        // Drive forward by overwriting m_moveDir right before the physics step
        // consumes it — vanilla SetControls re-derives animator move IDs from
        // blockHold, so anything set earlier (e.g. the SetControls prefix) is
        // clobbered and the character stops running.
        private static void Prefix(Character __instance)
        {
            if (!IsCharging(__instance)) return;
            // Rebuilt from _chargeYaw on each step, so steering changes the direction. The forward
            // unit vector replaces whatever move direction was already set.
            __instance.m_moveDir = Quaternion.Euler(0f, _chargeYaw, 0f) * Vector3.forward;
        }
    }
}
