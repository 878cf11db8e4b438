/*
 * Patch handlers and state for the Bulwark talents: a timed fire pulse, an armor-based food health
 * bonus, damage reflection, enemy-count stagger stacks with perfect-block healing, temporary
 * block-charge settings, a steerable tower-shield charge, shared ally damage and a taunt. Most
 * handlers act only for the local player, read talent values from that player's cached runtime,
 * and return early when the flag or value is missing. Several classes keep static state between
 * calls: frame timers and reused character buffers, blocker settings saved in a prefix for the
 * matching postfix, and the heading and hit trigger of the current charge. Sworn Shield and Warden
 * cross clients through RPCs and ZDO values, so the client that owns the Bulwark or creature
 * applies the result.
 */
using System.Collections.Generic;
using HarmonyLib;
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark;

// ─── Immolation ─────────────────────────────────────────────────────────────
//
// Every 4 seconds, if the player holds an item and isn't crouching, deal fire
// damage to the first nearby aggressive enemy in sight, equal to
// bulwark_immolation_armor_pct of current body armor.
public static class BulwarkImmolationPatch
{
    /// <summary>
    /// Search radius in world units, also used as the sight-check range.
    /// </summary>
    internal const float Radius = 5f;
    /// <summary>
    /// Seconds between pulses.
    /// </summary>
    internal const float Interval = 4f;

    private const StatusEffect.StatusAttribute DazedAttribute = (StatusEffect.StatusAttribute)(1 << 29);
    private const StatusEffect.StatusAttribute PoisonedAttribute = (StatusEffect.StatusAttribute)(1 << 27);

    /// <summary>
    /// Accumulates frame time and is reset at each 4-second tick before any talent check, so a tick
    /// that finds no flag or no target still waits a full interval.
    /// </summary>
    private static float _timer;
    /// <summary>
    /// Reused for every range query so no list is allocated per tick; cleared before each fill.
    /// </summary>
    private static readonly List<Character> _buffer = new();

    public static void OnPlayerUpdatePostfix(Player instance)
    {
        if (instance != Player.m_localPlayer) return;

        _timer += Time.deltaTime;
        if (_timer < Interval) return;
        _timer = 0f;

        var runtime = TalentRuntimeService.GetCached(instance);
        if (runtime == null || !runtime.Cache.HasFlag("bulwark_immolation")) return;

        var pct = runtime.Cache.GetFloat("bulwark_immolation_armor_pct", 0f);
        var armor = instance.GetBodyArmor();
        // Example: 80 armor at 0.1 gives 8 fire damage. With no talent value pct is 0 and the
        // pulse ends here.
        var damage = armor * pct;
        if (damage <= 0f) return;

        // Against poisoned enemies a separate armor fraction applies, replacing
        // (not stacking with) the flat amount when it is higher.
        var poisonedPct = runtime.Cache.GetFloat("bulwark_immolation_poisoned_armor_pct", 0f);
        // Used at the hit: a poisoned target takes the larger amount, so 80 armor with 0.1 and
        // 0.15 gives max(8, 12) = 12, while a poisoned pct of 0 leaves the flat 8.
        var poisonedDamage = armor * poisonedPct;

        // Any item in either hand passes; the pulse skips only when both hands are empty.
        var hasShield = instance.GetLeftItem() != null || instance.GetRightItem() != null;
        if (!hasShield) return;

        // Not while crouching.
        if (instance.IsCrouching()) return;

        var playerPos = instance.transform.position;
        // During combat music every living enemy passes the aggression test; otherwise the
        // creature's AI must be alerted and have a target.
        var inCombat = MusicMan.instance != null && MusicMan.instance.InCombat();

        _buffer.Clear();
        Character.GetCharactersInRange(playerPos, Radius, _buffer);
        foreach (var creature in _buffer)
        {
            if (!BaseAI.IsEnemy(instance, creature)) continue;
            if (creature.IsDead()) continue;
            // Skip passive NPCs - player may only hurt or be hurt by enemies
            // that already see them (in a fight, or aggro already alerted).
            if (TalentStatusAttributes.Has(creature, DazedAttribute)) continue;
            if (!inCombat && !IsAggressive(creature)) continue;
            // Line-of-sight test from the player's eye to the creature, limited to Radius.
            if (!BaseAI.CanSeeTarget(instance.transform, instance.m_eye.position, Radius, 0f, true, true, creature)) continue;

            var dmg = TalentStatusAttributes.Has(creature, PoisonedAttribute)
                ? Mathf.Max(damage, poisonedDamage)
                : damage;

            // The hit carries the player's ZDOID as attacker and only fire damage, pointed from
            // the player toward the target.
            var hit = new HitData { m_attacker = instance.GetZDOID() };
            hit.m_damage.m_fire = dmg;
            hit.m_point = creature.transform.position;
            hit.m_dir = (creature.transform.position - playerPos).normalized;
            creature.Damage(hit);
            StatusEffectVfx.PlayOnCharacter("vfx_bulwark_immolation_give", instance);
            // Only one creature is hit per pulse, taken in the order the range query returned
            // them.
            break;
        }
    }

