using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using Talents.Warcaller.Effects;
using Core;
using Integration;

namespace Talents.Warcaller.Patches;

// =======================================================================
// Chain Lightning (warcaller_chain_lightning) — each melee hit by the local
// player on a creature applies the chain-lightning armour debuff and is
// recorded for the current swing. When the swing triggers, the recorded
// targets are ordered nearest-neighbour and the arcs between them are
// scheduled. With Storm Lord (warcaller_storm_lord), every hit adds to an
// overcharge accumulator; once it reaches the threshold, the next swing
// consumes it and detonates on every debuffed creature nearby.
// =======================================================================
public static class WarcallerChainLightningPatch
{
    internal const float DetonationRadius = 15f;
    internal const int OverchargeThreshold = 8;
    private const float DetonationDelay = 0.5f;  // beat after the last bolt lands
    private const float ChainVfxDelay = 0.5f;    // bolts resolve first, arcs follow
    private const string HitEffectName = "fx_radiation_hit"; // lightning burst applied to each chain target

    // Detonation damages every debuffed target directly via Damage() —
    // guarded so those hits don't re-enter OnCharacterDamagePrefix.
    private static bool _isChaining;

    // The impact burst each chain hit triggers — a lightning effect resolved
    // out of the ZNetScene prefab cache once.
    private static GameObject _hitEffectPrefab;

    /// <summary>
    /// Records a local player's direct melee hit on a living creature:
    /// applies the chain-lightning armour debuff and queues the target for
    /// the current swing's chain.
    /// </summary>
    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        // Detonation hits run through Damage() with this flag set; without the early return they
        // would re-apply the debuff and be queued as swing hits.
        if (_isChaining) return;

        if (hit?.GetAttacker() is not Player attacker) return;
        if (attacker != Player.m_localPlayer) return; // only the local player may collect this sweep

        // Only living non-player characters qualify; a null instance also returns here before any
        // member call.
        if (!(instance != null && !instance.IsPlayer()) || instance.IsDead()) return;

        if (!TalentRuntimeService.HasTalent(attacker, "warcaller_chain_lightning")) return;

        // Area-of-effect hits are skipped.
        if (hit.m_radius > 0f) return;

        Attack attack = attacker.m_currentAttack;
        if (attack == null) return;
        // Only the first level of a chained attack is collected, so continued hits of the same
        // combo never add targets.
        if (attack.m_currentAttackCainLevel > 0) return; // ignore chain-continued hits (e.g. spin slash around a target)

        float armorPct = TalentRuntimeService.GetValue(
            attacker,
            "warcaller_chain_lightning_armor_pct",
            0f);
        // A zero or negative percentage means the talent has no armour value yet; neither the
        // debuff nor the swing entry is recorded.
        if (armorPct <= 0f) return;

        // resetTime: true restarts the debuff's duration on every hit and replays its start
        // effects through ResetTime.
        instance.GetSEMan().AddStatusEffect(
            SE_WarcallerChainLightning.Hash,
            resetTime: true,
            itemLevel: 0,
            skillLevel: armorPct,
            overrideTTL: -1);

