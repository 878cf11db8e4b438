/*
 * Harmony patches that apply Warcaller talents to vanilla game code. DivineFavorCyclePatch splits
 * the guardian power key into two uses for the local player: a short press still activates the
 * power on release, and a hold steps through the unlocked powers. Its static fields carry the
 * press state from frame to frame. The other patches shorten the guardian cooldown, raise a timed
 * tame copy of a slain creature for a nearby player, and unsummon that copy once its network-time
 * deadline passes. They also speed the local ship, swap Wet for the Seaborn effect, and scale the
 * riding skill factor inside Sadle.ApplyControlls through an injected call.
 */
using System.Collections.Generic;
using System.Reflection.Emit;
using HarmonyLib;
using Core;
using Talents.Shared;
using Talents.Warcaller;
using Talents.Warcaller.Effects;
using UnityEngine;

namespace Talents.Warcaller.Patches {
    // Holding the guardian power key cycles through the unlocked powers;
    // a short press still activates the selected one.
    [HarmonyPatch]
    internal static class DivineFavorCyclePatch {
        /// <summary>
        /// Seconds of holding before the first cycle. CycleInterval spaces each later one, so steps
        /// fire at 0.8 s, 1.6 s and 2.4 s of hold.
        /// </summary>
        private const float HoldThreshold = 0.8f;
        private const float CycleInterval = 0.8f;
        /// <summary>
        /// Vanilla powers always come first in the cycle order, and GetPowers appends any extra
        /// powers found in ObjectDB after them.
        /// </summary>
        private static readonly string[] VanillaPowers = {
            "GP_Eikthyr", "GP_TheElder", "GP_Bonemass", "GP_Moder", "GP_Yagluth", "GP_Queen", "GP_Fader"
        };
        /// <summary>
        /// Cached list built by GetPowers for the ObjectDB held in _powersFor; it is rebuilt when
        /// ObjectDB.instance changes.
        /// </summary>
        private static readonly List<string> _powers = new List<string>();
        private static ObjectDB _powersFor;
        /// <summary>
        /// _pressed marks a press that is eligible for cycling. _releasing is set only while
        /// UpdatePostfix itself calls StartGuardianPower, so the prefix lets that call through.
        /// _heldFor and _cycles count hold time and steps taken for the current press.
        /// </summary>
        private static bool _pressed;
        private static bool _releasing;
        private static float _heldFor;
        private static int _cycles;

        private static bool CanCycle(Player player) {
            return TalentRuntimeService.HasTalent(player, "warcaller_divine_favor_cycle");
        }

        /// <summary>
        /// True on the frame the guardian power input starts. That is the keyboard GP button; on
        /// gamepad, unless JoyAltKeys is held, it is JoyGP in the default layout, and otherwise
        /// either stick clicked while both sticks are held.
        /// </summary>
        private static bool GpDown() {
            if (ZInput.GetButtonDown("GP")) {
                return true;
            }
            if (!ZInput.IsGamepadActive() || ZInput.GetButton("JoyAltKeys")) {
                return false;
            }
            if (ZInput.InputLayout == InputLayout.Default) {
                return ZInput.GetButtonDown("JoyGP");
            }
            return GamepadGpHeld() && (ZInput.GetButtonDown("JoyLStick") || ZInput.GetButtonDown("JoyRStick"));
        }

        /// <summary>
        /// Whether the gamepad guardian power input is currently held, using the same layouts as
        /// GpDown.
        /// </summary>
        private static bool GamepadGpHeld() {
            if (!ZInput.IsGamepadActive()) {
                return false;
            }
            if (ZInput.InputLayout == InputLayout.Default) {
                return ZInput.GetButton("JoyGP");
            }
            return ZInput.GetButton("JoyLStick") && ZInput.GetButton("JoyRStick");
        }

