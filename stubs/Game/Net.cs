// Stand-in for the game's network layer: ZNet, ZDO, ZDOMan, ZNetView, ZPackage, ZRoutedRpc, ZNetScene.
// One process plays one peer; routed calls for another peer wait in an outbox that the host delivers.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Keeps networked object data in memory for one process. ZDOMan creates ZDOs whose owner is its
/// session id, and ZNetView makes one for each object when that object wakes. ZPackage reads values
/// back in the order they were written. ZRoutedRpc runs a call aimed at its own id at once and
/// queues every other call in m_outbox. ZNet time advances by the frame time.
/// </summary>
public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same from run to run (FNV-1a).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            // FNV-1a gives other values than the game's own GetStableHashCode, so hashes kept from
            // the game will not match these.
            uint h = 2166136261;
            foreach (char c in str) { h ^= c; h *= 16777619; }
            return (int)h;
        }
    }
}

public static class ZDOVars
{
    public static readonly int s_pickedTime = "picked_time".GetStableHashCode();
    public static readonly int s_picked = "picked".GetStableHashCode();
    public static readonly int s_level = "level".GetStableHashCode();
}

public struct ZDOID : IEquatable<ZDOID>
{
    public long UserID;
    public uint ID;
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public bool Equals(ZDOID o) => UserID == o.UserID && ID == o.ID;
    public override bool Equals(object o) => o is ZDOID z && Equals(z);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
}

/// <summary>A networked object's data: prefab, position, rotation, owner and typed values per key.</summary>
public class ZDO
{
    public ZDOID m_uid;
    private readonly Dictionary<int, object> m_values = new Dictionary<int, object>();
    private int m_prefab;
    private long m_owner;
    private Vector3 m_position;
    private Quaternion m_rotation = Quaternion.identity;

    public int GetPrefab() => m_prefab;
    public void SetPrefab(int prefab) => m_prefab = prefab;
    public Vector3 GetPosition() => m_position;
    public void SetPosition(Vector3 pos) => m_position = pos;
    public Quaternion GetRotation() => m_rotation;
    public void SetRotation(Quaternion rot) => m_rotation = rot;
    public void SetOwner(long uid) => m_owner = uid;
    public bool IsOwner() => m_owner == ZDOMan.GetSessionID();

    private T Get<T>(int hash, T defaultValue) => m_values.TryGetValue(hash, out object v) && v is T t ? t : defaultValue;
    public void Set(string name, int value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, long value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, float value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, string value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, bool value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, Vector3 value) => m_values[name.GetStableHashCode()] = value;
    public void Set(string name, Quaternion value) => m_values[name.GetStableHashCode()] = value;
    public void Set(int hash, int value) => m_values[hash] = value;
    public void Set(int hash, long value) => m_values[hash] = value;
    public void Set(int hash, bool value) => m_values[hash] = value;
    public int GetInt(string name, int defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public int GetInt(int hash, int defaultValue = 0) => Get(hash, defaultValue);
    public long GetLong(string name, long defaultValue = 0) => Get(name.GetStableHashCode(), defaultValue);
    public long GetLong(int hash, long defaultValue = 0) => Get(hash, defaultValue);
    public float GetFloat(string name, float defaultValue = 0f) => Get(name.GetStableHashCode(), defaultValue);
    public string GetString(string name, string defaultValue = "") => Get(name.GetStableHashCode(), defaultValue);
    public bool GetBool(string name, bool defaultValue = false) => Get(name.GetStableHashCode(), defaultValue);
    public bool GetBool(int hash, bool defaultValue = false) => Get(hash, defaultValue);
    public Vector3 GetVec3(string name, Vector3 defaultValue) => Get(name.GetStableHashCode(), defaultValue);
    public Quaternion GetQuaternion(string name, Quaternion defaultValue) => Get(name.GetStableHashCode(), defaultValue);
}

public class ZDOMan
{
    public static ZDOMan instance;
    private readonly Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();
    private readonly long m_sessionID;
    private uint m_nextUid = 1;

    public ZDOMan(long sessionID) { m_sessionID = sessionID; instance = this; }
    public static long GetSessionID() => instance?.m_sessionID ?? 0;

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        var zdo = new ZDO { m_uid = new ZDOID(m_sessionID, m_nextUid++) };
        zdo.SetPosition(position);
        zdo.SetPrefab(prefabHash);
        zdo.SetOwner(m_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }
    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out var z) ? z : null;
    public void DestroyZDO(ZDO zdo) { if (zdo != null) m_objectsByID.Remove(zdo.m_uid); }
}

/// <summary>Links a scene object to its ZDO, made when the object wakes.</summary>
public class ZNetView : MonoBehaviour
{
    public static bool m_forceDisableInit;
    private ZDO m_zdo;

    private void Awake()
    {
        if (m_forceDisableInit) return;
        if (ZDOMan.instance == null) new ZDOMan(1);
        string prefab = name.Replace("(Clone)", "").Trim();
        m_zdo = ZDOMan.instance.CreateNewZDO(transform.position, prefab.GetStableHashCode());
        m_zdo.SetRotation(transform.rotation);
    }
    private void OnDestroy() { ZDOMan.instance?.DestroyZDO(m_zdo); m_zdo = null; }

    public ZDO GetZDO() => m_zdo;
    public bool IsValid() => m_zdo != null;
    public bool IsOwner() => m_zdo != null && m_zdo.IsOwner();
    public void ClaimOwnership() { if (m_zdo != null) m_zdo.SetOwner(ZDOMan.GetSessionID()); }
}