        // A creature struck twice in one swing is listed once, so it is one chain node and one
        // overcharge stack.
        if (!SwingHits.Contains(instance))
            SwingHits.Add(instance);
    }

    // Arc chains waiting out their delay before they are sent.
    private static readonly List<PendingChainVfx> PendingChainVfxQueue = [];

    /// <summary>
    /// Called from Attack.OnAttackTrigger's postfix — at the strike instant.
    /// Either starts a Storm Lord detonation or schedules the swing's chain
    /// arcs and advances the overcharge accumulator.
    /// </summary>
    internal static void FlushSwing()
    {
        // With no recorded hits the swing neither chains nor consumes or advances overcharge.
        if (SwingHits.Count == 0) return;

        // Copied before clearing so hits recorded during the rest of this call start a fresh
        // swing.
        List<Character> hits = [.. SwingHits];
        SwingHits.Clear();

        Player player = Player.m_localPlayer;
        if (player == null) return;

        // Two paths: detonation (threshold met on this hit batch) or the
        // normal chain-lightning arc + storm_lord stack increment.
        if (TalentRuntimeService.HasTalent(player, "warcaller_storm_lord")
            && OverchargeStacksOf(player) >= OverchargeThreshold)
        {
            // Removing the Storm Lord effect resets the stacks to zero, because OverchargeStacksOf
            // reads 0 once it is gone.
            player.GetSEMan().RemoveStatusEffect(
                SE_WarcallerStormLord.Hash,
                resetTime: false);
            // Re-arming while a detonation is pending only restarts the half-second wait; one
            // detonation fires.
            _pendingDetonation = DetonationDelay;
            // Do NOT schedule chain VFX or re-increment stacks — storm_lord
            // was consumed and the detonation replaces the normal chain.
        }
        else
        {
            // Counted before null and collider filtering, so a target that despawned mid-swing
            // still adds a stack.
            int collected = hits.Count;
            hits.RemoveAll(c => c == null || c.GetCollider() == null);

            // Order by nearest-neighbour from the prime target, so the arc
            // bounces outward instead of crisscrossing in hit order.
            SortByNearestNeighbor(hits);

            // A single target has no hop to draw, so only chains of two or more are queued.
            if (hits.Count > 1)
                PendingChainVfxQueue.Add(new PendingChainVfx(ChainVfxDelay, hits));

            // Advance the overcharge accumulator by the number of hits
            // collected this swing; reaching the threshold lights the
            // overcharged VFX.
            if (TalentRuntimeService.HasTalent(player, "warcaller_storm_lord"))
            {
                // Example: 5 stacks plus 4 hits gives 9, which is at least 8, so the next swing
                // with hits detonates.
                int newTotal = OverchargeStacksOf(player) + collected;
                // The running total travels as itemLevel; skillLevel is unused here.
                player.GetSEMan().AddStatusEffect(
                    SE_WarcallerStormLord.Hash,
                    resetTime: true,
                    itemLevel: newTotal,
                    skillLevel: 0f,
                    overrideTTL: -1);
                if (newTotal >= OverchargeThreshold)
                    SE_WarcallerStormLord.SetOverchargedVfx(player, true);
            }
        }
    }

    /// <summary>
    /// Current overcharge stacks, or 0 when the player doesn't carry the
    /// Storm Lord status effect.
    /// </summary>
    private static int OverchargeStacksOf(Player player)
    {
        SE_WarcallerStormLord se = player.GetSEMan().GetStatusEffect(SE_WarcallerStormLord.Hash) as SE_WarcallerStormLord;
        return se?.Stacks ?? 0;
    }

    // Scratch buffer for the detonation's range query.
    private static readonly List<Character> NearbyCharacters = [];

    // Targets hit during the current swing, flushed on OnAttackTrigger.
    private static readonly List<Character> SwingHits = [];

    // An arc chain waiting out its delay.
    private sealed class PendingChainVfx(float delay, List<Character> chain)
    {
        public float Delay = delay;
        public readonly List<Character> Chain = chain;
    }

    // Ticks the detonation timer and the pending arc chains.
    public static void Register()
    {
        SE_TalentPassives.RegisterUpdate(UpdateDetonationTimer);
        SE_TalentPassives.RegisterUpdate(UpdateChainVfxQueue);
    }

    private static void UpdateDetonationTimer(Character character, float dt)
    {
        // A value of zero or less means no detonation is pending.
        if (_pendingDetonation <= 0f) return;
        _pendingDetonation -= dt;
        if (_pendingDetonation > 0f) return;
        // Clamped so a large dt cannot leave a negative timer that looks pending later.
        _pendingDetonation = 0f;

        Player player = Player.m_localPlayer;
        if (player == null) return;
        TriggerDetonation(player);
    }

    // StormLord detonation state — set by FlushSwing when the threshold is met,
    // ticked down by UpdateDetonationTimer, fired by TriggerDetonation which damages
    // every debuffed creature in DetonationRadius.
    private static float _pendingDetonation;

    /// <summary>
    /// StormLord detonation — lightning damage scaled by the attacker's max
    /// health on every creature within DetonationRadius that carries the
    /// chain-lightning debuff. Each target also gets the bolt status effect
    /// as a visual cue. _isChaining keeps these hits out of the collector.
    /// </summary>
    private static void TriggerDetonation(Player attacker)
    {
        float damagePct = TalentRuntimeService.GetValue(
            attacker,
            "warcaller_storm_lord_damage_pct",
            0f);
        // Example: 300 max health at a 0.5 percentage deals 150 lightning to each debuffed target.
        float detonationDamage = attacker.GetMaxHealth() * damagePct;

        NearbyCharacters.Clear();
        Character.GetCharactersInRange(attacker.transform.position, DetonationRadius, NearbyCharacters);

        List<Character> affected = [];

        // Targets are gathered first and damaged afterwards, so deaths during damage do not
        // disturb the range scan.
        foreach (Character t in NearbyCharacters)
        {
            if (!(t != null && !t.IsPlayer()) || t.IsDead()) continue;
            if (TalentStatusAttributes.Has(t, SE_WarcallerChainLightning.DebuffAttribute))
                affected.Add(t);
        }

        NearbyCharacters.Clear();
        // The try/finally clears the flag even if a Damage call throws, so collection cannot stay
        // switched off.
        _isChaining = true;
        try
        {
            foreach (Character t in affected)
            {
                // Visual cue on each detonated target.
                t.GetSEMan().AddStatusEffect(
                    SE_WarcallerStormLordBolt.Hash,
                    resetTime: true,
                    itemLevel: 0,
                    skillLevel: 0f,
                    overrideTTL: -1);

                HitData hit = new HitData();
                hit.m_damage.m_lightning = detonationDamage;
                hit.m_hitType = HitData.HitType.PlayerHit;
                hit.m_point = t.GetCenterPoint();
                hit.m_dir = (t.transform.position - attacker.transform.position).normalized;
                hit.SetAttacker(attacker);
                t.Damage(hit);
            }
        }
        finally
        {
            _isChaining = false;
        }
    }

    /// <summary>
    /// One tick over the pending arc chains. Counts every wait down; once a
    /// chain's wait is spent, each hop is sent to all clients through the
    /// chain-lightning RPC.
    /// </summary>
    private static void UpdateChainVfxQueue(Character character, float dt)
    {
        // Iterates backwards because finished entries are removed by index during the loop.
        for (int i = PendingChainVfxQueue.Count - 1; i >= 0; i--)
        {
            PendingChainVfx vfx = PendingChainVfxQueue[i];
            vfx.Delay -= dt;
            // Each entry waits its own 0.5s; dt overshoot is not carried into the next entry.
            if (vfx.Delay > 0f) continue; // still waiting on the bolt's travel
            List<Character> chain = vfx.Chain;
            // Targets that despawned during the wait are dropped, so the arc bridges the remaining
            // neighbours.
            chain.RemoveAll(t => t == null || t.GetCollider() == null);
            // N targets give N-1 hops, each sent to every client as a from/to pair.
            for (int c = 0; c < chain.Count - 1; c++)
            {
                ZRoutedRpc.instance.InvokeRoutedRPC(
                    0L,
                    "RPC_TT_WarcallerChainLightningVFX",
                    chain[c].GetCenterPoint(), chain[c + 1].GetCenterPoint());
            }
            PendingChainVfxQueue.RemoveAt(i);
        }
    }

    /// <summary>
    /// Reorders the list in place: each next element is the nearest
    /// neighbour of the previous one among the rest, so index order is a
    /// walkable path. First element is the prime target and never moves.
    /// </summary>
    private static void SortByNearestNeighbor(List<Character> hits)
    {
        // With one or two elements the order is already a path from the prime target.
        if (hits.Count < 3) return;
        Vector3[] pos = new Vector3[hits.Count];
        for (int i = 0; i < hits.Count; i++) pos[i] = hits[i].GetCenterPoint();

        for (int i = 0; i < hits.Count - 1; i++)
        {
            int best = i + 1;
            float bestSqr = (pos[best] - pos[i]).sqrMagnitude;
            for (int j = i + 2; j < hits.Count; j++)
            {
                float sqr = (pos[j] - pos[i]).sqrMagnitude;
                if (sqr < bestSqr) { bestSqr = sqr; best = j; }
            }
            // Skipping the swap when the nearest is already next keeps ties in hit order.
            if (best == i + 1) continue;
            (hits[i + 1], hits[best]) = (hits[best], hits[i + 1]);
            (pos[i + 1], pos[best]) = (pos[best], pos[i + 1]);
        }
    }

    /// <summary>
    /// The arc and the hit burst for one hop, spawned locally on each client
    /// by the chain-lightning RPC. The arc respects the debuff VFX
    /// visibility setting; the burst always plays.
    /// </summary>
    internal static void ChainLightningVfx(Vector3 from, Vector3 to)
    {
        if (VfxVisibility.IsVisible(VfxCategory.Debuff))
            ChainLightningArc.Spawn(from, to);
        // The burst is drawn at the receiving end of the hop and aimed away from the sender.
        SpawnHitEffect(to, from);
    }

    /// <summary>
    /// The lightning effect at a chain target, aimed along the arc's
    /// travel. Instantiates with ZNetView init forced off so the
    /// client-side copy doesn't try to register as a network object.
    /// </summary>
    private static void SpawnHitEffect(Vector3 position, Vector3 origin)
    {
        GameObject prefab = GetHitEffectPrefab();
        if (prefab == null) return;

        Vector3 toTarget = position - origin;
        // Guards LookRotation against a near-zero vector when both points coincide.
        Quaternion rotation = toTarget.sqrMagnitude > 0.001f
            ? Quaternion.LookRotation(toTarget.normalized)
            : Quaternion.identity;

        // The previous value is restored in finally so this local spawn does not change ZNetView
        // setup for other code.
        bool wasDisabled = ZNetView.m_forceDisableInit;
        ZNetView.m_forceDisableInit = true;
        try
        {
            UnityEngine.Object.Instantiate(prefab, position, rotation);
        }
        finally
        {
            ZNetView.m_forceDisableInit = wasDisabled;
        }
    }

    private static GameObject GetHitEffectPrefab()
    {
        // Retries each call until the scene exists and the prefab resolves; a missing prefab skips
        // the burst.
        if (_hitEffectPrefab == null && ZNetScene.instance)
            _hitEffectPrefab = ZNetScene.instance.GetPrefab(HitEffectName);
        return _hitEffectPrefab;
    }
}

