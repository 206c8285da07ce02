// Stands in for the native renderer NorraRia: its objects are small native blocks whose address keys
// the state the managed side stores and reads back. Nothing is drawn.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace NorraRia;

public static unsafe class Native
{
    private static readonly Dictionary<nint, Dictionary<string, object>> states = new();

    /// <summary>The renderer's own process-wide settings.</summary>
    public static readonly void* Root = Create<Object>();

    /// <summary>Allocates a native object of type T with an empty state.</summary>
    public static T* Create<T>() where T : unmanaged
    {
        void* p = NativeMemory.AllocZeroed(16);
        lock (states) states[(nint)p] = new Dictionary<string, object>();
        return (T*)p;
    }

    public static void Destroy(void* p)
    {
        if (p == null) return;
        lock (states) if (!states.Remove((nint)p)) return;
        NativeMemory.Free(p);
    }

    public static bool Exists(void* p) { lock (states) return states.ContainsKey((nint)p); }

    private static Dictionary<string, object> State(void* p)
    {
        if (p == null) throw new System.NullReferenceException("native object is null");
        lock (states)
        {
            if (!states.TryGetValue((nint)p, out var s)) states[(nint)p] = s = new Dictionary<string, object>();
            return s;
        }
    }

    public static T Get<T>(void* p, string key, T dflt = default)
    {
        var s = State(p);
        lock (s) return s.TryGetValue(key, out var v) && v is T t ? t : dflt;
    }

    public static void Set<T>(void* p, string key, T value)
    {
        var s = State(p);
        lock (s) s[key] = value;
    }

    public static T* Ptr<T>(void* p, string key) where T : unmanaged => (T*)Get<nint>(p, key);
    public static void SetPtr(void* p, string key, void* value) => Set(p, key, (nint)value);

    public static void* Self<T>(ref T s) where T : unmanaged => Unsafe.AsPointer(ref s);

    /// <summary>Marks that the object was rendered and wakes those waiting for a render.</summary>
    public static void Signal(void* p)
    {
        var s = State(p);
        lock (s) { s["renders"] = (s.TryGetValue("renders", out var n) ? (int)n : 0) + 1; System.Threading.Monitor.PulseAll(s); }
    }

    /// <summary>Waits until the object is rendered again.</summary>
    public static void WaitSignal(void* p)
    {
        var s = State(p);
        lock (s) System.Threading.Monitor.Wait(s);
    }

    /// <summary>The list of child objects (or any stored sequence) under a key.</summary>
    public static List<nint> List(void* p, string key = "children")
    {
        var s = State(p);
        lock (s)
        {
            if (!(s.TryGetValue(key, out var v) && v is List<nint> l)) s[key] = l = new List<nint>();
            return l;
        }
    }

    /// <summary>A stored string handed out as a native UTF-16 buffer that lives as long as the object.</summary>
    public static char* WStr(void* p, string key)
    {
        string v = Get<string>(p, key);
        if (v == null) return null;
        var buf = (nint)Marshal.StringToHGlobalUni(v);
        List(p, "buffers").Add(buf);
        return (char*)buf;
    }

    /// <summary>A stored string handed out as a native ANSI buffer that lives as long as the object.</summary>
    public static sbyte* AStr(void* p, string key)
    {
        string v = Get<string>(p, key);
        if (v == null) return null;
        var buf = Marshal.StringToHGlobalAnsi(v);
        List(p, "buffers").Add(buf);
        return (sbyte*)buf;
    }

    public static string FromW(char* s) => s == null ? null : new string(s);
    public static string FromA(sbyte* s) => s == null ? null : new string(s);

    /// <summary>A native object held under a key, created on first use.</summary>
    public static T* Child<T>(void* p, string key) where T : unmanaged
    {
        nint c = Get<nint>(p, key);
        if (c == 0) { c = (nint)Create<T>(); Set(p, key, c); }
        return (T*)c;
    }
}