    /// <summary>
    /// A creature with no AI counts as not aggressive.
    /// </summary>
    private static bool IsAggressive(Character creature)
    {
        var ai = creature.GetBaseAI();
        return ai != null && ai.IsAlerted() && ai.HaveTarget();
    }
}

// ─── Ironclad ───────────────────────────────────────────────────────────────
//
// Food health bonus from current body armor.
public static class BulwarkIroncladPatch
{
    /// <summary>
    /// Postfix on the total food value: adds armor × factor to hp. If ArmorPot.WithoutRampart
    /// returns 60 and the factor is 0.5, hp rises by 30; a factor of 0 or below leaves hp
    /// unchanged.
    /// </summary>
    public static void OnPlayerGetTotalFoodValuePostfix(Player instance, ref float hp)
    {
        var runtime = TalentRuntimeService.Get(instance);
        var factor = runtime.Cache.GetFloat("bulwark_ironclad_factor", 0f);
        if (factor <= 0f) return;

        var armor = instance.GetBodyArmor();
        hp = hp + ArmorPot.WithoutRampart(instance, armor) * factor;
    }
}

// ─── Thorns ─────────────────────────────────────────────────────────────────
//
// When the player takes damage, they reflect a percentage of the incoming
// damage back to the attacker.
public static class BulwarkThornsPatch
{
    /// <summary>
    /// Runs after damage is processed, only when the damaged character is the local player and an
    /// attacker exists. Example: 40 incoming at reflect 0.25 sends a 10-point hit back.
    /// </summary>
    public static void OnSEManDamagedPostfix(SEMan __instance, Character attacker, float incoming)
    {
        if (attacker == null) return;
        if (__instance.m_character != Player.m_localPlayer) return;

        var runtime = TalentRuntimeService.GetCached(Player.m_localPlayer);
        if (runtime == null || !runtime.Cache.HasFlag("bulwark_thorns")) return;

        var reflectPct = runtime.Cache.GetFloat("bulwark_thorns_reflect_pct", 0f);
        var reflectAmount = incoming * reflectPct;
        if (reflectAmount <= 0f) return;

        // The hit comes from ProcHits.NewProcHit at the attacker's centre point, and the amount
        // goes into the untyped m_damage field rather than a damage type.
        var thornsHit = ProcHits.NewProcHit(attacker.GetCenterPoint(), null);
        thornsHit.m_damage.m_damage = reflectAmount;
        attacker.Damage(thornsHit);
    }
}

// ─── Battle Hardened ────────────────────────────────────────────────────────
//
// Each enemy nearby stacks a stagger reduction, up to the talent's enemy cap. A
// successful timed (perfect) tower block heals a percentage of max HP, with the
// Perfect Block VFX at the hit point.
public static class BulwarkBattleHardenedPatch
{
    /// <summary>
    /// Stagger stacks are recounted once per second within 8 units.
    /// </summary>
    const float Interval = 1f;
    const float Radius = 8f;
    static float _timer;
    static readonly List<Character> _buffer = new List<Character>();

