// Stand-in for the game Valheim (assembly_valheim): its network layer in one process, so the plug-in runs here; not the game.
// One peer owns every object: ZDOs are keyed stores, RPCs are loopback calls, the clock follows UnityEngine.Time.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

/// <summary>
/// Keeps a whole session in one process. ZDOMan hands out ZDOs owned by a single session ID.
/// ZNetView creates one in Awake from its GameObject's name hash and registers it with ZNetScene.
/// ZNetView.InvokeRPC and ZRoutedRpc.InvokeRoutedRPC both look up a handler by name hash and call
/// it at once through ZRoutedRpc.Call, with the session ID as sender. ZDO values sit in per-type
/// dictionaries keyed by GetStableHashCode, so ZDOVars keys and RPC names all depend on that one
/// function.
/// </summary>
public static class StringExtensionMethods
{
    // FNV-1a over the UTF-16 code units: the same string gives the same hash in every run.
    public static int GetStableHashCode(this string str)
    {
        // These FNV-1a values differ from the hashes the game computes for the same strings, so a
        // hash saved or sent by the real game will not match a key made here.
        uint hash = 2166136261;
        foreach (char c in str)
        {
            hash = (hash ^ (byte)c) * 16777619;
            hash = (hash ^ (byte)(c >> 8)) * 16777619;
        }
        return (int)hash;
    }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public static readonly ZDOID None = new ZDOID(0L, 0u);
    public long UserID;
    public uint ID;

    public ZDOID(long userID, uint id)
    {
        UserID = userID;
        ID = id;
    }

    public bool IsNone() => UserID == 0L && ID == 0u;
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ ID.GetHashCode();
    public static bool operator ==(ZDOID a, ZDOID b) => a.Equals(b);
    public static bool operator !=(ZDOID a, ZDOID b) => !a.Equals(b);
    public override string ToString() => UserID + ":" + ID;
}

public static class ZDOExtraData
{
    public enum ConnectionType : byte { None, Portal, SyncTransform, Spawned }
}

public static class ZDOVars
{
    public static readonly int s_maxInstances = "MaxInstances".GetStableHashCode();
    public static readonly int s_randomSkillFactor = "RandomSkillFactor".GetStableHashCode();
    public static readonly int s_spawnTime = "spawntime".GetStableHashCode();
    public static readonly int s_follow = "follow".GetStableHashCode();
    public static readonly int s_dodgeinv = "dodgeinv".GetStableHashCode();
    public static readonly int s_health = "health".GetStableHashCode();
    public static readonly int s_maxHealth = "max_health".GetStableHashCode();
    public static readonly int s_tamed = "tamed".GetStableHashCode();
}

// A networked object's values. A string key and its GetStableHashCode() address the same slot;
// bools are kept as ints and ZDOIDs as two longs, as the game keeps them.
public class ZDO
{
    public ZDOID m_uid;
    public long m_owner;
    public int m_prefab;
    public bool m_valid = true;
    private readonly Dictionary<int, float> m_floats = new();
    private readonly Dictionary<int, int> m_ints = new();
    private readonly Dictionary<int, long> m_longs = new();
    private readonly Dictionary<int, string> m_strings = new();
    private readonly Dictionary<ZDOExtraData.ConnectionType, ZDOID> m_connections = new();

    public static KeyValuePair<int, int> GetHashZDOID(string name) =>
        new KeyValuePair<int, int>((name + "_u").GetStableHashCode(), (name + "_i").GetStableHashCode());

    public bool IsValid() => m_valid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();
    public long GetOwner() => m_owner;
    public int GetPrefab() => m_prefab;

    public void Set(string name, float value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, float value) => m_floats[hash] = value;
    public void Set(string name, int value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, int value, bool okForNotOwner = false) => m_ints[hash] = value;
    public void Set(string name, bool value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, bool value) => Set(hash, value ? 1 : 0);
    public void Set(string name, long value) => Set(name.GetStableHashCode(), value);
    public void Set(int hash, long value) => m_longs[hash] = value;
    public void Set(int hash, string value) => m_strings[hash] = value;
    public void Set(KeyValuePair<int, int> hashes, ZDOID id)
    {
        Set(hashes.Key, id.UserID);
        Set(hashes.Value, (long)id.ID);
    }

