using Core;
using Integration;
using System.Collections.Generic;
using Talents.Cultist.Effects;
using Talents.Shared;
using UnityEngine;

namespace Talents.Cultist.Patches {
  /// <summary>
  /// Cultist's Elemental Mastery: frost hits stack chill until the target and the enemies around
  /// it freeze, poison hits corrode, every third lightning hit discharges into nearby enemies, and
  /// fire hits mark the target so a lethal burn tick releases the rest of its burn at once.
  /// </summary>
  public static class ElementalMasteryPatch {
    internal const int ChillStacks = 9;
    internal const float ChillDuration = 6f;
    /// <summary>Hits inside this window share one stack.</summary>
    internal const float MinStackInterval = 0.5f;
    /// <summary>Seconds after a freeze ends before the target can be chilled again.</summary>
    internal const float ThawTime = 8f;
    /// <summary>The thaw time for bosses.</summary>
    internal const float BossThawTime = 12f;
    /// <summary>How far a freeze spreads to other enemies.</summary>
    internal const float FreezeRadius = 3f;
    internal const int DischargeEvery = 3;
    internal const float ChargeDuration = 8f;
    internal const float DischargeRadius = 4f;
    /// <summary>Share of the target's stagger threshold the discharge deals to it.</summary>
    internal const float DischargeStaggerShare = 0.6f;
    /// <summary>Seconds a fire hit keeps the target marked for incineration.</summary>
    internal const float BurnMarkTime = 10f;
    /// <summary>Scales the incineration health threshold on bosses.</summary>
    internal const float BossIncinerateShare = 0.5f;

    internal const string ShatterEffect = "vfx_ice_hit";
    internal const string ShatterSound = "sfx_ice_hit";
    private const string DischargeEffect = "fx_JotunWitch_LightningBolt_Explosion";

    private const StatusEffect.StatusAttribute FrozenAttribute = (StatusEffect.StatusAttribute)(1 << 26);

    private static readonly int ChillKey = "tt_cultist_chill".GetStableHashCode();
    private static readonly int ChillEndKey = "tt_cultist_chill_end".GetStableHashCode();
    private static readonly int ChargeKey = "tt_cultist_charge".GetStableHashCode();
    private static readonly int ChargeEndKey = "tt_cultist_charge_end".GetStableHashCode();
    /// <summary>
    /// Held as a ZDOID key pair, not a single hash, because it stores an object id.
    /// </summary>
    private static readonly KeyValuePair<int, int> FireMasterKey = ZDO.GetHashZDOID("tt_cultist_fire_master");
    private static readonly int FireMasterEndKey = "tt_cultist_fire_master_end".GetStableHashCode();
    private static readonly int MasteryFlag = "cultist_elemental_mastery".GetStableHashCode();
    private static readonly int CorrosionKey = "cultist_mastery_corrosion_pct".GetStableHashCode();
    private static readonly int DischargeKey = "cultist_mastery_discharge_pct".GetStableHashCode();
    private static readonly int IncinerateKey = "cultist_mastery_incinerate_pct".GetStableHashCode();
    private static readonly List<Character> Nearby = new List<Character>();

    public static void Register() {
      // These values sync onto the player's ZDO. Hit handlers on any peer then read them from the
      // attacker's ZDO.
      Core.ZdoSyncService.RegisterFlag("cultist_elemental_mastery");
      Core.ZdoSyncService.RegisterFloat("cultist_mastery_corrosion_pct");
      Core.ZdoSyncService.RegisterFloat("cultist_mastery_discharge_pct");
      Core.ZdoSyncService.RegisterFloat("cultist_mastery_incinerate_pct");
    }

    public static void RegisterAnimationSpeed() =>
      AnimationSpeedManager.Add(FrozenAnimationSpeed, 400);

    private static double FrozenAnimationSpeed(Character character, double speed) {
      // With nobody frozen this skips the status lookup for every character. Players are never
      // held still.
      if (SE_CultistFrozen.ActiveCount == 0 || character is Player) return speed;
      return character.GetSEMan().HaveStatusEffect(SE_CultistFrozen.Hash) ? 0.0 : speed;
    }

