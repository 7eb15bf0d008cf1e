// Stand-in for the Unity engine (UnityEngine) object model: a plain stand-in that lets the plug-in run; not Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace UnityEngine;

public class Object
{
    static readonly List<WeakReference<Object>> all = new();
    static int nextId, pruneAt = 1024;
    internal bool m_destroyed;
    int m_id;
    string m_name = "";

    public Object() => Register(this);

    static void Register(Object o)
    {
        o.m_id = Interlocked.Increment(ref nextId);
        lock (all)
        {
            if (all.Count >= pruneAt) { all.RemoveAll(w => !w.TryGetTarget(out _)); pruneAt = Math.Max(1024, all.Count * 2); }
            all.Add(new WeakReference<Object>(o));
        }
    }

    internal static T[] Live<T>() where T : Object
    {
        lock (all) return all.Select(w => w.TryGetTarget(out var o) ? o : null).OfType<T>().Where(o => !o.m_destroyed).ToArray();
    }

    public virtual string name { get => m_name; set => m_name = value; }

    public static bool operator ==(Object x, Object y)
    {
        bool xNull = x is null || x.m_destroyed, yNull = y is null || y.m_destroyed;
        return xNull || yNull ? xNull && yNull : ReferenceEquals(x, y);
    }
    public static bool operator !=(Object x, Object y) => !(x == y);
    public static implicit operator bool(Object exists) => exists != null;
    public override bool Equals(object other) => other is Object o ? this == o : other is null && m_destroyed;
    public override int GetHashCode() => m_id;
    public override string ToString() => $"{name} ({GetType().FullName})";

    // Destroy takes effect at the end of the frame (Host.Frame); DestroyImmediate at once.
    public static void Destroy(Object obj) { if (obj != null) Host.pendingDestroy.Add(obj); }
    public static void DestroyImmediate(Object obj) { if (obj != null) obj.DestroyNow(); }
    public static void DontDestroyOnLoad(Object target)
    {
        var go = target is Component c ? c.gameObject : target as GameObject;
        // Any GameObject is added here, a child included; Unity only accepts root GameObjects (or
        // components on them) and warns otherwise.
        if (go != null) Host.dontDestroy.Add(go);
    }

    internal virtual void DestroyNow() => m_destroyed = true;

    // Assets (not GameObjects or components) are copied field by field; subclasses deepen the copy.
    internal virtual Object CloneAsset() { var o = (Object)MemberwiseClone(); Register(o); return o; }

    public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, true);
    public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, false);
    public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object =>
        (T)Clone(original, parent, worldPositionStays);

    static Object Clone(Object original, Transform parent, bool worldPositionStays)
    {
        if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
        if (original is not (GameObject or Component))
        {
            var asset = original.CloneAsset();
            asset.name = original.name + "(Clone)";
            return asset;
        }
        var source = original as GameObject ?? ((Component)original).gameObject;
        var map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
        foreach (var t in source.GetComponentsInChildren<Transform>(true))
        {
            var go = t.gameObject;
            // Each GameObject and component is copied field by field, private and unserialized
            // fields too. Fields holding other reference types share the original's object, except
            // that List<> and one-dimensional arrays get shallow copies. Unity's Instantiate
            // copies serialized state instead, so unserialized fields start at their defaults
            // there.
            var goCopy = (GameObject)go.MemberwiseClone();
            Register(goCopy);
            goCopy.m_asset = false;
            map[go] = goCopy;
            foreach (var c in go.components)
            {
                var cc = (Component)c.MemberwiseClone();
                Register(cc);
                map[c] = cc;
            }
        }
        // Point every copied reference into the original subtree at its copy (also the tree's own links).
        foreach (var copy in map.Values) Remap(copy, map);
        foreach (var b in map.Values.OfType<MonoBehaviour>()) { b.awoken = b.started = false; Host.behaviours.Add(b); }

        var root = (GameObject)map[source];
        var rt = root.transform;
        rt.m_parent = null;
        Host.roots.Add(root);
        root.name = source.name + "(Clone)";
        if (parent == null || worldPositionStays)
        {
            rt.rotation = source.transform.rotation;
            rt.position = source.transform.position;
        }
        if (parent != null) rt.SetParent(parent, worldPositionStays);

        foreach (var b in root.GetComponentsInChildren<MonoBehaviour>(true)) Host.Awaken(b);
        return original is GameObject ? root : map[original];
    }

    static readonly Dictionary<Type, FieldInfo[]> fieldCache = new();

    static void Remap(Object copy, Dictionary<Object, Object> map)
    {
        FieldInfo[] fields;
        lock (fieldCache)
            if (!fieldCache.TryGetValue(copy.GetType(), out fields))
            {
                var list = new List<FieldInfo>();
                for (var t = copy.GetType(); t != typeof(Object); t = t.BaseType)
                    list.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly));
                fieldCache[copy.GetType()] = fields = list.ToArray();
            }
        object Map(object v) => v is Object o && map.TryGetValue(o, out var m) ? m : v;
        foreach (var f in fields)
        {
            object v = f.GetValue(copy);
            if (v is Object) f.SetValue(copy, Map(v));
            else if (v is Array { Rank: 1 } arr)
            {
                var a = (Array)arr.Clone();
                for (int i = 0; i < a.Length; i++) a.SetValue(Map(a.GetValue(i)), i);
                f.SetValue(copy, a);
            }
            else if (v is IList && v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>))
            {
                var n = (IList)Activator.CreateInstance(v.GetType(), v);
                for (int i = 0; i < n.Count; i++) n[i] = Map(n[i]);
                f.SetValue(copy, n);
            }
        }
    }
}

