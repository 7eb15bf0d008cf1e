// Stand-in for the Unity engine (UnityEngine) player loop, clock, input, screen and log: a plain stand-in that lets the plug-in run; not Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

// Host-side only: the test or example drives the frames.
public static class Host
{
    internal static readonly List<GameObject> roots = new();
    internal static readonly List<MonoBehaviour> behaviours = new();
    internal static readonly List<Coroutine> coroutines = new();
    internal static readonly List<Object> pendingDestroy = new();
    internal static readonly HashSet<GameObject> dontDestroy = new();
    internal static int frameCount;

    // One frame: clock, mouse drag, Start/Update, coroutines, end-of-frame Destroy, key states.
    public static void Frame(float deltaTime = 1f / 60f)
    {
        frameCount++;
        Time.now += deltaTime;
        Time.deltaTime = deltaTime;
        EventSystems.EventSystem.ProcessMouse();
        var list = behaviours.ToArray();
        foreach (var b in list)
            if (b != null && !b.started && b.isActiveAndEnabled) { b.started = true; Send(b, "Start"); }
        foreach (var b in list)
            if (b != null && b.started && b.isActiveAndEnabled) Send(b, "Update");
        foreach (var c in coroutines.ToArray())
        {
            if (c.done) continue;
            if (c.owner == null || !c.owner.gameObject.activeInHierarchy) { c.done = true; coroutines.Remove(c); }
            else if (c.Ready) c.Step();
        }
        ApplyDestroys();
        Input.EndFrame();
    }

    static void ApplyDestroys()
    {
        while (pendingDestroy.Count > 0)
        {
            var o = pendingDestroy[0];
            pendingDestroy.RemoveAt(0);
            o.DestroyNow();
        }
    }

    // Destroys every root GameObject at once, except those given to Object.DontDestroyOnLoad; clears input.
    public static void Reset()
    {
        foreach (var g in roots.ToArray())
            if (!dontDestroy.Contains(g)) g.DestroyNow();
        ApplyDestroys();
        Input.Clear();
        EventSystems.EventSystem.ResetMouse();
    }

    internal static void Awaken(MonoBehaviour b)
    {
        b.awoken = true;
        Send(b, "Awake");
        if (b.isActiveAndEnabled) Send(b, "OnEnable");
    }

    static readonly Dictionary<(Type, string), MethodInfo> messages = new();

    // Calls a message method (any accessibility, nearest declaration); an exception is logged, as in the engine.
    internal static void Send(MonoBehaviour b, string message)
    {
        MethodInfo m;
        lock (messages)
            if (!messages.TryGetValue((b.GetType(), message), out m))
            {
                for (var t = b.GetType(); m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                messages[(b.GetType(), message)] = m;
            }
        try { m?.Invoke(b, null); }
        catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
    }
}

public static class Time
{
    internal static double now;
    public static float time => (float)now;
    public static float deltaTime { get; internal set; }
}

public static class Input
{
    static readonly HashSet<KeyCode> held = new(), down = new(), up = new();

    public static Vector3 mousePosition { get; set; }
    public static bool GetKey(KeyCode key) => held.Contains(key);
    public static bool GetKeyDown(KeyCode key) => down.Contains(key);

    // Host-side: a key (or KeyCode.Mouse0..) going from released to held is also "down" until the end of the next frame.
    public static void SetKey(KeyCode key, bool held)
    {
        if (held ? Input.held.Add(key) : Input.held.Remove(key)) (held ? down : up).Add(key);
    }

    internal static void EndFrame() { down.Clear(); up.Clear(); }
    internal static void Clear() { held.Clear(); EndFrame(); mousePosition = Vector3.zero; }
}

public static class Screen
{
    public static int width { get; set; } = 1920;
    public static int height { get; set; } = 1080;
}

public static class Debug
{
    public static void LogError(object message) => Console.WriteLine("[Error] " + message);
    public static void LogException(Exception exception) => Console.WriteLine("[Exception] " + exception);
}