    public float GetFloat(string name, float defaultValue = 0f) => GetFloat(name.GetStableHashCode(), defaultValue);
    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out float v) ? v : defaultValue;
    public bool GetFloat(string name, out float value) => GetFloat(name.GetStableHashCode(), out value);
    public bool GetFloat(int hash, out float value) => m_floats.TryGetValue(hash, out value);
    public int GetInt(string name, int defaultValue = 0) => GetInt(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => m_ints.TryGetValue(hash, out int v) ? v : defaultValue;
    public bool GetInt(int hash, out int value) => m_ints.TryGetValue(hash, out value);
    public bool GetBool(string name, bool defaultValue = false) => GetBool(name.GetStableHashCode(), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => m_ints.TryGetValue(hash, out int v) ? v != 0 : defaultValue;
    public long GetLong(string name, long defaultValue = 0L) => GetLong(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0L) => m_longs.TryGetValue(hash, out long v) ? v : defaultValue;
    public string GetString(int hash, string defaultValue = "") => m_strings.TryGetValue(hash, out string v) ? v : defaultValue;
    public ZDOID GetZDOID(KeyValuePair<int, int> hashes)
    {
        long user = GetLong(hashes.Key, 0L);
        uint id = (uint)GetLong(hashes.Value, 0L);
        return user == 0L || id == 0u ? ZDOID.None : new ZDOID(user, id);
    }

    public bool RemoveFloat(int hash) => m_floats.Remove(hash);
    public bool RemoveFloat(string name) => RemoveFloat(name.GetStableHashCode());

    public void SetConnection(ZDOExtraData.ConnectionType type, ZDOID target) => m_connections[type] = target;
    public ZDOID GetConnectionZDOID(ZDOExtraData.ConnectionType type) =>
        m_connections.TryGetValue(type, out ZDOID id) ? id : ZDOID.None;
}

// Every ZDO of the session; this process is the only peer and owns them all.
public class ZDOMan
{
    private static ZDOMan s_instance;
    public static ZDOMan instance => s_instance ??= new ZDOMan();
    private static readonly long s_sessionID = DateTime.UtcNow.Ticks & 0x7FFFFFFF | 1;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new();
    private uint m_nextUid = 1;

    public static long GetSessionID() => s_sessionID;

    public ZDO CreateNewZDO(int prefabHash)
    {
        var zdo = new ZDO { m_uid = new ZDOID(s_sessionID, m_nextUid++), m_owner = s_sessionID, m_prefab = prefabHash };
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => !id.IsNone() && m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;

    public void DestroyZDO(ZDO zdo)
    {
        zdo.m_valid = false;
        m_objectsByID.Remove(zdo.m_uid);
    }
}

// The session: the server is this process; its clock is the world time, which runs with Unity's Time.
public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    // A world's clock is already running when a player joins.
    public double m_worldTimeOffset = 3600.0;

    private void Awake()
    {
        instance = this;
        new ZRoutedRpc(IsServer());
    }

    public double GetTimeSeconds() => m_worldTimeOffset + Time.time;
    public DateTime GetTime() => new DateTime((long)(GetTimeSeconds() * TimeSpan.TicksPerSecond));
    /// <summary>
    /// This is always the server and never dedicated here, whereas the game answers from its actual
    /// connection state.
    /// </summary>
    public bool IsServer() => true;
    public bool IsDedicated() => false;
    public long GetUID() => ZDOMan.GetSessionID();
}

// A networked object: its ZDO and its RPCs, called in this process.
public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    public ZDO m_zdo;
    private readonly Dictionary<int, Delegate> m_functions = new();

    private void Awake()
    {
        m_zdo = null;
        if (m_forceDisableInit) return;
        string prefab = gameObject.name.Replace("(Clone)", "").Trim();
        m_zdo = ZDOMan.instance.CreateNewZDO(prefab.GetStableHashCode());
        ZNetScene.AddInstance(m_zdo, this);
    }

    private void OnDestroy()
    {
        if (m_zdo == null) return;
        ZNetScene.RemoveInstance(m_zdo);
        ZDOMan.instance.DestroyZDO(m_zdo);
    }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null && m_zdo.IsValid();
    public bool IsOwner() => IsValid() && m_zdo.IsOwner();
    public void Destroy() => ZNetScene.instance.Destroy(gameObject);

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name.GetStableHashCode()] = f;

    public void InvokeRPC(string method, params object[] parameters) => InvokeRPC(ZRoutedRpc.Everybody, method, parameters);
    /// <summary>
    /// targetID is ignored: the local handler runs at once even when another peer is named, unlike
    /// the game, which routes the call to that peer.
    /// </summary>
    public void InvokeRPC(long targetID, string method, params object[] parameters)
    {
        if (m_functions.TryGetValue(method.GetStableHashCode(), out Delegate f)) ZRoutedRpc.Call(f, parameters);
    }
}