public sealed class GameObject : Object
{
    internal List<Component> components = new();
    internal bool m_active = true, m_asset;

    public GameObject(string name)
    {
        this.name = name;
        var t = new Transform { go = this };
        components.Add(t);
        Host.roots.Add(this);
    }
    public GameObject(string name, params Type[] components) : this(name)
    {
        foreach (var type in components) AddComponent(type);
    }

    public Transform transform => (Transform)components[0];
    public GameObject gameObject => this;
    public int layer { get; set; }
    public bool activeSelf => m_active;
    // An asset (a GameObject put in an AssetBundle) is outside the scene, like a prefab.
    public bool activeInHierarchy => m_active && (transform.m_parent == null ? !m_asset : transform.m_parent.gameObject.activeInHierarchy);

    /// <summary>
    /// Deactivating sends no OnDisable here, unlike Unity, which calls OnDisable on enabled
    /// behaviours that leave the active hierarchy.
    /// </summary>
    public void SetActive(bool value)
    {
        if (m_active == value) return;
        m_active = value;
        if (value && activeInHierarchy)
            foreach (var b in GetComponentsInChildren<MonoBehaviour>())
                if (b.enabled) Host.Send(b, "OnEnable");
    }

    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public Component AddComponent(Type componentType)
    {
        if (componentType == typeof(Transform)) return transform;
        if (componentType == typeof(RectTransform)) return transform as RectTransform ?? ReplaceTransform();
        if (componentType.IsAbstract || !typeof(Component).IsAssignableFrom(componentType))
        {
            Debug.LogError($"Cannot add component of type {componentType.Name} to {name}");
            return null;
        }
        if (typeof(UI.Graphic).IsAssignableFrom(componentType) && transform is not RectTransform) ReplaceTransform();
        var c = (Component)Activator.CreateInstance(componentType, true);
        c.go = this;
        components.Add(c);
        if (c is MonoBehaviour b) { Host.behaviours.Add(b); Host.Awaken(b); }
        return c;
    }

    // A RectTransform takes the place of the plain Transform (same parent, children and local values;
    // the local x, y become anchoredPosition, so a new object starts at anchoredPosition 0).
    RectTransform ReplaceTransform()
    {
        var old = transform;
        var rt = new RectTransform { go = this, m_parent = old.m_parent, children = old.children, anchoredPosition = old.m_localPosition };
        if (old.m_parent != null) old.m_parent.children[old.m_parent.children.IndexOf(old)] = rt;
        foreach (var c in rt.children) c.m_parent = rt;
        components[0] = rt;
        rt.localRotation = old.localRotation;
        rt.localScale = old.localScale;
        rt.m_localPosition = old.m_localPosition;
        old.m_destroyed = true;
        return rt;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
    public T GetComponentInChildren<T>(bool includeInactive = false) => GetComponentsInChildren<T>(includeInactive).FirstOrDefault();

    // The object itself first, then depth first; inactive objects are skipped unless includeInactive.
    public T[] GetComponentsInChildren<T>(bool includeInactive = false)
    {
        var list = new List<T>();
        if (includeInactive || activeInHierarchy) Collect(this, includeInactive, list);
        return list.ToArray();
    }
    static void Collect<T>(GameObject g, bool includeInactive, List<T> list)
    {
        list.AddRange(g.components.OfType<T>());
        foreach (var c in g.transform.children)
            if (includeInactive || c.gameObject.m_active) Collect(c.gameObject, includeInactive, list);
    }

    // The first active object with that name, searching every root depth first.
    public static GameObject Find(string name) =>
        Host.roots.ToArray().SelectMany(r => r.GetComponentsInChildren<Transform>()).Select(t => t.gameObject).FirstOrDefault(g => g.name == name);

    internal override void DestroyNow()
    {
        if (m_destroyed) return;
        foreach (var c in transform.children.ToArray()) c.gameObject.DestroyNow();
        foreach (var c in components.ToArray())
        {
            // Only OnDestroy is sent; Unity first sends OnDisable to each enabled behaviour on an
            // active object, then OnDestroy.
            if (c is MonoBehaviour { awoken: true } b) Host.Send(b, "OnDestroy");
            c.m_destroyed = true;
            if (c is MonoBehaviour mb) Host.behaviours.Remove(mb);
        }
        m_destroyed = true;
        Host.dontDestroy.Remove(this);
        if (transform.m_parent != null) transform.m_parent.children.Remove(transform);
        else Host.roots.Remove(this);
    }
}

public class Component : Object
{
    internal GameObject go;
    public GameObject gameObject => go;
    public Transform transform => go.transform;
    public override string name { get => go.name; set => go.name = value; }
    public T GetComponent<T>() => go.GetComponent<T>();
    public T GetComponentInChildren<T>(bool includeInactive = false) => go.GetComponentInChildren<T>(includeInactive);
    public T[] GetComponentsInChildren<T>(bool includeInactive = false) => go.GetComponentsInChildren<T>(includeInactive);