        /// <summary>
        /// Blocks vanilla activation for the local player who has the cycle talent while a press is
        /// starting or in progress, so activation waits until UpdatePostfix sees a short release.
        /// Checking GpDown as well as _pressed covers the press frame even if UpdatePostfix has not
        /// yet recorded it. Players without the talent keep the vanilla behaviour.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch(typeof(Player), "StartGuardianPower")]
        private static bool StartGuardianPowerPrefix(Player __instance) {
            if (__instance != Player.m_localPlayer || _releasing) {
                return true;
            }
            if (!GpDown() && !_pressed) {
                return true;
            }
            return !CanCycle(__instance);
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(Player), "Update")]
        private static void UpdatePostfix(Player __instance) {
            if (__instance != Player.m_localPlayer) {
                return;
            }
            if (GpDown()) {
                // A new press is tracked only when the player can take input, no radial or build
                // piece menu is open and the talent is present. Otherwise _pressed stays false and
                // vanilla handling applies.
                _pressed = __instance.TakeInput() && !Hud.InRadial() && !Hud.IsPieceSelectionVisible()
                    && CanCycle(__instance);
                _heldFor = 0f;
                _cycles = 0;
                return;
            }
            if (!_pressed) {
                return;
            }
            // Releasing GP while JoyAltKeys is held ends the press without activating anything.
            if (!ZInput.GetButton("GP") && ZInput.GetButton("JoyAltKeys")) {
                _pressed = false;
                return;
            }
            // On release, a press with no cycles counts as a short tap and activates the selected
            // power; once any cycle has happened, the release does nothing. _releasing is cleared
            // in finally so an exception cannot leave the prefix bypassed.
            if (!ZInput.GetButton("GP") && !GamepadGpHeld()) {
                _pressed = false;
                if (_cycles == 0) {
                    _releasing = true;
                    try {
                        __instance.StartGuardianPower();
                    } finally {
                        _releasing = false;
                    }
                }
                return;
            }
            // Losing input, for example to a menu, cancels the press silently.
            if (!__instance.TakeInput()) {
                _pressed = false;
                return;
            }
            _heldFor += Time.deltaTime;
            // Example: a key held for 1.7 s passes this check at 0.8 s (cycles 0) and at 1.6 s
            // (cycles 1), giving two steps; a third step would need 2.4 s.
            if (_heldFor >= HoldThreshold + _cycles * CycleInterval) {
                _cycles++;
                CycleGuardianPower(__instance);
            }
        }

        /// <summary>
        /// Selects the next power after the current one that the player has unlocked (has its
        /// unique key), wrapping around, and shows its name in the centre of the screen. If the
        /// current power is in the list, the loop runs Count-1 steps and skips it. If not, current
        /// is -1 and the loop visits every entry from index 0. Example with 7 powers and current 2:
        /// indices 3, 4, 5, 6, 0, 1. With none unlocked, nothing changes.
        /// </summary>
        private static void CycleGuardianPower(Player player) {
            List<string> powers = GetPowers();
            int current = powers.IndexOf(player.GetGuardianPowerName());
            for (int step = 1; step < powers.Count + (current < 0 ? 1 : 0); step++) {
                string name = powers[(current + step) % powers.Count];
                if (!player.HaveUniqueKey(name)) {
                    continue;
                }
                player.SetGuardianPower(name);
                player.GetGuardianPowerHUD(out StatusEffect se, out float cooldown);
                if (se) {
                    player.Message(MessageHud.MessageType.Center, se.m_name, 0, null, false);
                }
                return;
            }
        }