    /// <summary>
    /// Adds the shatter bonus to a hit from the local mastery Cultist into a frozen enemy.
    /// </summary>
    public static void OnCharacterDamagePrefix(Character target, HitData hit) {
      if (target == null || target.IsPlayer()) return;
      var attacker = hit.GetAttacker() as Player;
      // Only the local attacker adds the shatter bonus, so it is applied once per hit.
      if (attacker == null || attacker != Player.m_localPlayer) return;
      if (!TalentRuntimeService.HasTalent(attacker, "cultist_elemental_mastery")) return;
      if (!TalentStatusAttributes.Has(target, FrozenAttribute)) return;
      float bonus = TalentRuntimeService.GetValue(attacker, "cultist_mastery_shatter_pct", 0f);
      DamagePot.AddHitBonus(bonus);
    }

    /// <summary>
    /// Counts one player hit from a mastery Cultist against the enemy it landed on, per element.
    /// </summary>
    public static void OnSEManDamagedPostfix(SEMan seman, HitData hit) {
      Character target = seman.m_character;
      if (target == null || target.IsPlayer() || target.IsDead()) return;
      // Only direct player hits count, so burn and poison ticks never build chill, charge,
      // corrosion or a fire mark.
      if (hit.m_hitType != HitData.HitType.PlayerHit) return;
      ZDO source = ZDOMan.instance.GetZDO(hit.m_attacker);
      if (source == null) return;
      // The flag comes from the attacker's ZDO, so this works on whichever peer runs the target's
      // SEMan.
      if (!source.GetBool(MasteryFlag, false)) return;

      ZDO zdo = target.m_nview != null ? target.m_nview.GetZDO() : null;
      if (zdo == null || ZNet.instance == null) return;
      long now = ElementalHits.NowMs();
      HitData.DamageModifiers modifiers = target.GetDamageModifiers();

      // A frozen target gains no chill, so hits during a freeze don't stack toward the next one.
      if (ElementalHits.Carries(hit, hit.m_damage.m_frost)
          && FrostSlows(modifiers.m_frost)
          && !seman.HaveStatusEffect(SE_CultistFrozen.Hash))
        Chill(target, seman, zdo, now, hit);
      if (ElementalHits.Carries(hit, hit.m_damage.m_poison) && Counts(modifiers.m_poison))
        Corrode(seman, source.GetFloat(CorrosionKey, 0f));
      if (ElementalHits.Carries(hit, hit.m_damage.m_lightning) && Counts(modifiers.m_lightning))
        Charge(target, zdo, now, hit, source.GetFloat(DischargeKey, 0f));
      if (ElementalHits.Carries(hit, hit.m_damage.m_fire) && Counts(modifiers.m_fire))
        MarkFire(zdo, now, hit.m_attacker);
    }

    /// <summary>
    /// Stamps the fire mark that arms the incineration, with the master's identity so the reader
    /// finds the right caster.
    /// </summary>
    private static void MarkFire(ZDO zdo, long now, ZDOID master) {
      // The same master's mark refreshed within the last stack interval is left as it stands.
      if (zdo.GetZDOID(FireMasterKey) == master && zdo.GetLong(FireMasterEndKey, 0L) - now
              > ElementalHits.Ms(BurnMarkTime - MinStackInterval))
        return;
      // Reached when the mark belongs to another master or is more than 0.5 s old. With an end of
      // 10000 ms, a hit at 400 ms sees 9600 > 9500 and is skipped; one at 600 ms restamps. A
      // different master takes the mark over.
      zdo.Set(FireMasterKey, master);
      zdo.Set(FireMasterEndKey, now + ElementalHits.Ms(BurnMarkTime));
    }

