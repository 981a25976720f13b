// Stand-in for Valheim's network objects (ZDO, ZNetView, ZNetScene, ZInput): one machine, values kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>FNV-1a over the characters: the same in every run.</summary>
    public static int GetStableHashCode(this string text)
    {
        // Hashes differ from the game's own GetStableHashCode, which uses another formula, so
        // ZDOVars keys and prefab hashes here do not match the game's numbers.
        uint hash = 2166136261;
        foreach (char c in text) hash = (hash ^ c) * 16777619;
        return (int)hash;
    }
}

public class ZDO
{
    private readonly Dictionary<int, object> _values = new Dictionary<int, object>();
    internal long m_owner;

    public uint DataRevision { get; private set; }

    private T Get<T>(int key, T defaultValue) => _values.TryGetValue(key, out var v) && v is T t ? t : defaultValue;
    public int GetInt(int key, int defaultValue = 0) => Get(key, defaultValue);
    public string GetString(int key, string defaultValue = "") => Get(key, defaultValue);
    public Vector3 GetVec3(int key, Vector3 defaultValue) => Get(key, defaultValue);
    public byte[] GetByteArray(int key, byte[] defaultValue = null) => Get(key, defaultValue);

    public void Set(int key, int value) => Put(key, value);
    public void Set(int key, string value) => Put(key, value);
    public void Set(int key, Vector3 value) => Put(key, value);
    public void Set(int key, byte[] value) => Put(key, value);

    private void Put(int key, object value)
    {
        if (_values.TryGetValue(key, out var old) && Equals(old, value)) return;
        _values[key] = value;
        DataRevision++;
    }
}

public static class ZDOVars
{
    public static readonly int s_modelIndex = "ModelIndex".GetStableHashCode();
    public static readonly int s_hairItem = "HairItem".GetStableHashCode();
    public static readonly int s_beardItem = "BeardItem".GetStableHashCode();
    public static readonly int s_skinColor = "SkinColor".GetStableHashCode();
    public static readonly int s_hairColor = "HairColor".GetStableHashCode();
    public static readonly int s_helmetItem = "HelmetItem".GetStableHashCode();
    public static readonly int s_chestItem = "ChestItem".GetStableHashCode();
    public static readonly int s_legItem = "LegItem".GetStableHashCode();
    public static readonly int s_shoulderItem = "ShoulderItem".GetStableHashCode();
    public static readonly int s_shoulderItemVariant = "ShoulderItemVariant".GetStableHashCode();
    public static readonly int s_utilityItem = "UtilityItem".GetStableHashCode();
    public static readonly int s_rightItem = "RightItem".GetStableHashCode();
    public static readonly int s_leftItem = "LeftItem".GetStableHashCode();
    public static readonly int s_leftItemVariant = "LeftItemVariant".GetStableHashCode();
    public static readonly int s_rightBackItem = "RightBackItem".GetStableHashCode();
    public static readonly int s_leftBackItem = "LeftBackItem".GetStableHashCode();
    public static readonly int s_leftBackItemVariant = "LeftBackItemVariant".GetStableHashCode();
}

public class ZNetView : MonoBehaviour
{
    public const long Everybody = 0L;
    private const long LocalPeer = 1L;
    public static bool m_forceDisableInit;
    public bool m_persistent;
    public bool m_distant;
    private ZDO _zdo;
    private readonly Dictionary<string, Delegate> _rpcs = new Dictionary<string, Delegate>();

    private void Awake()
    {
        // Each view makes its own empty ZDO owned by this machine unless m_forceDisableInit is
        // set, whereas the game takes the ZDO from its network layer, where it may belong to
        // another peer.
        if (!m_forceDisableInit) _zdo = new ZDO { m_owner = LocalPeer };
    }

    public ZDO GetZDO() => _zdo;
    public bool IsValid() => _zdo != null;
    public bool IsOwner() => _zdo != null && _zdo.m_owner == LocalPeer;

    public void ClaimOwnership()
    {
        if (_zdo != null) _zdo.m_owner = LocalPeer;
    }

    public void Register<T>(string name, Action<long, T> handler) => _rpcs[name] = handler;
    public void Register<T1, T2>(string name, Action<long, T1, T2> handler) => _rpcs[name] = handler;

    /// <summary>One machine: the registered handler runs here, for any target.</summary>
    public void InvokeRPC(long target, string method, params object[] parameters)
    {
        if (_rpcs.TryGetValue(method, out var handler))
            handler.DynamicInvoke(new object[] { LocalPeer }.Concat(parameters).ToArray());
    }
}

public class ZNetScene
{
    public static ZNetScene instance;
    public readonly List<GameObject> m_prefabs = new List<GameObject>();

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
}

public static class ZInput
{
    /// <summary>This frame's wheel value, which the game's camera zoom reads.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static float GetMouseScrollWheel() => Input.mouseScrollDelta.y;
}
