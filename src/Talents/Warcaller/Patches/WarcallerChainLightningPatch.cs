using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Talents.Shared;
using Talents.Warcaller.Effects;

namespace Talents.Warcaller.Patches;

// Every hit of one swing is collected by the damage prefix and flushed once the attack triggers.
[HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
internal static class WarcallerChainLightningSwingFlushPatch
{
    private static void Postfix()
    {
        WarcallerChainLightningPatch.FlushSwing();
    }
}

// ### Chain Lightning ###
public static class WarcallerChainLightningPatch
{
    /// <summary>Radius of the Storm Lord detonation.</summary>
    internal const float DetonationRadius = 15f;

    /// <summary>Storm Lord stacks at which the next swing detonates.</summary>
    internal const int OverchargeThreshold = 8;

    /// <summary>
    /// Delay between an overcharged swing and its detonation, in seconds.
    /// </summary>
    private const float DetonationDelay = 0.5f;
    private const float ChainVfxDelay = 0.5f;

    // Custom status attribute bit marking targets hit by the detonation.
    private const StatusEffect.StatusAttribute HighlightAttribute = (StatusEffect.StatusAttribute)(1 << 30);

    /// <summary>
    /// This stays set while the detonation deals damage, so its hits are neither collected nor
    /// chained.
    /// </summary>
    private static bool _isChaining;

    // Vanilla hit VFX spawned on every chained enemy.
    private const string HitEffectName = "fx_radiation_hit";
    private static GameObject _hitEffectPrefab;

    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (_isChaining) return; // re-entrancy guard for the detonation's own damage
        if (hit?.GetAttacker() is not Player player) return; // monsters are never chained
        if (player != Player.m_localPlayer) return;

        if (instance == null || instance.IsPlayer() || instance.IsDead()) return;

        if (!Core.TalentRuntimeService.HasTalent(player, "warcaller_chain_lightning")) return;
        // No area-of-effect hits.
        if (hit.m_radius > 0f) return;
        // Only a current attack at the first chain level counts.
        Attack currentAttack = player.m_currentAttack;
        // Continued strikes of a combo chain add nothing.
        if (currentAttack == null || currentAttack.m_currentAttackCainLevel > 0) return;

        float armor = Core.TalentRuntimeService.GetValue(player, "warcaller_chain_lightning_armor_pct", 0f);
        if (armor <= 0f) return;

        // The armor percentage is passed as the effect's level. Passing true refreshes an existing
        // effect.
        instance.GetSEMan().AddStatusEffect(SE_WarcallerChainLightning.Hash, true, 0, armor);

        // A multi-hit swing collects its hits here; WarcallerChainLightningSwingFlushPatch chains them once.
        if (!SwingHits.Contains(instance)) SwingHits.Add(instance);
    }

    /// <summary>
    /// Runs after the attack triggers, so every hit from this swing has been collected.
    /// </summary>
    internal static void FlushSwing()
    {
        if (SwingHits.Count == 0) return;

        // A copy is made because the delayed VFX lambda keeps the list while SwingHits is cleared
        // and reused.
        var hits = new List<Character>(SwingHits);
        SwingHits.Clear();

        Player attacker = Player.m_localPlayer;
        if (attacker == null) return;

        // Storm Lord's overcharge detonation replaces the ordinary chain.
        if (Core.TalentRuntimeService.HasTalent(attacker, "warcaller_storm_lord") &&
            OverchargeStacksOf(attacker) >= OverchargeThreshold)
        {
            // Removing the effect resets the stacks to zero. This swing's hits add no stacks.
            attacker.GetSEMan().RemoveStatusEffect(SE_WarcallerStormLord.Hash);
            LocalDelay.Run(attacker, DetonationDelay, () => TriggerDetonation(attacker));
            return;
        }

        // The count is taken before colliderless hits are dropped. With 3 hits and one collider
        // gone, 3 stacks are added and 2 targets are linked.
        int uniqueHits = hits.Count;
        hits.RemoveAll(hit => hit == null || hit.GetCollider() == null);
        SortByNearestNeighbor(hits);
        // A link needs at least two targets.
        if (hits.Count > 1) LocalDelay.Run(attacker, ChainVfxDelay, () => FireChainVfx(hits));

        if (!Core.TalentRuntimeService.HasTalent(attacker, "warcaller_storm_lord")) return;

        // For example, 6 stacks plus 3 hits gives 9. That reaches the threshold of 8, so the next
        // swing detonates.
        int stacks = OverchargeStacksOf(attacker) + uniqueHits;
        attacker.GetSEMan().AddStatusEffect(SE_WarcallerStormLord.Hash, true, stacks);
        if (stacks >= OverchargeThreshold) SE_WarcallerStormLord.SetOverchargedVfx(attacker, true);
    }

    private static int OverchargeStacksOf(Player player) =>
        player.GetSEMan().GetStatusEffect(SE_WarcallerStormLord.Hash) is SE_WarcallerStormLord effect ? effect.Stacks : 0;

    private static void TriggerDetonation(Player attacker)
    {
        // Values are read at detonation time.
        float armorPct = Core.TalentRuntimeService.GetValue(attacker, "warcaller_chain_lightning_armor_pct", 0f);
        float damagePct = Core.TalentRuntimeService.GetValue(attacker, "warcaller_storm_lord_damage_pct", 0f);
        // With 200 max health and damagePct 0.5, each target takes 100 lightning damage.
        float damage = attacker.GetMaxHealth() * damagePct;

        NearbyCharacters.Clear();
        Character.GetCharactersInRange(attacker.transform.position, DetonationRadius, NearbyCharacters);
        var targets = new List<Character>();
        foreach (Character character in NearbyCharacters)
        {
            if (character == null || character.IsPlayer() || character.IsDead()) continue;
            // Only characters carrying HighlightAttribute are struck.
            if (Core.TalentStatusAttributes.Has(character, HighlightAttribute)) targets.Add(character);
        }
        NearbyCharacters.Clear();

        // This is set before any Damage call so the prefix ignores the detonation's own hits.
        _isChaining = true;
        try
        {
            foreach (Character target in targets)
            {
                target.GetSEMan().AddStatusEffect(SE_WarcallerStormLordBolt.Hash, true, 0, 0);

                // Lightning damage from the attacker, directed from the attacker toward the target.
                var hit = new HitData();
                hit.m_damage.m_lightning = damage;
                hit.m_hitType = HitData.HitType.PlayerHit;
                hit.m_point = target.GetCenterPoint();
                hit.m_dir = (target.transform.position - attacker.transform.position).normalized;
                hit.SetAttacker(attacker);
                target.Damage(hit);
            }
        }
        finally
        {
            _isChaining = false;
        }
    }

    private static void FireChainVfx(List<Character> chain)
    {
        // Targets that died or lost their collider during the delay are dropped.
        chain.RemoveAll(character => character == null || character.GetCollider() == null);

        // N targets give N-1 links, each sent to all clients.
        for (int i = 0; i < chain.Count - 1; i++)
        {
            // Points are sent rather than characters, so every client can draw the link.
            ZRoutedRpc.instance.InvokeRoutedRPC(0L, "RPC_TT_WarcallerChainLightningVFX",
                chain[i].GetCenterPoint(), chain[i + 1].GetCenterPoint());
        }
    }

    // Greedy nearest-neighbor ordering, so each link goes to the closest remaining target.
    private static void SortByNearestNeighbor(List<Character> hits)
    {
        // With fewer than three hits, any order gives the same links.
        if (hits.Count < 3) return;

        // One position lookup per hit for the whole pass.
        var points = new Vector3[hits.Count];
        for (int k = 0; k < hits.Count; k++) points[k] = hits[k].GetCenterPoint();

        // The first hit stays first. Each later slot takes the nearest target not yet placed,
        // costing O(n²) distance checks.
        for (int i = 0; i < hits.Count - 1; i++)
        {
            int bestIndex = i + 1;
            float bestDistSq = (points[bestIndex] - points[i]).sqrMagnitude;
            for (int j = i + 2; j < hits.Count; j++)
            {
                float distSq = (points[j] - points[i]).sqrMagnitude;
                if (distSq < bestDistSq) { bestDistSq = distSq; bestIndex = j; }
            }
            // Points are swapped together with hits to keep the indices matched.
            if (bestIndex != i + 1)
            {
                (hits[i + 1], hits[bestIndex]) = (hits[bestIndex], hits[i + 1]);
                (points[i + 1], points[bestIndex]) = (points[bestIndex], points[i + 1]);
            }
        }
    }

    internal static void ChainLightningVfx(Vector3 from, Vector3 to)
    {
        // The arc depends on the Debuff VFX visibility setting. The hit effect always spawns.
        if (Integration.VfxVisibility.IsVisible(Integration.VfxCategory.Debuff))
            ChainLightningArc.Spawn(from, to);
        SpawnHitEffect(to, from);
    }

    private static void SpawnHitEffect(Vector3 position, Vector3 origin)
    {
        GameObject prefab = GetHitEffectPrefab();
        if (prefab == null) return;

        Vector3 dir = position - origin;
        // Near-zero directions get the identity rotation instead of a LookRotation of a zero
        // vector.
        Quaternion rotation = dir.sqrMagnitude > 0.001f ? Quaternion.LookRotation(dir.normalized) : Quaternion.identity;

        // Blocks ZNetView initialization on the instantiated effect so it stays local to this
        // client. The old value is restored in finally.
        bool oldZN = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = true;
        try
        {
            UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            ZNetView.m_forceDisableInit = oldZN;
        }
    }

    private static GameObject GetHitEffectPrefab()
    {
        // The prefab is cached after the first successful lookup, and the lookup is retried while
        // ZNetScene is missing.
        if (_hitEffectPrefab == null && ZNetScene.instance)
            _hitEffectPrefab = ZNetScene.instance.GetPrefab(HitEffectName);
        return _hitEffectPrefab;
    }

    // Reusable buffers, cleared at their use sites.
    private static readonly List<Character> NearbyCharacters = new();
    /// <summary>
    /// Kept across damage prefix calls until FlushSwing empties it. A target hit twice in one swing
    /// appears once.
    /// </summary>
    private static readonly List<Character> SwingHits = new();
}