    public static void OnPlayerUpdatePostfix(Player instance) {
        if (instance != Player.m_localPlayer) return;
        _timer += Time.deltaTime;
        if (_timer < Interval) return;
        _timer = 0f;

        var runtime = TalentRuntimeService.GetCached(instance);
        if (runtime == null || !runtime.Cache.HasFlag("bulwark_battle_hardened")) return;
        float pct = runtime.Cache.GetFloat("bulwark_battle_hardened_stagger_pct", 0f);
        if (pct >= 0f) return;
        // The cap is stored as a float and truncated, so 3.9 becomes 3.
        int cap = (int)runtime.Cache.GetFloat("bulwark_battle_hardened_enemy_cap", 0f);

        _buffer.Clear();
        Character.GetCharactersInRange(instance.transform.position, Radius, _buffer);
        int count = 0;
        // Counting stops when count reaches cap, so cap 3 with five living enemies gives 3; a cap
        // of 0 or below still stops at 1.
        foreach (var character in _buffer) {
            if (!BaseAI.IsEnemy((Character)instance, character) || character.IsDead()) continue;
            count++;
            if (count >= cap) break;
        }
        // Cleared after use so the buffer holds no character references between ticks.
        _buffer.Clear();
        if (count <= 0) return;

        // Scales linearly with the counted enemies; resetTime true refreshes the effect on every
        // tick, and the total is passed as the last argument.
        var totalPct = pct * count;
        instance.GetSEMan().AddStatusEffect(SE_BulwarkBattleHardened.Hash, true, 0, totalPct);
    }

    /// <summary>
    /// Postfix on block resolution; acts only on a timed tower block by the local player. Example:
    /// 200 max health at heal_pct 0.05 heals 10, then the perfect-block effect plays at the hit
    /// point.
    /// </summary>
    public static void OnHumanoidBlockAttackPostfix(Humanoid instance, HitData hit, bool timedTowerBlock)
    {
        if (!timedTowerBlock || instance is not Player player || player != Player.m_localPlayer) return;

        var runtime = TalentRuntimeService.GetCached(player);
        if (runtime == null || !runtime.Cache.HasFlag("bulwark_battle_hardened")) return;

        var pct = runtime.Cache.GetFloat("bulwark_battle_hardened_heal_pct", 0f);
        if (pct <= 0f) return;

        player.Heal(player.GetMaxHealth() * pct);
        player.m_perfectBlockEffect.Create(hit.m_point, Quaternion.identity, null, 1f, -1, player.GetZDOID());
    }
}

// ─── Block charges ──────────────────────────────────────────────────────────
//
// While a block is resolved, the current blocker builds block charges up to
// the threshold; the item's own settings are restored afterwards.
public static class BulwarkBlockChargePatch
{
    /// <summary>
    /// Max block charges forced onto the blocker for the duration of one block.
    /// </summary>
    internal const int ChargeThreshold = 5;

    private static bool _savedEnabled;
    private static int _savedMaxCharges;
    /// <summary>
    /// Set only when the prefix changed a blocker; the postfix restores and clears it, so the
    /// prefix and postfix must wrap the same block call.
    /// </summary>
    private static ItemDrop.ItemData? _savedBlocker;

    public static void OnHumanoidBlockAttackPrefix(Humanoid instance)
    {
        // Cleared first so a postfix following an early return finds nothing to restore.
        _savedBlocker = null;
        if (instance is not Player player || player != Player.m_localPlayer) return;

        var runtime = TalentRuntimeService.GetCached(player);
        if (runtime == null || !runtime.Cache.HasFlag("bulwark_block_charges")) return;

        var blocker = instance.GetCurrentBlocker();
        if (blocker?.m_shared == null) return;

        _savedBlocker = blocker;
        // Originals are saved before the override. The values sit on the item's shared data, so
        // anything reading it sees the override until the postfix restores it.
        _savedEnabled = blocker.m_shared.m_buildBlockCharges;
        _savedMaxCharges = blocker.m_shared.m_maxBlockCharges;
        blocker.m_shared.m_buildBlockCharges = true;
        blocker.m_shared.m_maxBlockCharges = ChargeThreshold;
    }

    public static void OnHumanoidBlockAttackPostfix()
    {
        if (_savedBlocker == null) return;
        _savedBlocker.m_shared.m_buildBlockCharges = _savedEnabled;
        _savedBlocker.m_shared.m_maxBlockCharges = _savedMaxCharges;
        _savedBlocker = null;
    }
}