/// <summary>Values written in order and read back in the same order.</summary>
public class ZPackage
{
    private readonly MemoryStream m_stream;
    private readonly BinaryWriter m_writer;
    private readonly BinaryReader m_reader;

    public ZPackage() : this(new byte[0]) { }
    public ZPackage(byte[] data)
    {
        m_stream = new MemoryStream();
        m_stream.Write(data, 0, data.Length);
        m_stream.Position = 0;
        m_writer = new BinaryWriter(m_stream);
        m_reader = new BinaryReader(m_stream);
    }
    public byte[] GetArray() => m_stream.ToArray();

    public void Write(int v) => m_writer.Write(v);
    public void Write(float v) => m_writer.Write(v);
    public void Write(bool v) => m_writer.Write(v);
    public void Write(string v) => m_writer.Write(v ?? "");
    public void Write(Vector3 v) { m_writer.Write(v.x); m_writer.Write(v.y); m_writer.Write(v.z); }
    public void Write(Quaternion q) { m_writer.Write(q.x); m_writer.Write(q.y); m_writer.Write(q.z); m_writer.Write(q.w); }
    public int ReadInt() => m_reader.ReadInt32();
    public float ReadSingle() => m_reader.ReadSingle();
    public bool ReadBool() => m_reader.ReadBoolean();
    public string ReadString() => m_reader.ReadString();
    public Vector3 ReadVector3() => new Vector3(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
    public Quaternion ReadQuaternion() => new Quaternion(m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle(), m_reader.ReadSingle());
}

/// <summary>
/// Routed calls between peers. Target 0 is the server. A call for this peer runs its handler at
/// once; a call for another peer waits in the outbox until the host delivers it there.
/// </summary>
public class ZRoutedRpc
{
    public class RoutedCall
    {
        public long m_sender, m_target;
        public string m_methodName;
        public object[] m_parameters;
    }

    public static ZRoutedRpc instance;
    public long m_id;
    public long m_serverPeerID;
    public readonly List<RoutedCall> m_outbox = new List<RoutedCall>();
    private readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    public ZRoutedRpc(long id, long serverPeerID) { m_id = id; m_serverPeerID = serverPeerID; instance = this; }

    public long GetServerPeerID() => ZNet.instance != null && ZNet.instance.IsServer() ? m_id : m_serverPeerID;

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, p) => f(sender, (T)p[0]);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        // Target 0 here means the server, while in the game 0 is ZRoutedRpc.Everybody, which sends
        // the call to all peers and also runs it locally.
        long target = targetPeerID == 0 ? GetServerPeerID() : targetPeerID;
        var call = new RoutedCall { m_sender = m_id, m_target = target, m_methodName = methodName, m_parameters = Copy(parameters) };
        if (target == m_id) Deliver(m_id, methodName, call.m_parameters);
        else m_outbox.Add(call);
    }

    /// <summary>Host: a call arriving from the given peer.</summary>
    public void Deliver(long sender, string methodName, params object[] parameters)
    {
        // Parameters pass as objects, with only ZPackage copied, rather than being serialized as
        // they are in the game.
        if (m_functions.TryGetValue(methodName, out var f)) f(sender, Copy(parameters));
    }

    private static object[] Copy(object[] parameters) =>
        Array.ConvertAll(parameters, p => p is ZPackage pkg ? new ZPackage(pkg.GetArray()) : p);
}

/// <summary>A connection to one peer; records the calls sent over it.</summary>
public class ZRpc
{
    public readonly List<KeyValuePair<string, object[]>> m_sent = new List<KeyValuePair<string, object[]>>();
    public void Invoke(string method, params object[] parameters) => m_sent.Add(new KeyValuePair<string, object[]>(method, parameters));
}

public class ZNet : MonoBehaviour
{
    public static ZNet instance;
    public bool m_isServer = true;
    public bool m_isDedicated;
    /// <summary>Network time in seconds; it advances with the frames.</summary>
    public double m_netTime = 3600.0;
    private ZRpc m_tempPasswordRPC;

    private void Awake() => instance = this;
    private void Update() => m_netTime += Time.deltaTime;
    private void OnDestroy() { if (instance == this) instance = null; }

    public bool IsServer() => m_isServer;
    public bool IsDedicated() => m_isDedicated;
    public double GetTimeSeconds() => m_netTime;
    public DateTime GetTime() => new DateTime((long)(m_netTime * TimeSpan.TicksPerSecond));

    /// <summary>The server's handshake: with a password wanted, the answer waits for OnPasswordEntered.</summary>
    public void RPC_ClientHandshake(ZRpc rpc, bool needPassword, string serverPasswordSalt)
    {
        // No password dialog opens here and serverPasswordSalt is ignored, so the password later
        // goes out in plain text, where the game hashes it with the salt.
        if (needPassword) m_tempPasswordRPC = rpc;
        else SendPeerInfo(rpc, "");
    }
    private void OnPasswordEntered(string pwd)
    {
        if (m_tempPasswordRPC != null) SendPeerInfo(m_tempPasswordRPC, pwd);
        m_tempPasswordRPC = null;
    }
    private void SendPeerInfo(ZRpc rpc, string password) => rpc.Invoke("PeerInfo", password);
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();

    private void Awake() => instance = this;
    private void OnDestroy() { if (instance == this) instance = null; }
    public GameObject GetPrefab(string name) => m_prefabs.Find(p => p && p.name == name);
    public void Destroy(GameObject go) => Object.Destroy(go);
}