    internal override void DestroyNow()
    {
        if (m_destroyed) return;
        if (this is Transform) { Debug.LogError("Can't destroy Transform component; destroy the GameObject instead."); return; }
        // As with GameObjects, no OnDisable comes before OnDestroy here, unlike Unity.
        if (this is MonoBehaviour { awoken: true } b) Host.Send(b, "OnDestroy");
        m_destroyed = true;
        go.components.Remove(this);
        if (this is MonoBehaviour mb) Host.behaviours.Remove(mb);
    }
}

public class Behaviour : Component
{
    bool m_enabled = true;
    public bool enabled
    {
        get => m_enabled;
        set
        {
            if (m_enabled == value) return;
            // Setting enabled to false sends no OnDisable here, unlike Unity.
            m_enabled = value;
            if (value && this is MonoBehaviour b && gameObject.activeInHierarchy) Host.Send(b, "OnEnable");
        }
    }
    public bool isActiveAndEnabled => m_enabled && gameObject.activeInHierarchy;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
            return null;
        }
        var c = new Coroutine { owner = this };
        c.stack.Push(routine);
        Host.coroutines.Add(c);
        c.Step();
        return c;
    }

    public void StopCoroutine(Coroutine routine)
    {
        if (routine == null) return;
        routine.done = true;
        Host.coroutines.Remove(routine);
    }
}

public class ScriptableObject : Object
{
    public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    /// <summary>
    /// The instance is only constructed; Unity's CreateInstance also calls Awake and OnEnable on
    /// the new ScriptableObject.
    /// </summary>
    public static ScriptableObject CreateInstance(Type type) => (ScriptableObject)Activator.CreateInstance(type, true);
}

public class YieldInstruction { }

public sealed class WaitForSeconds : YieldInstruction
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public sealed class Coroutine : YieldInstruction
{
    internal MonoBehaviour owner;
    internal readonly Stack<IEnumerator> stack = new();
    internal bool done;
    internal int yieldFrame;
    internal double resumeAt;
    internal Coroutine waitFor;

    // Whether the coroutine may go on in this frame's coroutine pass.
    internal bool Ready => waitFor != null ? waitFor.done : Host.frameCount > yieldFrame && Time.now + 1e-6 >= resumeAt;

    // Runs the routine up to its next yield (null: next frame; WaitForSeconds: on the stand-in clock;
    // a nested IEnumerator runs inside; a Coroutine is waited for).
    internal void Step()
    {
        waitFor = null;
        while (!done)
        {
            bool moved = false;
            try { moved = stack.Peek().MoveNext(); }
            catch (Exception e) { Debug.LogException(e); done = true; }
            if (done) { Host.coroutines.Remove(this); return; }
            if (!moved)
            {
                stack.Pop();
                if (stack.Count == 0) { done = true; Host.coroutines.Remove(this); return; }
                continue;
            }
            object y = stack.Peek().Current;
            if (y is IEnumerator nested) { stack.Push(nested); continue; }
            yieldFrame = Host.frameCount;
            resumeAt = y is WaitForSeconds w ? Time.now + w.seconds : 0;
            waitFor = y as Coroutine;
            return;
        }
    }
}

[AttributeUsage(AttributeTargets.Field)]
public sealed class SerializeField : Attribute { }

[AttributeUsage(AttributeTargets.Field)]
public sealed class TooltipAttribute : Attribute
{
    public readonly string tooltip;
    public TooltipAttribute(string tooltip) => this.tooltip = tooltip;
}
