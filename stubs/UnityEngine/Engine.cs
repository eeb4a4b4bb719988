// Stand-in for the Unity engine: the object model, coroutines, and Engine.Frame, which runs one frame.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine;

public class Object
{
    public string name;
    internal bool destroyed;

    public static implicit operator bool(Object o) => o != null && !o.destroyed;
    /// <summary>
    /// Only a GameObject can be destroyed in this stub: a component fails the cast and throws,
    /// unlike Unity, which removes just that component.
    /// </summary>
    public static void Destroy(Object o) => Engine.toDestroy.Add((GameObject)o);
    public static void DontDestroyOnLoad(Object o) => ((GameObject)o).kept = true;

    // A prefab is an asset: outside the scene, its frames and its unloading.
    public static T Prefab<T>(T prefab) where T : Component
    {
        SceneManager.roots.Remove(prefab.gameObject);
        return prefab;
    }

    public static T Instantiate<T>(T original, Transform parent = null) where T : Component
    {
        var map = new Dictionary<Object, Object>();
        var copy = original.gameObject.Copy(map, parent);
        foreach (var c in map.Values.OfType<Component>())
            foreach (var f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                if (f.GetValue(c) is Object v && map.TryGetValue(v, out var n)) f.SetValue(c, n);
        copy.Activate();
        return (T)map[original];
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new();
    internal bool kept;
    public Transform transform { get; }
    public bool activeSelf { get; private set; } = true;
    public bool activeInHierarchy => activeSelf && (!transform.parent || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        components.Add(transform = new Transform { gameObject = this });
        SceneManager.roots.Add(this);
    }

    /// <summary>
    /// Awake and OnEnable are not called here, unlike Unity, which calls them at once when the
    /// object is active.
    /// </summary>
    public T AddComponent<T>() where T : Component, new()
    {
        var c = new T { gameObject = this };
        components.Add(c);
        return c;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T[] GetComponents<T>() => components.OfType<T>().ToArray();

    /// <summary>
    /// Deactivating calls no OnDisable in this stub, unlike Unity.
    /// </summary>
    public void SetActive(bool value)
    {
        if (activeSelf == value) return;
        activeSelf = value;
        if (value) Activate();
    }

    internal void Activate()
    {
        if (!activeInHierarchy) return;
        foreach (var b in components.OfType<MonoBehaviour>().ToArray())
        {
            if (!b.awoken) { b.awoken = true; b.Call("Awake"); }
            if (b.enabled) b.Call("OnEnable");
        }
        foreach (Transform child in transform) child.gameObject.Activate();
    }

    internal GameObject Copy(Dictionary<Object, Object> map, Transform parent)
    {
        var copy = new GameObject(name) { activeSelf = activeSelf };
        copy.transform.SetParent(parent);
        map[this] = copy;
        map[transform] = copy.transform;
        foreach (var c in components.Where(c => c != transform))
        {
            var n = c.Clone();
            n.gameObject = copy;
            copy.components.Add(n);
            map[c] = n;
        }
        foreach (Transform child in transform) child.gameObject.Copy(map, copy.transform);
        return copy;
    }

    /// <summary>
    /// No OnDestroy is called, unlike Unity.
    /// </summary>
    internal void Kill()
    {
        destroyed = true;
        components.ForEach(c => c.destroyed = true);
        foreach (Transform child in transform) child.gameObject.Kill();
        if (transform.parent) transform.parent.children.Remove(transform);
        SceneManager.roots.Remove(this);
    }

    internal IEnumerable<MonoBehaviour> Behaviours() => activeSelf
        ? components.OfType<MonoBehaviour>().Where(b => b.enabled).Concat(transform.children.SelectMany(t => t.gameObject.Behaviours()))
        : new MonoBehaviour[0];
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
    internal Component Clone() => (Component)MemberwiseClone();
}

public class Behaviour : Component
{
    public bool enabled = true;
}

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;

    public Coroutine StartCoroutine(IEnumerator routine)
    {
        var c = new Coroutine(this, routine);
        Engine.coroutines.Add(c);
        c.Step();
        return c;
    }

    // Unity calls its messages by name; an exception is logged and the frames go on.
    internal void Call(string method)
    {
        try { GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(this, null); }
        catch (TargetInvocationException e) { Debug.Log(e.InnerException); }
    }
}

// Waits a frame on null, else for the routine or operation it was given.
public class Coroutine(MonoBehaviour owner, IEnumerator routine)
{
    object wait;
    internal bool done;

    internal void Step()
    {
        try
        {
            // Only destroying the owner stops a routine here; Unity also stops it when the owner's
            // object is deactivated.
            while (owner)
            {
                if (wait is Coroutine c && !c.done || wait is AsyncOperation o && !o.isDone) return;
                if (!routine.MoveNext()) break;
                // Any yielded value other than null, a coroutine, an enumerator or an
                // AsyncOperation is stepped past in the same frame, so WaitForSeconds does not
                // wait here as it does in Unity.
                if ((wait = routine.Current is IEnumerator n ? owner.StartCoroutine(n) : routine.Current) == null) return;
            }
        }
        catch (Exception e) { Debug.Log(e); }
        done = true;
    }
}

public class AsyncOperation
{
    public bool isDone { get; internal set; }
}

// Yaw and pitch only
public class Transform : Component, IEnumerable
{
    internal readonly List<Transform> children = new();
    public Transform parent { get; private set; }
    /// <summary>
    /// position is stored per object and does not follow the parent, unlike Unity, where moving a
    /// parent moves its children.
    /// </summary>
    public Vector3 position, localEulerAngles;
    public int childCount => children.Count;
    Vector3 eulerAngles => parent ? parent.eulerAngles + localEulerAngles : localEulerAngles;

    public Vector3 forward
    {
        get
        {
            var a = eulerAngles * Mathf.Deg2Rad;
            return new((float)(Math.Sin(a.y) * Math.Cos(a.x)), (float)-Math.Sin(a.x), (float)(Math.Cos(a.y) * Math.Cos(a.x)));
        }
        set => localEulerAngles = new Vector3((float)-Math.Asin(value.y), (float)Math.Atan2(value.x, value.z)) * (1 / Mathf.Deg2Rad);
    }

    public Vector3 right => new((float)Math.Cos(eulerAngles.y * Mathf.Deg2Rad), 0, (float)-Math.Sin(eulerAngles.y * Mathf.Deg2Rad));
    public Transform GetChild(int index) => children[index];
    public IEnumerator GetEnumerator() => children.ToList().GetEnumerator();
    public void Rotate(Vector3 axis, float angle) => localEulerAngles += axis * angle;

    public void SetParent(Transform p)
    {
        if (parent) parent.children.Remove(this); else SceneManager.roots.Remove(gameObject);
        parent = p;
        if (p) p.children.Add(this); else SceneManager.roots.Add(gameObject);
    }
}

public static class Engine
{
    internal static readonly List<Coroutine> coroutines = new();
    internal static readonly List<GameObject> toDestroy = new();
    static readonly Stopwatch clock = new();

    public static void Frame()
    {
        Time.deltaTime = (float)clock.Elapsed.TotalSeconds;
        clock.Restart();
        SceneManager.LoadPending();
        var live = SceneManager.roots.ToArray().SelectMany(g => g.Behaviours()).ToArray();
        foreach (var b in live.Where(b => !b.started)) { b.started = true; b.Call("Start"); }
        foreach (var b in live.Where(b => b)) b.Call("Update");
        foreach (var c in coroutines.ToArray()) c.Step();
        coroutines.RemoveAll(c => c.done);
        toDestroy.ForEach(g => g.Kill());
        toDestroy.Clear();
    }
}
