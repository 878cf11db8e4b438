using Core;
using Integration;
using Talents.Shared;

namespace Talents.Cultist.Patches {
  /// <summary>
  /// Cultist's Elemental Reactions: a landed hit in one element consumes the target's running
  /// damage of another — fire from a burning enemy, venom from a poisoned one — as a single burst
  /// boosted by the caster's bonus, on a short per-target cooldown.
  /// </summary>
  public static class ElementalReactionsPatch {
    internal const float Cooldown = 6f;

    private static readonly int BurstKey = "cultist_reactions_burst_pct".GetStableHashCode();
    private static readonly int ReadyAtKey = "tt_cultist_reaction_ready".GetStableHashCode();

    public static void Register() => Core.ZdoSyncService.RegisterFloat("cultist_reactions_burst_pct");

    /// <summary>
    /// Decides a player hit's element reaction: frost or lightning bursts either status, poison
    /// bursts burning and fire bursts poison.
    /// </summary>
    public static void OnSEManDamagedPostfix(SEMan seman, HitData hit) {
      Character target = seman.m_character;
      if (target == null || target.IsPlayer() || target.IsDead()) return;
      if (hit.m_hitType != HitData.HitType.PlayerHit) return;
      ZDO source = ZDOMan.instance.GetZDO(hit.m_attacker);
      // A missing attacker ZDO or a zero bonus means no reactions.
      float pct = source?.GetFloat(BurstKey, 0f) ?? 0f;
      if (pct <= 0f) return;
      ZDO zdo = target.m_nview != null ? target.m_nview.GetZDO() : null;
      if (zdo == null || ZNet.instance == null) return;
      long now = ElementalHits.NowMs();
      // The cooldown lives on the target's ZDO, so every caster shares it.
      if (now < zdo.GetLong(ReadyAtKey, 0L)) return;

      bool frost = ElementalHits.Carries(hit, hit.m_damage.m_frost);
      bool lightning = ElementalHits.Carries(hit, hit.m_damage.m_lightning);
      // Frost or lightning can consume both statuses. Poison consumes only burning and fire only
      // poison.
      bool fired = (frost || lightning || ElementalHits.Carries(hit, hit.m_damage.m_poison))
                   && BurstBurning(target, seman, pct);
      // The non-short-circuit |= still tries the poison burst after a burn burst, so one hit can
      // fire both.
      fired |= (frost || lightning || ElementalHits.Carries(hit, hit.m_damage.m_fire))
               && BurstPoison(target, seman, pct);
      // The cooldown starts only when something burst; a hit that consumed nothing leaves the
      // target ready.
      if (fired) zdo.Set(ReadyAtKey, now + ElementalHits.Ms(Cooldown));
    }

    /// <summary>
    /// Removes the burn and deals what it had left, raised by the bonus, as a single hit.
    /// </summary>
    private static bool BurstBurning(Character target, SEMan seman, float bonus) {
      var burn = seman.GetStatusEffect(SEMan.s_statusEffectBurning) as SE_Burning;
      if (burn == null) return false;
      float fire = burn.m_fireDamageLeft;
      float spirit = burn.m_spiritDamageLeft;
      if (fire <= 0f && spirit <= 0f) return false;
      // The burn is removed before the burst lands, so it can't tick its remaining damage again.
      seman.RemoveStatusEffect(SEMan.s_statusEffectBurning, quiet: false);
      // Typed Burning, not PlayerHit, so the handlers here that count player hits ignore the
      // burst.
      var hit = new HitData { m_point = target.GetCenterPoint(), m_hitType = HitData.HitType.Burning };
      // 30 fire left at a 0.5 bonus lands as 45.
      hit.m_damage.m_fire = fire * (1f + bonus);
      hit.m_damage.m_spirit = spirit * (1f + bonus);
      target.ApplyDamage(hit, showDamageText: true, triggerEffects: false, HitData.DamageModifier.Normal);
      StatusEffectVfx.PlayOneShot("vfx_cultist_reaction_fire", hit.m_point, UnityEngine.Quaternion.identity,
        SoundVariants.Blink("fire", "nova"));
      return true;
    }

    private static bool BurstPoison(Character target, SEMan seman, float bonus) {
      var poison = seman.GetStatusEffect(SEMan.s_statusEffectPoison) as SE_Poison;
      if (poison == null) return false;
      float damage = poison.m_damageLeft;
      if (damage <= 0f) return false;
      seman.RemoveStatusEffect(SEMan.s_statusEffectPoison, quiet: false);
      var hit = new HitData { m_point = target.GetCenterPoint(), m_hitType = HitData.HitType.Poisoned };
      hit.m_damage.m_poison = damage * (1f + bonus);
      target.ApplyDamage(hit, showDamageText: true, triggerEffects: false, HitData.DamageModifier.Normal);
      StatusEffectVfx.PlayOneShot("vfx_cultist_reaction_poison", hit.m_point, UnityEngine.Quaternion.identity,
        SoundVariants.Blink("poison", "nova"));
      return true;
    }
  }
}