// ─── Shield Charge ──────────────────────────────────────────────────────────
//
// Pressing run while blocking with a tower shield and pushing forward starts a
// charge: the player is driven forward, steers with left/right, keeps the
// shield raised and strikes whatever the trigger sphere in front touches.
// Releasing block after the first second ends the charge early.
public static class BulwarkShieldChargePatch
{
    /// <summary>
    /// Degrees of yaw per second at full steer input.
    /// </summary>
    private const float TurnSpeed = 90f;
    /// <summary>
    /// Trigger sphere placement in the player's local space: 0.6 up, 0.4 forward, radius 0.8.
    /// </summary>
    private const float HitHeight = 0.6f;
    private const float HitForwardOffset = 0.4f;
    private const float HitRadius = 0.8f;
    private const float PushForce = 120f;
    /// <summary>
    /// Chop damage and tool tier are added to the hit alongside blunt damage, for props the trigger
    /// touches.
    /// </summary>
    private const float BushChopDamage = 20f;
    private const int BushToolTier = 100;
    /// <summary>
    /// Seconds before releasing block can end the charge.
    /// </summary>
    private const float MinAbortDuration = 1f;
    /// <summary>
    /// Seconds taken to ease the camera pitch to 15 degrees.
    /// </summary>
    private const float SmoothInDuration = 0.3f;
    private const float StickForwardThreshold = 0.5f;

    private static readonly int ChargeHash = "TT_Bulwark_ShieldCharge".GetStableHashCode();
    private static readonly int CooldownHash = "TT_Bulwark_ShieldCharge_CD".GetStableHashCode();

    /// <summary>
    /// Per-charge state shared by the input, look and control patches; one set exists at a time,
    /// tied to the local player.
    /// </summary>
    private static GameObject? _hitObject;
    private static float _damagePct;
    private static float _chargeYaw;
    private static float _originalPitch;
    private static float _smoothInTime;
    private static float _chargeStartTime;
    private static GameObject? _hitSfxPrefab;

    /// <summary>
    /// Every charge patch below gates on this: a charge exists only for the local player while the
    /// charge effect is present.
    /// </summary>
    private static bool IsCharging(Character character) =>
        character == Player.m_localPlayer && character.GetSEMan().HaveStatusEffect(ChargeHash);

    // Swallows the gamepad auto-pickup press when it starts a charge.
    public static void OnShieldChargeInputPrefix(Player instance)
    {
        // Only when auto-pickup is pressed this frame while the alt-keys button is held.
        if (!ZInput.GetButtonDown("JoyAutoPickup") || !ZInput.GetButton("JoyAltKeys")) return;
        if (WantsCharge(instance, out _, out _)) ZInput.ResetButtonStatus("JoyAutoPickup");
    }

    /// <summary>
    /// True for the local player with a tower shield and a positive charge damage value; it checks
    /// no input, stamina or cooldown.
    /// </summary>
    public static bool OwnsBlockSprint(Player player)
    {
        if (player != Player.m_localPlayer || !PatchGuards.IsTowerShieldEquipped(player)) return false;

        var runtime = TalentRuntimeService.GetCached(player);
        return runtime != null && runtime.Cache.GetFloat("bulwark_shield_charge_damage_pct", 0f) > 0f;
    }

    /// <summary>
    /// Checks in order: local player, blocking, tower shield, run pressed this frame, forward held
    /// or stick y at least 0.5, runtime present, positive damage pct, no charge or cooldown active,
    /// enough stamina. Both outputs stay 0 when an early check fails.
    /// </summary>
    private static bool WantsCharge(Player instance, out float damagePct, out float staminaCost)
    {
        damagePct = 0f;
        staminaCost = 0f;
        if (instance != Player.m_localPlayer) return false;
        if (!instance.IsBlocking()) return false;
        if (!PatchGuards.IsTowerShieldEquipped(instance)) return false;
        if (!ZInput.GetButtonDown("Run") && !ZInput.GetButtonDown("JoyRun")) return false;
        if (!ZInput.GetButton("Forward") && ZInput.GetJoyLeftStick().y < StickForwardThreshold) return false;

        var runtime = TalentRuntimeService.GetCached(instance);
        if (runtime == null) return false;

        damagePct = runtime.Cache.GetFloat("bulwark_shield_charge_damage_pct", 0f);
        if (damagePct <= 0f) return false;

        var sem = instance.GetSEMan();
        if (sem == null) return false;
        if (sem.HaveStatusEffect(ChargeHash) || sem.HaveStatusEffect(CooldownHash)) return false;

        staminaCost = runtime.Cache.GetFloat("bulwark_shield_charge_cost", 0f);
        return instance.HaveStamina(staminaCost);
    }