    /// <summary>
    /// Just before a burn tick lands on a marked target, if the tick plus the remaining burn would
    /// kill it and its health is within the master's incineration share, the remaining burn is
    /// added to this tick and cleared.
    /// </summary>
    public static void OnCharacterApplyDamagePrefix(Character target, HitData hit) {
      if (hit.m_hitType != HitData.HitType.Burning || target == null || target.IsPlayer()) return;
      if (target.IsDead()) return;
      ZNetView netView = target.m_nview;
      // Only the target's owner changes its burn, so a tick is inflated at most once.
      ZDO zdo = netView != null && netView.IsOwner() ? netView.GetZDO() : null;
      if (zdo == null || ZNet.instance == null || Game.instance == null) return;

      long endMs = zdo.GetLong(FireMasterEndKey, 0L);
      // A missing mark reads as end 0 and always counts as expired.
      if (ElementalHits.NowMs() >= endMs) return;

      SE_Burning burning = target.GetSEMan().GetStatusEffect(SEMan.s_statusEffectBurning) as SE_Burning;
      if (burning == null) return;
      // Wet targets are left alone.
      if (target.GetSEMan().HaveStatusEffect(SEMan.s_statusEffectWet)) return;
      float release = burning.m_fireDamageLeft + burning.m_spiritDamageLeft;

      float multiplier = Game.instance.GetDifficultyDamageScaleEnemy(target.transform.position)
                         * Game.m_playerDamageRate;
      // Example: a 5 fire tick plus 20 burn left, at multiplier 1, makes 25. That is below 30
      // health, so nothing happens.
      if (release <= 0f
          || (hit.m_damage.m_fire + hit.m_damage.m_spirit + release) * multiplier < target.GetHealth())
        return;

      ZDO masterZdo = ZDOMan.instance.GetZDO(zdo.GetZDOID(FireMasterKey));
      if (masterZdo == null || !masterZdo.GetBool(MasteryFlag, false)) return;

      // An incinerate share of 0.3 needs health at most 30% of max; a boss needs at most 15%.
      float fraction = masterZdo.GetFloat(IncinerateKey, 0f) * (target.IsBoss() ? BossIncinerateShare : 1f);
      if (target.GetHealth() > fraction * target.GetMaxHealth()) return;

      // The leftover burn joins this tick, and zeroing it stops the status dealing the same damage
      // again.
      hit.m_damage.m_fire += burning.m_fireDamageLeft;
      hit.m_damage.m_spirit += burning.m_spiritDamageLeft;
      burning.m_fireDamageLeft = 0f;
      burning.m_spiritDamageLeft = 0f;
      StatusEffectVfx.PlayOneShot("vfx_cultist_incinerate", target.transform.position,
                                  target.transform.rotation, SoundVariants.Blink("fire", "nova"));
    }

    // Immune and ignored hits count for nothing.
    private static bool Counts(HitData.DamageModifier modifier) =>
      modifier != HitData.DamageModifier.Immune
      && modifier != HitData.DamageModifier.Ignore;

    /// <summary>
    /// Frost slows only targets that take it normally or are weak to it.
    /// </summary>
    private static bool FrostSlows(HitData.DamageModifier modifier) =>
      modifier == HitData.DamageModifier.Normal
      || modifier == HitData.DamageModifier.Weak
      || modifier == HitData.DamageModifier.VeryWeak
      || modifier == HitData.DamageModifier.SlightlyWeak;

    /// <summary>
    /// How long a target stays unchillable after its freeze ends.
    /// </summary>
    internal static float Thaw(Character target) => target.IsBoss() ? BossThawTime : ThawTime;

    private static void Chill(Character target, SEMan seman, ZDO zdo, long now, HitData hit) {
      int stacks = zdo.GetInt(ChillKey, 0);
      long endMs = zdo.GetLong(ChillEndKey, 0L);
      // Stacks past their window restart from zero. A thawing target (no stacks, clock running)
      // takes no chill.
      if (stacks > 0 && now >= endMs) stacks = 0; // expired
      else if (IsThawing(stacks, endMs, now)) return; // still thawing from a freeze
      else if (stacks > 0 && endMs - now > ElementalHits.Ms(ChillDuration - MinStackInterval)) return;
      stacks++;
      // The ninth stack freezes instead of being stored. The ZDO keeps the eighth stack and its
      // clock.
      if (stacks >= ChillStacks) {
        FreezeAround(target, hit);
        return;
      }
      zdo.Set(ChillKey, stacks);
      zdo.Set(ChillEndKey, now + ElementalHits.Ms(ChillDuration));
      seman.AddStatusEffect(SE_CultistChilled.Hash, resetTime: true, stacks);
    }

    private static void FreezeAround(Character target, HitData hit) {
      Vector3 at = target.transform.position;
      StatusEffectVfx.PlayOneShot("vfx_cultist_mastery_freeze", at, Quaternion.identity,
                                  SoundVariants.Blink("frost", "nova"));
      // The struck target was already checked by the caller, so it is frozen without CanFreeze.
      target.GetSEMan().AddStatusEffect(SE_CultistFrozen.Hash);
      foreach (Character other in ElementalHits.EnemiesAround(at, FreezeRadius, ElementalHits.Attacker(hit), Nearby)) {
        if (other == target) continue;
        if (!CanFreeze(other)) continue;
        other.GetSEMan().AddStatusEffect(SE_CultistFrozen.Hash);
      }
      // Nearby is shared with Discharge; both fill it through EnemiesAround and empty it after.
      Nearby.Clear();
    }

