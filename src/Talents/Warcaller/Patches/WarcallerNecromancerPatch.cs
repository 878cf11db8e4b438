using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Talents.Warcaller.Patches;

// ### Necromancer ###
// When a non-boss creature dies near a player with the talent, a copy of it may rise as a tamed,
// following ally that despawns after DespawnTime seconds.
internal static class RaiseDeadPatch
{
    internal const float Radius = 20f; // only deaths within this range of a talent owner can raise the dead
    internal const string DespawnAtKey = "warcaller_necromancer_despawn_at";
    public const float DespawnTime = 30f;

    /// <summary>
    /// One buffer is shared by every death and cleared before each use.
    /// </summary>
    private static readonly List<Player> _nearbyBuffer = new();

    public static void OnCharacterOnDeathPostfix(Character dying)
    {
        // Players and bosses are never raised.
        if (dying.IsPlayer() || dying.IsBoss()) return;

        Vector3 pos = dying.transform.position;

        _nearbyBuffer.Clear();
        Player.GetPlayersInRange(pos, Radius, _nearbyBuffer);

        Player summoner = null;
        foreach (Player player in _nearbyBuffer)
        {
            ZDO zdo = player.m_nview.GetZDO();
            if (zdo == null) continue;

            float chance = zdo.GetFloat("warcaller_necromancer_chance", 0f);
            if (chance <= 0f) continue;
            // Random.value lies in [0,1]. A chance of 0.25 passes about one roll in four, and a
            // chance of 1 or more always passes.
            if (Random.value > chance) continue;

            summoner = player; // first nearby talent owner that passes the per-player chance roll claims the summon.
            break;
        }

        if (summoner == null) return;

        string prefabName = Utils.GetPrefabName(dying.gameObject);
        GameObject prefab = ZNetScene.instance.GetPrefab(prefabName);
        // MonsterAI is required because the code below uses it without a null check.
        if (prefab == null || prefab.GetComponent<MonsterAI>() == null) return;

        Quaternion rotation = Quaternion.Euler(0f, Random.Range(0f, 360f), 0f);
        GameObject go = UnityEngine.Object.Instantiate(prefab, pos, rotation);

        ZNetView nview = go.GetComponent<ZNetView>();
        if (nview == null) return;

        MonsterAI ai = go.GetComponent<MonsterAI>();
        Tameable tameable = go.GetComponent<Tameable>();
        if (tameable == null) tameable = go.AddComponent<Tameable>();
        // The raised creature is unsummoned once it is 50 m from its owner.
        tameable.m_unsummonDistance = 50f;
        tameable.m_commandable = true; // Without this, the follow command does nothing on this character.

        // Tame first so the command below makes the raised creature follow the summoner.
        ai.MakeTame();
        tameable.Command(summoner, message: false);

        // The despawn itself happens in WarcallerNecromancerDespawnPatch on the ZDO owner.
        ZDO go_zdo = nview.GetZDO();
        // The despawn time is stored as an absolute network time in the ZDO, so any owner can act
        // on it. At 1000 s the stored value is 1030.
        go_zdo?.Set(DespawnAtKey, (float)(ZNet.instance.GetTimeSeconds() + DespawnTime));
    }

}
[HarmonyPatch(typeof(Tameable), nameof(Tameable.Update))]
internal static class WarcallerNecromancerDespawnPatch
{
    private static void Postfix(Tameable __instance)
    {
        ZNetView view = __instance.m_nview;
        if (view == null || !view.IsValid()) return;

        ZDO zdo = view.GetZDO();
        // Only raised creatures carry this key. Other tameables return here.
        if (!zdo.GetFloat(RaiseDeadPatch.DespawnAtKey, out float despawnAt)) return;
        // Only the ZDO owner unsummons, so a single client acts.
        if (!view.IsOwner()) return;
        if (ZNet.instance.GetTimeSeconds() < despawnAt) return;

        // The key is removed first so later updates don't unsummon again.
        zdo.RemoveFloat(RaiseDeadPatch.DespawnAtKey);
        __instance.UnSummon();
    }
}