    public static void OnShieldChargeInputPostfix(Player instance)
    {
        if (!WantsCharge(instance, out var damagePct, out var staminaCost)) return;

        instance.UseStamina(staminaCost);
        // Stamina is spent first; the charge state below is set only when the status effect was
        // added.
        if (instance.GetSEMan().AddStatusEffect(ChargeHash) == null) return;

        // Heading and pitch are captured at launch; the look postfix steers from this heading and
        // eases pitch away from the stored value.
        _chargeYaw = instance.m_lookYaw.eulerAngles.y;
        _originalPitch = instance.m_lookPitch;
        _smoothInTime = 0f;
        // Read by the SetControls prefix to allow aborting after one second.
        _chargeStartTime = Time.time;
        _damagePct = damagePct;
        // Built after _damagePct is set because the trigger's blunt damage reads it.
        CreateHitAoe(instance);
        instance.Message(MessageHud.MessageType.Center, "$tt_bulwark_shield_charge_shout");
    }

    private static void CreateHitAoe(Player player)
    {
        DestroyHitAoe();
        _hitObject = new GameObject("TT_ShieldCharge_Hit");
        // Kept inactive while components are added and configured, and activated only after
        // Aoe.Setup, so the Aoe starts with its settings in place.
        _hitObject.SetActive(false);
        // Parented to the player so the sphere travels with the charge.
        _hitObject.transform.SetParent(player.transform, false);
        _hitObject.transform.localPosition = new Vector3(0f, HitHeight, HitForwardOffset);
        _hitObject.transform.localRotation = Quaternion.identity;

        var sphere = _hitObject.AddComponent<SphereCollider>();
        sphere.isTrigger = true;
        sphere.radius = HitRadius;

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

        // The sound prefab is looked up once and cached for later charges.
        if (_hitSfxPrefab == null) _hitSfxPrefab = ZNetScene.instance?.GetPrefab("sfx_wood_blocked");
        if (_hitSfxPrefab != null)
        {
            aoe.m_hitEffects = new EffectList
            {
                m_effectPrefabs = [new EffectList.EffectData { m_prefab = _hitSfxPrefab, m_enabled = true }]
            };
        }

        var hit = new HitData();
        // Blunt damage = max health × damage pct, fixed at launch; 150 max health at 0.4 gives 60.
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
        // With no trigger it only clears the field. Called before each new trigger and when the
        // charge effect stops.
        if (_hitObject != null) UnityEngine.Object.Destroy(_hitObject);
        _hitObject = null;
    }

    public static void OnShieldChargeLookPostfix(Player instance)
    {
        if (!IsCharging(instance)) return;

        // Keys give -1, 0 or 1; stick X is added and the sum clamped to [-1, 1].
        var steer = (ZInput.GetButton("Right") ? 1f : 0f) - (ZInput.GetButton("Left") ? 1f : 0f);
        steer = Mathf.Clamp(steer + ZInput.GetJoyLeftStickX(), -1f, 1f);
        // At full steer the heading turns 90 degrees per second, so half a second of Right turns
        // 45 degrees.
        _chargeYaw += steer * TurnSpeed * Time.deltaTime;
        instance.m_lookYaw = Quaternion.Euler(0f, _chargeYaw, 0f);

        _smoothInTime += Time.deltaTime;
        // Pitch moves linearly from the launch pitch to 15 over 0.3 s, halfway at 0.15 s, then
        // stays at 15.
        instance.m_lookPitch = _smoothInTime < SmoothInDuration
            ? Mathf.Lerp(_originalPitch, 15f, _smoothInTime / SmoothInDuration)
            : 15f;
    }

    // Mouse look is frozen while charging; steering goes through the move keys.
    [HarmonyPatch(typeof(Player), nameof(Player.SetMouseLook))]
    public static class ShieldChargeMouseLookPatch
    {
        private static void Prefix(Player __instance, ref Vector2 mouseLook)
        {
            if (IsCharging(__instance)) mouseLook = Vector2.zero;
        }
    }