/// <summary>End of a player's swing — see WarcallerChainLightningPatch.FlushSwing.</summary>
[HarmonyPatch(typeof(Attack), nameof(Attack.OnAttackTrigger))]
internal static class WarcallerChainLightningSwingFlushPatch
{
    /// <summary>
    /// Runs at every attack trigger, including other characters' attacks; FlushSwing returns early
    /// when no hits were recorded.
    /// </summary>
    private static void Postfix()
    {
        WarcallerChainLightningPatch.FlushSwing();
    }
}

/// <summary>
/// Warcaller passive — Demoralize. A local player's hit on a living creature
/// applies the Demoralize status effect at the talent's damage percentage,
/// reducing that creature's outgoing damage.
/// </summary>
public static class WarcallerDemoralizePatch
{
    public static void OnCharacterDamagePrefix(Character instance, HitData hit)
    {
        if (!(instance != null && !instance.IsPlayer()) || instance.IsDead()) return;

        // Unlike chain lightning, this applies to any local-player hit, including area hits and
        // chained attack levels.
        Player attacker = hit.GetAttacker() as Player;
        if (attacker == null || attacker != Player.m_localPlayer) return;

        float demoralizePct = TalentRuntimeService.GetValue(
            attacker,
            "warcaller_demoralize_damage_pct",
            0f);
        if (demoralizePct <= 0f) return;

        // resetTime false keeps the current expiry instead of extending it on every hit.
        instance.GetSEMan().AddStatusEffect(
            SE_WarcallerDemoralize.Hash,
            resetTime: false,          // expiration cadence, not refresh
            itemLevel: 0,
            skillLevel: demoralizePct,
            overrideTTL: -1);
    }
}