        /// <summary>
        /// Returns the vanilla powers followed by every other status effect in ObjectDB with a
        /// positive cooldown and an activation animation, without duplicates. The result is cached
        /// against the ObjectDB instance, so the scan runs once per instance.
        /// </summary>
        private static List<string> GetPowers() {
            if (_powersFor == ObjectDB.instance) {
                return _powers;
            }
            _powersFor = ObjectDB.instance;
            _powers.Clear();
            _powers.AddRange(VanillaPowers);
            foreach (StatusEffect se in ObjectDB.instance.m_StatusEffects) {
                if (se == null || se.m_cooldown <= 0f || string.IsNullOrEmpty(se.m_activationAnimation)) {
                    continue;
                }
                if (!_powers.Contains(se.name)) {
                    _powers.Add(se.name);
                }
            }
            return _powers;
        }
    }

    [HarmonyPatch(typeof(Player), nameof(Player.ActivateGuardianPower))]
    internal static class DivineFavorPatch {
        /// <summary>
        /// After a guardian power activates, scales the local player's new cooldown by 1 minus the
        /// talent value; for example, 0.15 turns a 100 s cooldown into 85 s. A value of 0 or less
        /// leaves the cooldown unchanged.
        /// </summary>
        private static void Postfix(Player __instance) {
            if (__instance != Player.m_localPlayer) {
                return;
            }
            float reduction = TalentRuntimeService.GetValue(__instance, "warcaller_divine_favor_pct", 0f);
            if (reduction <= 0f) {
                return;
            }
            __instance.m_guardianPowerCooldown *= (1f - reduction);
        }
    }

    [HarmonyPatch(typeof(Character), nameof(Character.OnDeath))]
    internal static class RaiseDeadPatch {
        public const float DespawnTime = 30f;
        private const float NearbyRadius = 20f;
        internal const string DespawnAtKey = "warcaller_necromancer_despawn_at";
        /// <summary>
        /// Reused for every death to avoid allocating, and cleared before each query.
        /// </summary>
        private static readonly List<Player> _nearbyBuffer = new List<Player>();

        /// <summary>
        /// When a non-player, non-boss character dies, the first nearby player whose raise roll
        /// succeeds becomes the owner of a fresh tame copy of the same prefab. The copy despawns
        /// after DespawnTime seconds.
        /// </summary>
        private static void Postfix(Character __instance) {
            if (__instance.IsPlayer() || __instance.IsBoss()) {
                return;
            }
            Vector3 pos = __instance.transform.position;
            _nearbyBuffer.Clear();
            // Players within 20 m are tried in the order GetPlayersInRange fills the buffer, and
            // each rolls separately, so two players at 0.1 give a raise about 19% of the time.
            Player.GetPlayersInRange(pos, NearbyRadius, _nearbyBuffer);
            Player owner = null;
            foreach (Player p in _nearbyBuffer) {
                var zdo = p.m_nview.GetZDO();
                if (zdo == null) {
                    continue;
                }
                // The chance is read from the player's ZDO float, not from a talent lookup; a
                // value of 0.15 succeeds when Random.value is at most 0.15.
                float val = zdo.GetFloat("warcaller_necromancer_chance", 0f);
                if (val <= 0f) {
                    continue;
                }
                if (Random.value > val) {
                    continue;
                }
                owner = p;
                break;
            }
            if (owner == null) {
                return;
            }

            string summonName = Utils.GetPrefabName(__instance.gameObject);
            GameObject prefab = ZNetScene.instance.GetPrefab(summonName);
            // Only prefabs with a MonsterAI can be raised, since taming goes through
            // MonsterAI.MakeTame below.
            if (prefab == null || prefab.GetComponent<MonsterAI>() == null) {
                return;
            }

            Quaternion rot = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
            GameObject go = Object.Instantiate(prefab, pos, rot);
            ZNetView nview = go.GetComponent<ZNetView>();
            if (nview == null) {
                return;
            }

            MonsterAI monsterAI = go.GetComponent<MonsterAI>();
            Tameable tameable = go.GetComponent<Tameable>();
            // A creature without a Tameable gets one added so the summon can be commanded and
            // unsummoned.
            if (tameable == null) {
                tameable = go.AddComponent<Tameable>();
            }
            tameable.m_unsummonDistance = 50f;
            tameable.m_commandable = true;
            monsterAI.MakeTame();
            tameable.Command(owner, false);
            // The despawn deadline is stored on the summon's ZDO in network time, so
            // WarcallerNecromancerDespawnPatch can check it on whichever peer owns the object.
            nview.GetZDO()?.Set(DespawnAtKey, (float)(ZNet.instance.GetTimeSeconds() + DespawnTime));
        }
    }

    [HarmonyPatch(typeof(Tameable), nameof(Tameable.Update))]
    internal static class WarcallerNecromancerDespawnPatch {
        /// <summary>
        /// Runs on every Tameable update, but only objects carrying the despawn key set by
        /// RaiseDeadPatch are affected, and only the ZDO owner acts. The key is removed before
        /// UnSummon so the unsummon is triggered once.
        /// </summary>
        private static void Postfix(Tameable __instance) {
            ZNetView nview = __instance.m_nview;
            if (nview == null || !nview.IsValid()) {
                return;
            }
            ZDO zdo = nview.GetZDO();
            if (!zdo.GetFloat(RaiseDeadPatch.DespawnAtKey, out float despawnAt)) {
                return;
            }
            if (!nview.IsOwner()) {
                return;
            }
            if (ZNet.instance.GetTimeSeconds() < despawnAt) {
                return;
            }
            zdo.RemoveFloat(RaiseDeadPatch.DespawnAtKey);
            __instance.UnSummon();
        }
    }

    [HarmonyPatch(typeof(Ship), nameof(Ship.GetSailForce))]
    public static class SeafarerShipPatch {
        // Only the local player's ship gets the boost.
        private static void Postfix(Ship __instance, ref Vector3 __result) {
            if (Ship.GetLocalShip() != __instance) {
                return;
            }
            float pct = TalentRuntimeService.GetValue(Player.m_localPlayer, "warcaller_seafarer_ship_speed_pct", 0f);
            if (pct == 0f) {
                return;
            }
            // Example: a value of 0.2 makes the sail force 1.2 times the vanilla result.
            __result *= (1f + pct);
        }
    }

    public static class SeafarerSeabornPatch {
        // For a local Seafarer player with the wet-immunity flag, the vanilla
        // Wet effect is replaced by the Seaborn effect, and burning wears off
        // faster while Seaborn is active.
        [HarmonyPatch(typeof(SEMan), nameof(SEMan.AddStatusEffect),
            new[] { typeof(int), typeof(bool), typeof(int), typeof(float), typeof(short) })]
        public static class ReplaceWetPatch {
            // Intercepts only the Wet hash. For a qualifying player it adds the Seaborn effect
            // instead, passing the wet speed talent value as the float level argument and
            // returning that instance as the result. Returning false skips the vanilla add, so Wet
            // is never applied. The nested AddStatusEffect call carries a different hash, so this
            // prefix passes it straight through.
            private static bool Prefix(SEMan __instance, int nameHash, bool resetTime,
                ref StatusEffect __result) {
                if (nameHash != SEMan.s_statusEffectWet) {
                    return true;
                }
                Player player = __instance.m_character as Player;
                if (player == null || player != Player.m_localPlayer) {
                    return true;
                }
                if (!Core.TalentRuntimeService.HasTalent(player, "warcaller_seafarer_wet_immune")) {
                    return true;
                }
                float speedBump = Core.TalentRuntimeService.GetValue(player,
                    "warcaller_seafarer_wet_speed_pct", 0f);
                __result = __instance.AddStatusEffect(
                    SE_WarcallerSeafarerSeaborn.Hash, resetTime, 0, speedBump, -1);
                return false;
            }
        }
        [HarmonyPatch(typeof(SE_Burning), nameof(StatusEffect.UpdateStatusEffect))]
        public static class BurningPatch {
            /// <summary>
            /// Acts only while burning damage remains and the character has Seaborn; the extra time
            /// is added on top of whatever the base update advanced.
            /// </summary>
            private static void Postfix(SE_Burning __instance, float dt) {
                if (__instance.m_fireDamageLeft <= 0f) {
                    return;
                }
                if (!__instance.m_character.GetSEMan().HaveStatusEffect(
                        SE_WarcallerSeafarerSeaborn.Hash)) {
                    return;
                }
                // Advance Burning's timer at 5× rate so it runs out sooner.
                __instance.m_time += dt * 5f;
            }
        }
    }

    [HarmonyPatch(typeof(Sadle), nameof(Sadle.ApplyControlls))]
    public static class TravelerRidePatch {
        internal const float FullBonusSkillFactor = 0.5f;
        /// <summary>
        /// Inserts a call to ApplyRideBonus right after each GetSkillFactor(SkillType) call in
        /// Sadle.ApplyControlls. The helper takes the float that call left on the stack and returns
        /// a float, so the following IL sees the same stack shape with an adjusted factor.
        /// </summary>
        private static IEnumerable<CodeInstruction> Transpiler(IEnumerable<CodeInstruction> instructions) {
            System.Reflection.MethodInfo getSkillFactor = AccessTools.Method(typeof(Skills), nameof(Skills.GetSkillFactor), new[] { typeof(Skills.SkillType) });
            foreach (CodeInstruction instr in instructions) {
                yield return instr;
                if (instr.Calls(getSkillFactor)) {
                    yield return new CodeInstruction(OpCodes.Call, AccessTools.Method(typeof(TravelerRidePatch), nameof(ApplyRideBonus)));
                }
            }
        }

        private static float ApplyRideBonus(float skillFactor) {
            float pct = TalentRuntimeService.GetValue(Player.m_localPlayer, "traveler_ride_pct", 0f);
            if (pct == 0f) {
                return skillFactor;
            }
            // The bonus ramps up with the riding skill factor and saturates
            // at FullBonusSkillFactor.
            float ramp = Mathf.Clamp01(skillFactor / FullBonusSkillFactor);
            // Example with pct 0.5: a factor of 0.25 gives ramp 0.5, so 0.25 × 1.25 = 0.3125; a
            // factor of 0.8 gives ramp 1, so 0.8 × 1.5 = 1.2.
            return skillFactor * (1f + pct * ramp);
        }
    }
}