    // Holds the shield up and suppresses other actions during the charge.
    [HarmonyPatch(typeof(Player), nameof(Player.SetControls))]
    public static class ShieldChargeBlockForcePatch
    {
        private static void Prefix(Player __instance, ref Vector3 movedir, ref bool attack, ref bool attackHold,
            ref bool secondaryAttack, ref bool secondaryAttackHold, ref bool block, ref bool blockHold,
            ref bool jump, ref bool crouch, ref bool run, ref bool autoRun, ref bool dodge)
        {
            if (!IsCharging(__instance)) return;

            // After the first second, letting go of block removes the charge and adds the
            // cooldown, and this frame's inputs pass through unchanged.
            if (Time.time - _chargeStartTime >= MinAbortDuration && !blockHold)
            {
                var sem = __instance.GetSEMan();
                sem?.RemoveStatusEffect(ChargeHash);
                sem?.AddStatusEffect(CooldownHash);
                return;
            }

            // Otherwise every move and action input is cleared and block is forced on; forward
            // motion comes from the UpdateWalking prefix, not movedir.
            movedir = Vector3.zero;
            attack = attackHold = secondaryAttack = secondaryAttackHold = false;
            jump = crouch = dodge = false;
            run = autoRun = false;
            blockHold = true;
            block = true;
        }
    }

    // Drives the player along the charge heading.
    [HarmonyPatch(typeof(Character), nameof(Character.UpdateWalking))]
    public static class ShieldChargeDrivePatch
    {
        private static void Prefix(Character __instance)
        {
            if (!IsCharging(__instance)) return;
            // Overrides the zeroed input each walking update with the forward vector of the charge
            // heading.
            __instance.m_moveDir = Quaternion.Euler(0f, _chargeYaw, 0f) * Vector3.forward;
        }
    }
}

// ───────────────────────────────────────────────────────────────────────────
// Sworn Shield
// ───────────────────────────────────────────────────────────────────────────
//
// Enemy damage to an ally standing close to a Bulwark whose shield is open is
// shared with that Bulwark: a fraction of it (share_pct) is redirected onto the
// Bulwark. The ally's share is applied by shrinking the hit before it reaches
// the ally, and the transfer is clamped to the Bulwark's own remaining floor
// headroom.
public static class BulwarkSwornShieldPatch
{
    private const string RpcName = "TT_SwornShield";

    public static void Register() => PlayerRpcRegistry.Register(RegisterRpc);

    // Receiving client applies the transferred damage to its own Bulwark.
    private static void RegisterRpc(Player player)
    {
        if (player.m_nview == null) return;
        // The payload is the ally's ZDOID and the damage amount moved onto the Bulwark.
        player.m_nview.Register<ZDOID, float>(RpcName, (_, allyId, amount) =>
        {
            if (player != Player.m_localPlayer) return;   // fires on every instance
            Effects.BulwarkSwornShieldEffect.Receive(player, allyId, amount);
        });
    }

    /// <summary>
    /// Prefix on damage application: only enemy hits on a character with the ally status effect are
    /// shared.
    /// </summary>
    public static void OnCharacterApplyDamagePrefix(Character instance, HitData hit)
    {
        if (hit.m_hitType != HitData.HitType.EnemyHit) return;             // PvE only
        if (!instance.GetSEMan().HaveStatusEffect(Effects.SE_BulwarkSwornShieldAlly.Hash)) return;

        var bulwark = NearestBulwark(instance, out var share);
        if (bulwark == null) return;

        // Example: 100 total, share 0.3 and 20 floor room give min(30, 20) = 20; the modifier 0.8
        // leaves the ally 80. A zero total gives zero transfer and returns before the division.
        var total    = hit.GetTotalDamage();
        var transfer = Mathf.Min(total * share,
            Effects.BulwarkSwornShieldEffect.FloorRoom(bulwark));
        if (transfer <= 0f) return;

        // The ally keeps (total - transfer).
        hit.ApplyModifier(1f - transfer / total);
        // Sent through the Bulwark's network view; the handler acts only where that Bulwark is the
        // local player.
        bulwark.m_nview.InvokeRPC(RpcName, instance.GetZDOID(), transfer);
    }

