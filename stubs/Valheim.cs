/*
 * Plain stand-ins for the game's own classes, not the game: eggs and items, the network view and
 * its ZDO, water and ground, heat areas, localization, and a session with its routed RPCs. Each
 * does the game's part plainly, with only the members that the plug-in and the start call. One
 * process is one machine and there is no wire: the host's part reads what is sent, and hands in
 * what arrives from a peer. The methods that the plug-in hooks are never inlined.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>An egg that hatches into m_grownPrefab once it has grown long enough.</summary>
public class EggGrow : MonoBehaviour
{
    public GameObject m_grownPrefab;
    public bool m_requireNearbyFire = true;
    public bool m_requireUnderRoof = true;
    /// <summary>Set by the host's part when it puts a roof over the egg.</summary>
    public bool m_underRoof;

    ZNetView m_nview;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() { m_nview = GetComponent<ZNetView>(); }

    /// <summary>The game's own rule: a stack never grows, and the egg needs a fire and a roof where it requires them.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool CanGrow()
    {
        var item = GetComponent<ItemDrop>();
        if (item != null && item.m_itemData.m_stack > 1) return false;
        if (m_requireNearbyFire && EffectArea.IsPointInsideArea(transform.position, EffectArea.Type.Heat, 0.5f) == null) return false;
        return !m_requireUnderRoof || m_underRoof;
    }

    /// <summary>The game's periodic growth check: the grow start is kept while the egg can grow, else cleared.</summary>
    public void GrowUpdate()
    {
        var zdo = m_nview.GetZDO();
        if (!CanGrow()) zdo.Set(ZDOVars.s_growStart, 0f);
        else if (zdo.GetFloat(ZDOVars.s_growStart, 0f) <= 0f) zdo.Set(ZDOVars.s_growStart, Time.time);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText()
    {
        string line = m_nview.GetZDO().GetFloat(ZDOVars.s_growStart, 0f) > 0f ? "Growing"
            : Localization.instance.Localize(CanGrow() ? "$item_chicken_egg_warm" : "$item_chicken_egg_cold");
        return gameObject.name.Replace("(Clone)", "") + "\n" + line;
    }
}

/// <summary>A young creature that grows into m_grownPrefab.</summary>
public class Growup : MonoBehaviour
{
    public GameObject m_grownPrefab;
}

/// <summary>An item lying in the world.</summary>
public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public int m_stack = 1;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public string GetHoverText() => gameObject.name.Replace("(Clone)", "") + "\n[E] Pick up";

    /// <summary>The game's removal of a dropped item whose hour is up.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TimedDestruction() => Destroy(gameObject);
}

/// <summary>An object's link to the network: its ZDO, and whether this client owns it.</summary>
public class ZNetView : MonoBehaviour
{
    readonly ZDO m_zdo = new ZDO();
    /// <summary>Set by the host's part when another client owns the object.</summary>
    public bool m_ownedByOther;

    public bool IsValid() => this != null;
    public bool IsOwner() => !m_ownedByOther;
    public ZDO GetZDO() => m_zdo;
}

/// <summary>An object's stored values, by name hash.</summary>
public class ZDO
{
    readonly Dictionary<int, float> m_floats = new Dictionary<int, float>();

    public float GetFloat(int hash, float defaultValue = 0f) => m_floats.TryGetValue(hash, out var v) ? v : defaultValue;
    public void Set(int hash, float value) => m_floats[hash] = value;
}

public static class ZDOVars
{
    public static readonly int s_growStart = "growStart".GetHashCode();
}

public enum LiquidType { Water }

public static class Floating
{
    /// <summary>The water surface over a point, or -10000 where there is none: the sea lies wherever the ground is below the sea level.</summary>
    public static float GetLiquidLevel(Vector3 point, float waveFactor = 1f, LiquidType type = LiquidType.Water)
    {
        var zone = ZoneSystem.instance;
        return zone != null && zone.GetGroundHeight(point) < zone.m_waterLevel ? zone.m_waterLevel : -10000f;
    }
}

/// <summary>The world's terrain and sea level.</summary>
public class ZoneSystem
{
    public static ZoneSystem instance;
    public float m_waterLevel = 30f;
    /// <summary>The ground height under a point, set by the host's part.</summary>
    public Func<Vector3, float> m_terrain;

    public float GetGroundHeight(Vector3 point) => m_terrain(point);
}

/// <summary>An area around its object, such as the heat of a campfire.</summary>
public class EffectArea : MonoBehaviour
{
    public enum Type { Heat = 1 }

    public Type m_type = Type.Heat;
    public float m_radius = 3f;

    static readonly List<EffectArea> s_areas = new List<EffectArea>();

    void Awake() => s_areas.Add(this);
    void OnDestroy() => s_areas.Remove(this);

    /// <summary>The first area of the type that reaches the point (widened by radius), else null.</summary>
    public static EffectArea IsPointInsideArea(Vector3 point, Type type, float radius = 0f)
    {
        foreach (var a in s_areas)
        {
            var c = a.transform.position;
            float dx = point.x - c.x, dy = point.y - c.y, dz = point.z - c.z, reach = a.m_radius + radius;
            if (a.m_type == type && dx * dx + dy * dy + dz * dz <= reach * reach) return a;
        }
        return null;
    }
}

public class Localization
{
    public static Localization instance { get; } = new Localization();

    readonly Dictionary<string, string> m_words = new Dictionary<string, string>
    {
        ["item_chicken_egg_warm"] = "(Warm)",
        ["item_chicken_egg_cold"] = "(Cold)",
    };

    /// <summary>Replaces each $token that has English words; the rest stays.</summary>
    public string Localize(string text) =>
        Regex.Replace(text, @"\$(\w+)", m => m_words.TryGetValue(m.Groups[1].Value, out var w) ? w : m.Value);
}

/// <summary>A session, hosted (or a dedicated server) or joined as a client.</summary>
public class ZNet : MonoBehaviour
{
    public static ZNet instance { get; private set; }

    bool m_server;

    /// <summary>Starts a session and creates its routed RPCs, as the game does; Object.Destroy ends it.</summary>
    public static ZNet StartSession(bool server)
    {
        var z = new GameObject("_NetScene").AddComponent<ZNet>();
        z.m_server = server;
        instance = z;
        new ZRoutedRpc(server);
        return z;
    }

    public bool IsServer() => m_server;

    void OnDestroy()
    {
        if (!ReferenceEquals(instance, this)) return;
        instance = null;
        ZRoutedRpc.instance = null;
    }
}

/// <summary>
/// Calls routed by peer id (0: every peer). Outgoing calls are kept in m_sent and printed; Receive
/// hands in a call from a peer, and PeerJoined says that a peer has joined.
/// </summary>
public class ZRoutedRpc
{
    public static ZRoutedRpc instance;

    public Action<long> m_onNewPeer;
    public readonly List<(long target, string method, object[] args)> m_sent = new List<(long, string, object[])>();

    readonly Dictionary<string, Action<long, object[]>> m_functions = new Dictionary<string, Action<long, object[]>>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public ZRoutedRpc(bool server) { instance = this; }

    public void Register<T>(string name, Action<long, T> f) => m_functions[name] = (sender, args) => f(sender, (T)args[0]);

    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        m_sent.Add((targetPeerID, methodName, parameters));
        Console.WriteLine($"[ZRoutedRpc] {methodName} sent to {(targetPeerID == 0L ? "every peer" : "peer " + targetPeerID)}");
    }

    public void Receive(long sender, string methodName, params object[] parameters)
    {
        if (m_functions.TryGetValue(methodName, out var f)) f(sender, parameters);
    }

    public void PeerJoined(long uid) => m_onNewPeer?.Invoke(uid);
}

/// <summary>A package of values, read in the order written and from the start; GetArray and the byte[] constructor carry it between machines.</summary>
public class ZPackage
{
    readonly MemoryStream m_stream = new MemoryStream();
    readonly BinaryWriter m_writer;
    readonly BinaryReader m_reader;
    long m_readPos;

    public ZPackage() { m_writer = new BinaryWriter(m_stream); m_reader = new BinaryReader(m_stream); }
    public ZPackage(byte[] data) : this() { m_stream.Write(data, 0, data.Length); }

    public void Write(int value) { m_stream.Position = m_stream.Length; m_writer.Write(value); }
    public void Write(string value) { m_stream.Position = m_stream.Length; m_writer.Write(value); }
    public int ReadInt() => Read(r => r.ReadInt32());
    public string ReadString() => Read(r => r.ReadString());
    public byte[] GetArray() => m_stream.ToArray();

    T Read<T>(Func<BinaryReader, T> read)
    {
        m_stream.Position = m_readPos;
        T value = read(m_reader);
        m_readPos = m_stream.Position;
        return value;
    }
}