// Prefabs by name and the live networked objects by ZDO.
public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new();
    private static readonly Dictionary<ZDO, ZNetView> s_instances = new();

    private void Awake() => instance = this;

    public static void AddInstance(ZDO zdo, ZNetView view) => s_instances[zdo] = view;
    public static void RemoveInstance(ZDO zdo) => s_instances.Remove(zdo);

    public GameObject GetPrefab(string name) => GetPrefab(name.GetStableHashCode());
    public GameObject GetPrefab(int hash)
    {
        foreach (GameObject prefab in m_prefabs)
            if (prefab != null && prefab.name.GetStableHashCode() == hash) return prefab;
        return null;
    }

    public GameObject FindInstance(ZDOID id) => FindInstance(ZDOMan.instance.GetZDO(id));
    public GameObject FindInstance(ZDO zdo) =>
        zdo != null && s_instances.TryGetValue(zdo, out ZNetView view) && view != null ? view.gameObject : null;

    public void Destroy(GameObject go)
    {
        ZNetView view = go.GetComponent<ZNetView>();
        if (view != null && view.m_zdo != null)
        {
            RemoveInstance(view.m_zdo);
            ZDOMan.instance.DestroyZDO(view.m_zdo);
            view.m_zdo = null;
        }
        UnityEngine.Object.Destroy(go);
    }
}

// Routed RPCs: every peer is this one, so a call reaches the local handler.
public class ZRoutedRpc
{
    public const long Everybody = 0L;
    public static ZRoutedRpc instance;
    public bool m_server;
    private readonly Dictionary<int, Delegate> m_functions = new();

    public ZRoutedRpc(bool isServer)
    {
        m_server = isServer;
        instance = this;
    }

    public void Register(string name, Action<long> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T>(string name, Action<long, T> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U>(string name, Action<long, T, U> f) => m_functions[name.GetStableHashCode()] = f;
    public void Register<T, U, V>(string name, Action<long, T, U, V> f) => m_functions[name.GetStableHashCode()] = f;

    public void InvokeRoutedRPC(string methodName, params object[] parameters) => InvokeRoutedRPC(Everybody, methodName, parameters);
    /// <summary>
    /// targetPeerID is ignored, and the handler runs synchronously inside this call. In the game, a
    /// routed RPC travels over the network to the named peer, or to every peer for Everybody.
    /// </summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName.GetStableHashCode(), out Delegate f)) Call(f, parameters);
    }

    // Calls a handler as a message from this peer would: sender first, then the arguments.
    public static void Call(Delegate f, object[] parameters)
    {
        var args = new object[parameters.Length + 1];
        args[0] = ZDOMan.GetSessionID();
        parameters.CopyTo(args, 1);
        try { f.DynamicInvoke(args); }
        catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
    }
}

// A byte package, as the game saves a character and sends RPC data.
public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new MemoryStream()) { }
    public ZPackage(byte[] data) : this(new MemoryStream()) { m_writer.Write(data); m_stream.Position = 0; }
    private ZPackage(MemoryStream stream)
    {
        m_stream = stream;
        m_writer = new BinaryWriter(stream);
        m_reader = new BinaryReader(stream);
    }

    public void Write(int data) => m_writer.Write(data);
    public void Write(long data) => m_writer.Write(data);
    public void Write(float data) => m_writer.Write(data);
    public void Write(string data) => m_writer.Write(data ?? "");

    public int ReadInt() => m_reader.ReadInt32();
    public long ReadLong() => m_reader.ReadInt64();
    public float ReadSingle() => m_reader.ReadSingle();
    public string ReadString() => m_reader.ReadString();

    public byte[] GetArray() => m_stream.ToArray();
}