    /// <summary>
    /// Returns the nearest open Bulwark within the effect radius along with its share, or null with
    /// share 0.
    /// </summary>
    private static Player NearestBulwark(Character ally, out float share)
    {
        Player? best = null;
        share = 0f;
        var pos  = ally.transform.position;
        // Starting at the radius limits candidates to it. An equal distance replaces the current
        // best, so the later player wins a tie.
        var bestDistance = Effects.BulwarkSwornShieldEffect.Radius;

        foreach (var p in Player.GetAllPlayers())
        {
            if (p == ally || p.m_nview == null || !p.m_nview.IsValid()) continue;
            // Players without the share key read 0 here and are skipped.
            var s = p.m_nview.GetZDO().GetFloat("bulwark_sworn_shield_share_pct", 0f);
            if (s <= 0f || !Effects.BulwarkSwornShieldEffect.IsOpen(p)) continue;
            var d = Vector3.Distance(p.transform.position, pos);
            if (d > bestDistance) continue;
            bestDistance = d;
            best  = p;
            share = s;
        }
        return best!;
    }
}

// ───────────────────────────────────────────────────────────────────────────
// Warden
// ───────────────────────────────────────────────────────────────────────────
//
// Self-cast taunt on its key binding while a tower shield or sledge is
// equipped. Every nearby enemy focuses the caster for 10 seconds. The aggro is
// applied by each creature's owner: for non-owned creatures the caster asks the
// owner over RPC and the owner applies it.
public static class BulwarkWardenPatch
{
    private const string RpcName = "TT_Warden";
    private const float AggroLockDuration = 10f;

    private static readonly int WardenHash = "TT_Bulwark_Warden".GetStableHashCode();
    private static readonly int CooldownHash = "TT_Bulwark_Warden_CD".GetStableHashCode();

    // ZDO keys holding the taunt target and its expiry.
    private static readonly KeyValuePair<int, int> TauntTargetKey =
        ZDO.GetHashZDOID("bulwark_warden_taunt_target");
    private static readonly int TauntExpiryHash = "bulwark_warden_taunt_expiry".GetStableHashCode();

    private static readonly List<Character> _nearbyBuffer = [];

    // Owner-side receiver, registered in MonsterAI.Awake for every creature.
    [HarmonyPatch(typeof(MonsterAI), nameof(MonsterAI.Awake))]
    public static class RegisterWardenRpc
    {
        /// <summary>
        /// Registers on each MonsterAI whose view is valid at Awake; the handler re-checks validity
        /// and ownership when the RPC arrives.
        /// </summary>
        private static void Postfix(MonsterAI __instance)
        {
            var nview = __instance.m_nview;
            if (nview == null || !nview.IsValid()) return;
            var ai = __instance;
            nview.Register<ZDOID>(RpcName, (_, playerZdoid) =>
            {
                if (ai == null || nview == null || !nview.IsValid()) return;
                if (!nview.IsOwner()) return;
                // The caster is resolved from its ZDOID; nothing happens if that instance isn't
                // loaded on this client.
                var go = ZNetScene.instance.FindInstance(playerZdoid);
                if (go == null) return;
                var player = go.GetComponent<Player>();
                if (player == null) return;
                ApplyAggro(ai, player);
            });
        }
    }