    private static bool CanFreeze(Character c) {
      if (c.IsPlayer() || c.IsDead()) return false;
      if (!FrostSlows(c.GetDamageModifiers().m_frost)) return false;
      if (TalentStatusAttributes.Has(c, FrozenAttribute)) return false;
      ZDO zdo = c.m_nview != null ? c.m_nview.GetZDO() : null;
      // A neighbour without a ZDO can always freeze. Otherwise a thawing one is passed over.
      return zdo == null
             || !IsThawing(zdo.GetInt(ChillKey, 0), zdo.GetLong(ChillEndKey, 0L), ElementalHits.NowMs());
    }

    /// <summary>A thawing target: no stacks, but its clock still running.</summary>
    private static bool IsThawing(int stacks, long endMs, long now) => stacks == 0 && now < endMs;

    /// <summary>Clears a frozen target's chill and runs its clock past the freeze plus the thaw time.</summary>
    internal static void StartThaw(Character target, float frozenFor) {
      ZDO zdo = target.m_nview != null ? target.m_nview.GetZDO() : null;
      if (zdo == null || ZNet.instance == null) return;
      // Zero stacks with a running clock is what IsThawing reads as thawing.
      ZdoValues.ClearInt(zdo, ChillKey);
      // A non-boss frozen for 4 s stays unchillable for 12 s from now.
      zdo.Set(ChillEndKey, ElementalHits.NowMs() + ElementalHits.Ms(frozenFor + Thaw(target)));
    }

    private static void Corrode(SEMan seman, float fullReduction) {
      if (fullReduction <= 0f) return;
      var existing = seman.GetStatusEffect(SE_CultistCorroded.Hash) as SE_CultistCorroded;
      if (existing != null && existing.GetRemaningTime() > 11.5f) return;
      // Each counted hit adds one stack, up to five, and restarts the timer.
      int stacks = Mathf.Min((existing != null ? existing.Stacks : 0) + 1, 5);
      seman.AddStatusEffect(SE_CultistCorroded.Hash, resetTime: true, stacks, fullReduction);
    }

    private static void Charge(Character target, ZDO zdo, long now, HitData hit, float share) {
      if (share <= 0f) return;
      int stacks = zdo.GetInt(ChargeKey, 0);
      long endMs = zdo.GetLong(ChargeEndKey, 0L);
      // Same window as chill: hits with more than 7.5 s of the 8 s charge left share one stack.
      if (endMs - now > ElementalHits.Ms(ChargeDuration - MinStackInterval)) return;
      if (now >= endMs) stacks = 0;
      stacks++;
      if (stacks < DischargeEvery) {
        zdo.Set(ChargeKey, stacks);
        zdo.Set(ChargeEndKey, now + ElementalHits.Ms(ChargeDuration));
        return;
      }
      // The third stack discharges and resets the count. The clock is still refreshed, so a hit
      // within 0.5 s can't start the next cycle.
      ZdoValues.ClearInt(zdo, ChargeKey);
      zdo.Set(ChargeEndKey, now + ElementalHits.Ms(ChargeDuration));
      Discharge(target, hit, share);
    }

    private static void Discharge(Character target, HitData hit, float share) {
      // A stagger threshold of 50 takes 30 stagger.
      target.AddStaggerDamage(target.GetStaggerTreshold() * DischargeStaggerShare, hit.m_dir, hit);
      StatusEffectVfx.PlayValheim(DischargeEffect, target.GetCenterPoint());
      Character attacker = ElementalHits.Attacker(hit);
      // 40 lightning at a 0.5 share sends 20 to each other enemy in range. The struck target gets
      // the stagger, not an arc.
      float lightning = hit.m_damage.m_lightning * share;
      Vector3 origin = target.transform.position;
      foreach (Character other in ElementalHits.EnemiesAround(origin, DischargeRadius, attacker, Nearby)) {
        if (other == target) continue;
        HitData arc = new HitData {
          m_point = other.GetCenterPoint(),
          m_dir = (other.transform.position - origin).normalized,
          m_attacker = hit.m_attacker,
          m_skill = hit.m_skill
        };
        arc.m_damage.m_lightning = lightning;
        ProcHits.Send(other, arc);
      }
      Nearby.Clear();
    }
  }
}
