/*
 * Defines five Bulwark status effects: Battle Hardened, which carries a stagger modifier; Shield
 * Charge and its cooldown; and Warden and its cooldown. Shield Charge and Warden start their
 * cooldown effect from Stop through CooldownChain, so each active effect leads straight into a 30
 * s cooldown. Battle Hardened and Warden mirror their active state to HealthBarStatusEffects in
 * Setup and Stop. Warden heals the player by a share of max health on each hit taken while
 * blocking.
 */
using System.Collections.Generic;
using Core;
using Integration;
using Talents.Shared;
using UnityEngine;

namespace Talents.Bulwark {
    public class SE_BulwarkBattleHardened : SE_Stats {
        public const string EffectName = "TT_Bulwark_BattleHardened";
        /// <summary>
        /// Recomputed from the effect name on each access; this is the same name the setup code
        /// registers the effect under.
        /// </summary>
        public static int Hash => EffectName.GetStableHashCode();

        public override void Setup(Character character) {
            m_name = "$tt_bulwark_battle_hardened_se_name";
            m_tooltip = "$tt_bulwark_battle_hardened_se_desc";
            // Longer than the one-second refresh in BulwarkBattleHardenedPatch, so the effect
            // persists between refreshes and ends 1.5 s after the last one.
            m_ttl = 1.5f;
            m_icon = IconRegistry.Get("bulwark.battle_hardened");
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void Stop() {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
        }

        public override void SetLevel(int itemLevel, float skillLevel) {
            base.SetLevel(itemLevel, skillLevel);
            // Here skillLevel is the total stagger percentage that the patch passes to
            // AddStatusEffect, not a skill value.
            m_staggerModifier = skillLevel;
        }

        /// <summary>
        /// Returns no text, so nothing is drawn over the icon.
        /// </summary>
        public override string GetIconText() => "";
    }

    public class SE_BulwarkShieldCharge : SE_Stats {
        public const string EffectName = "TT_Bulwark_ShieldCharge";
        public const float ChargeDuration = 4f;
        const float SpeedModifier = 0.8f;
        /// <summary>
        /// Shared by every Shield Charge instance and filled on the first Setup.
        /// </summary>
        static EffectList _startEffects;

        public override void Setup(Character character) {
            m_name = "$tt_bulwark_shield_charge_name";
            m_tooltip = "$tt_bulwark_shield_charge_desc";
            m_ttl = ChargeDuration;
            m_icon = IconRegistry.Get("bulwark.shield_charge");
            m_speedModifier = SpeedModifier;
            m_startEffects = GetStartEffects();
            base.Setup(character);
        }

        /// <summary>
        /// Builds the list on the first call and keeps it. If the sound prefab cannot be found at
        /// that moment, the kept list is empty and later calls return it unchanged.
        /// </summary>
        static EffectList GetStartEffects() {
            if (_startEffects != null) return _startEffects;
            var effectList = new List<EffectList.EffectData>();
            var dvergerCry = ZNetScene.instance?.GetPrefab("sfx_dverger_vo_attack");
            if (dvergerCry != (Object)null) {
                effectList.Add(new EffectList.EffectData {
                    m_prefab = dvergerCry,
                    m_enabled = true
                });
            }
            _startEffects = new EffectList { m_effectPrefabs = effectList.ToArray() };
            return _startEffects;
        }

        static readonly int CooldownHash = SE_BulwarkShieldChargeCooldown.EffectName.GetStableHashCode();

        /// <summary>
        /// The charge's hit area is destroyed first, then the base stop runs, and only then is the
        /// cooldown effect started after this one.
        /// </summary>
        public override void Stop() {
            BulwarkShieldChargePatch.DestroyHitAoe();
            base.Stop();
            CooldownChain.StartAfter(this, CooldownHash);
        }
    }

    public class SE_BulwarkShieldChargeCooldown : SE_Stats {
        public const string EffectName = "TT_Bulwark_ShieldCharge_CD";
        public const float Cooldown = 30f;

        public override void Setup(Character character) {
            m_name = "$tt_bulwark_shield_charge_name";
            m_tooltip = "$tt_bulwark_shield_charge_desc";
            m_ttl = Cooldown;
            m_cooldownIcon = true;
            m_icon = IconRegistry.Get("bulwark.shield_charge");
            base.Setup(character);
        }
    }

    public class SE_BulwarkWarden : SE_Stats {
        public const string EffectName = "TT_Bulwark_Warden";
        public const float Duration = 10f;
        public static int Hash => EffectName.GetStableHashCode();
        /// <summary>
        /// Replaced in Setup with the absorb visual and sound; the initial empty list gives
        /// OnDamaged an object to call even before Setup runs.
        /// </summary>
        EffectList _absorbEffects = new EffectList();

        public override void Setup(Character character) {
            m_name = "$tt_bulwark_warden_name";
            m_tooltip = "$tt_bulwark_warden_desc";
            m_ttl = Duration;
            m_icon = IconRegistry.Get("bulwark.warden");
            _absorbEffects = StatusEffectVfx.OneShot(
                "vfx_bulwark_warden_absorb",
                "sfx_metal_shield_blocked");
            m_startEffects = StatusEffectVfx.StartEffects(
                "vfx_bulwark_warden",
                "sfx_dverger_fireball_rain_shot");
            base.Setup(character);
            HealthBarStatusEffects.SyncActive(character, Hash, true);
        }

        public override void OnDamaged(HitData hit, Character attacker) {
            // The second test uses Unity's overloaded null check, so a destroyed player object is
            // skipped as well.
            if (!(m_character is Player player ) || !player ) return;
            if (!player.IsBlocking()) return;
            var runtime = TalentRuntimeService.GetCached(player);
            // With no cached runtime the percentage is 0, so the heal adds nothing but the absorb
            // effect still plays. Example: 0.04 on 300 max health heals 12.
            float healPct = runtime?.Cache.GetFloat("bulwark_warden_heal_pct", 0f) ?? 0f;
            m_character.Heal(m_character.GetMaxHealth() * healPct);
            // Falls back to the character's centre when the hit has no point, and turns the effect
            // back toward the attacker only when the hit has a direction.
            Vector3 hitPoint = hit.m_point != Vector3.zero ? hit.m_point : m_character.GetCenterPoint();
            Quaternion rotation = hit.m_dir != Vector3.zero
                ? Quaternion.LookRotation(-hit.m_dir)
                : Quaternion.identity;
            _absorbEffects.Create(hitPoint, rotation);
        }

        static readonly int CooldownHash = SE_BulwarkWardenCooldown.EffectName.GetStableHashCode();

        public override void Stop() {
            HealthBarStatusEffects.SyncActive(m_character, Hash, false);
            base.Stop();
            CooldownChain.StartAfter(this, CooldownHash);
        }
    }

    public class SE_BulwarkWardenCooldown : SE_Stats {
        public const string EffectName = "TT_Bulwark_Warden_CD";
        public const float Cooldown = 30f;

        public override void Setup(Character character) {
            m_name = "$tt_bulwark_warden_name";
            m_tooltip = "$tt_bulwark_warden_desc";
            m_ttl = Cooldown;
            m_cooldownIcon = true;
            m_icon = IconRegistry.Get("bulwark.warden");
            base.Setup(character);
        }
    }
}