    // Holds the taunt target in BaseAI.FindEnemy while the ZDO key says so.
    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.FindEnemy))]
    public static class AggroLockPatch
    {
        /// <summary>
        /// Returning false skips the original FindEnemy and returns the taunt target; returning
        /// true falls back to the normal search.
        /// </summary>
        private static bool Prefix(BaseAI __instance, ref Character __result)
        {
            var nview = __instance.m_nview;
            if (nview == null || !nview.IsValid()) return true;

            var zdo = nview.GetZDO();
            // A missing or non-positive expiry means no taunt.
            if (!zdo.GetFloat(TauntExpiryHash, out var expiry) || expiry <= 0f) return true;

            var ai = __instance as MonsterAI;
            // Compared against network time, the same clock ApplyAggro uses when writing the
            // expiry.
            if (ZNet.instance.GetTimeSeconds() > expiry)
            {
                ExpireTaunt(ai, zdo);
                return true;
            }

            var targetGo = ZNetScene.instance.FindInstance(zdo.GetZDOID(TauntTargetKey));
            var target = targetGo != null ? targetGo.GetComponent<Character>() : null;
            // A missing or dead target ends the taunt early.
            if (target == null || target.IsDead())
            {
                ExpireTaunt(ai, zdo);
                return true;
            }

            // Keep circleTarget from resetting m_targetCreature while taunted.
            if (ai != null) ai.m_circleTargetInterval = 0f;

            __result = target;
            return false;
        }

        private static void ExpireTaunt(MonsterAI? ai, ZDO zdo)
        {
            // ai is null when the BaseAI isn't a MonsterAI; then only the ZDO keys are cleared.
            if (ai != null)
            {
                // Restore the prefab's retarget interval so later searches use it.
                var prefab = ZNetScene.instance.GetPrefab(zdo.GetPrefab());
                var prefabAi = prefab != null ? prefab.GetComponent<MonsterAI>() : null;
                if (prefabAi != null) ai.m_circleTargetInterval = prefabAi.m_circleTargetInterval;
            }
            ZdoValues.ClearFloat(zdo, TauntExpiryHash);
            // The target key is written only when a target is still stored.
            if (!zdo.GetZDOID(TauntTargetKey).IsNone()) zdo.Set(TauntTargetKey, ZDOID.None);
        }
    }

    // Activates Warden on its key binding when it is neither active nor cooling down.
    public static void OnPlayerUpdatePostfix(Player instance)
    {
        if (instance != Player.m_localPlayer) return;

        var runtime = TalentRuntimeService.GetCached(instance);
        if (runtime == null || !runtime.Cache.HasFlag("bulwark_warden")) return;
        if (!PatchGuards.IsTowerShieldEquipped(instance) && !PatchGuards.IsSledgeEquipped(instance)) return;
        if (!PatchGuards.TalentKeyDown(instance, KeyBindings.BulwarkWardenActivate)) return;

        var sem = instance.GetSEMan();
        if (sem == null) return;
        if (sem.HaveStatusEffect(WardenHash) || sem.HaveStatusEffect(CooldownHash)) return;
        // Adding the effect starts the 10-second duration; if it can't be added, no taunt is cast.
        if (sem.AddStatusEffect(WardenHash) == null) return;

        // Defaults to 0 when the talent value is missing.
        var radius = runtime.Cache.GetFloat("bulwark_warden_radius", 0f);
        ExecuteWarden(instance, radius);
    }

    private static void ExecuteWarden(Player player, float radius)
    {
        var playerZdoid = player.GetZDOID();
        var pos = player.transform.position;
        _nearbyBuffer.Clear();
        Character.GetCharactersInRange(pos, radius, _nearbyBuffer);

        var count = 0;
        foreach (var creature in _nearbyBuffer)
        {
            if (!BaseAI.IsEnemy(player, creature)) continue;
            var ai = creature.GetBaseAI() as MonsterAI;
            if (ai == null) continue; // tamed/AnimalAI, merchants, vendors

            var nv = creature.m_nview;
            if (nv == null || !nv.IsValid()) continue;

            // Creatures this client owns are aggroed directly, others through the RPC to their
            // owner; both count toward the shout.
            if (nv.IsOwner()) ApplyAggro(ai, player);
            else nv.InvokeRPC(RpcName, playerZdoid);
            count++;
        }

        if (count > 0)
            player.Message(MessageHud.MessageType.Center, "$tt_bulwark_warden_shout");
    }

    // Points the AI at the target and stores the taunt in the ZDO; the
    // aggro-lock patch holds it through BaseAI.FindEnemy until it expires.
    private static void ApplyAggro(MonsterAI ai, Character target)
    {
        // Replaces the AI's current target, clears any static target and forces it alerted.
        ai.m_targetCreature = target;
        ai.m_lastKnownTargetPos = target.transform.position;
        ai.m_beenAtLastPos = false;
        ai.m_targetStatic = null;
        ai.SetAlerted(true);

        var zdo = ai.m_nview.GetZDO();
        zdo.Set(TauntTargetKey, target.GetZDOID());
        // Expiry = current network time + 10 s, stored as a float.
        zdo.Set(TauntExpiryHash, (float)(ZNet.instance.GetTimeSeconds() + AggroLockDuration));

        // A zero retarget interval holds the taunt; ExpireTaunt restores the prefab's value.
        ai.m_circleTargetInterval = 0f;
    }
}
