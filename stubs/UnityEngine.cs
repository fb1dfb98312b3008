// Stand-in for the Unity engine, which cannot run here: a plain replacement written for this project
// with only the members the game's scripts call, plus Engine, through which the start loads a scene,
// hands in touches and key presses and runs frames. Rotations are carried but never applied.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine;

[AttributeUsage(AttributeTargets.Field)]
public class SerializeField : Attribute { }

public class Object
{
    internal bool destroyed;
    public string name;

    // As in Unity, a destroyed object compares equal to null.
    public static bool operator ==(Object a, Object b) => IsNull(a) ? IsNull(b) : !IsNull(b) && ReferenceEquals(a, b);
    public static bool operator !=(Object a, Object b) => !(a == b);
    public override bool Equals(object other) => base.Equals(other);
    public override int GetHashCode() => base.GetHashCode();
    private static bool IsNull(Object o) => ReferenceEquals(o, null) || o.destroyed;

    public static T FindObjectOfType<T>() where T : Object => Engine.ActiveComponents().OfType<T>().FirstOrDefault();

    /// <summary>
    /// Does nothing here, unlike Unity, where the object survives scene loads; Engine.Load destroys
    /// every object, these included.
    /// </summary>
    public static void DontDestroyOnLoad(Object target) { }

    public static void Destroy(Object target)
    {
        // Takes effect at once, unlike Unity, which destroys at the end of the frame; a destroyed
        // component is only flagged and is not removed from its object.
        target.destroyed = true;
        if (target is GameObject go)
        {
            go.transform.SetParent(null);
            Engine.objects.Remove(go);
            go.components.ForEach(c => c.destroyed = true);
            go.transform.children.ToList().ForEach(t => Destroy(t.gameObject));
        }
    }

    /// <summary>
    /// Clones the object with its children and components; references inside the clone to parts
    /// of the original, also inside lists, are pointed at the copies. Only inactive prefabs are
    /// cloned here, so the clone wakes when it is activated.
    /// </summary>
    public static GameObject Instantiate(GameObject original)
    {
        var map = new Dictionary<object, object>();
        GameObject copy = Copy(original, map);
        foreach (Component c in map.Values.OfType<Component>().Where(c => !(c is Transform)))
        {
            for (Type t = c.GetType(); t != typeof(Object); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(c, Remap(f.GetValue(c), map));
                }
            }
        }
        return copy;
    }

    private static GameObject Copy(GameObject original, Dictionary<object, object> map)
    {
        var copy = new GameObject(original.name + "(Clone)") { tag = original.tag, activeSelf = original.activeSelf };
        map[original] = copy;
        map[original.transform] = copy.transform;
        copy.transform.localPosition = original.transform.localPosition;
        copy.transform.rotation = original.transform.rotation;
        foreach (Component c in original.components.Skip(1))
        {
            var clone = (Component)c.MemberwiseClone();
            copy.components.Add(clone);
            map[c] = clone;
        }
        foreach (Transform child in original.transform.children)
        {
            Copy(child.gameObject, map).transform.SetParent(copy.transform);
        }
        return copy;
    }

    private static object Remap(object value, Dictionary<object, object> map)
    {
        if (value is Object o)
        {
            return map.TryGetValue(o, out object copy) ? copy : o;
        }
        if (value is IList list && value.GetType().IsGenericType)
        {
            var copy = (IList)Activator.CreateInstance(value.GetType());
            foreach (object item in list)
            {
                copy.Add(Remap(item, map));
            }
            return copy;
        }
        return value;
    }
}

public class GameObject : Object
{
    internal readonly List<Component> components = new List<Component>();
    public string tag = "Untagged";
    public Transform transform { get; }
    public bool activeSelf { get; internal set; } = true;
    public bool activeInHierarchy => activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

    public GameObject(string name)
    {
        this.name = name;
        transform = new Transform { gameObject = this };
        components.Add(transform);
        Engine.objects.Add(this);
    }

    public static GameObject Find(string name) => Engine.objects.FirstOrDefault(g => g.name == name && g.activeInHierarchy);

    public T AddComponent<T>() where T : Component, new()
    {
        var component = new T { gameObject = this };
        components.Add(component);
        if (activeInHierarchy)
        {
            Engine.Wake(component);
        }
        return component;
    }

    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

    public void SetActive(bool value)
    {
        bool wasActive = activeInHierarchy;
        // Unlike Unity, deactivation neither calls OnDisable nor stops coroutines. A hidden
        // object's coroutines just pause, since Frame runs only active ones, and they go on when
        // it is shown again.
        activeSelf = value;
        if (!wasActive && activeInHierarchy)
        {
            Engine.WakeTree(this);
        }
    }
}

public class Component : Object
{
    public GameObject gameObject { get; internal set; }
    public Transform transform => gameObject.transform;
    public string tag => gameObject.tag;
    public T GetComponent<T>() => gameObject.GetComponent<T>();
}

/// <summary>Keeps its local position when its parent changes.</summary>
public class Transform : Component
{
    private Transform _parent;
    internal readonly List<Transform> children = new List<Transform>();
    public Vector3 localPosition;
    public Quaternion rotation = Quaternion.identity;

    public Transform parent => _parent;
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];

    public Vector3 position
    {
        get => _parent == null ? localPosition : _parent.position + localPosition;
        set => localPosition = _parent == null ? value : value - _parent.position;
    }

    /// <summary>
    /// Unlike Unity's SetParent(parent), which by default keeps the world position and adjusts the
    /// local one.
    /// </summary>
    public void SetParent(Transform parent)
    {
        _parent?.children.Remove(this);
        _parent = parent;
        parent?.children.Add(this);
    }
}

public class Behaviour : Component { }

public class MonoBehaviour : Behaviour
{
    internal bool awoken, started;
    internal List<Engine.Routine> routines = new List<Engine.Routine>();

    public void StartCoroutine(string methodName)
    {
        var routine = new Engine.Routine { name = methodName, body = (IEnumerator)Engine.Call(this, methodName) };
        routines.Add(routine);
        Engine.Advance(this, routine);
    }

    public void StopCoroutine(string methodName) => routines.RemoveAll(r => r.name == methodName);
}

public class WaitForSeconds
{
    internal readonly float seconds;
    public WaitForSeconds(float seconds) => this.seconds = seconds;
}

public class WaitForFixedUpdate { }

/// <summary>The stand-in's own driver: plays the engine's part for the start and the tests.</summary>
public static class Engine
{
    internal static readonly List<GameObject> objects = new List<GameObject>();
    private static bool _loading;
    private static int _frame;

    internal class Routine
    {
        public string name;
        public IEnumerator body;
        public float resumeAt;
        public int frame;
    }

    /// <summary>Drops the old scene, builds the new one asleep, then wakes it as Unity's loading does.</summary>
    public static void Load(Action build)
    {
        objects.ToList().ForEach(Object.Destroy);
        // Unity's Time.time does not restart on a scene load; here it goes back to 0, and the time
        // scale to 1.
        Time.time = 0;
        Time.timeScale = 1;
        _loading = true;
        build();
        _loading = false;
        objects.Where(g => g.transform.parent == null && g.activeSelf).ToList().ForEach(WakeTree);
    }

    public static void Touch(Vector2 screenPoint) => Input.touches = Input.touches.Append(new Touch { position = screenPoint, phase = TouchPhase.Began }).ToArray();

    public static void PressKey(KeyCode key) => Input.keysDown.Add(key);

    /// <summary>Start for new behaviours, Update for every active one, then the coroutines that may go on.</summary>
    public static void Frame(float seconds = 1f / 60)
    {
        _frame++;
        Time.deltaTime = seconds * Time.timeScale;
        Time.time += Time.deltaTime;
        List<MonoBehaviour> behaviours = ActiveComponents().OfType<MonoBehaviour>().ToList();
        foreach (MonoBehaviour b in behaviours.Where(b => !b.started))
        {
            b.started = true;
            Call(b, "Start");
        }
        foreach (MonoBehaviour b in behaviours.Where(IsActive))
        {
            Call(b, "Update");
        }
        foreach (MonoBehaviour b in ActiveComponents().OfType<MonoBehaviour>().ToList())
        {
            foreach (Routine r in b.routines.ToList().Where(r => b.routines.Contains(r) && IsReady(r)))
            {
                Advance(b, r);
            }
        }
        Input.touches = new Touch[0];
        Input.keysDown.Clear();
    }

    internal static IEnumerable<Component> ActiveComponents() => objects.Where(g => g.activeInHierarchy).SelectMany(g => g.components).ToList();

    private static bool IsActive(Component c) => c != null && c.gameObject.activeInHierarchy;

    private static bool IsReady(Routine r) => _frame > r.frame && r.body.Current switch
    {
        WaitForSeconds _ => Time.time >= r.resumeAt,
        WaitForFixedUpdate _ => Time.timeScale > 0,
        _ => true
    };

    internal static void Advance(MonoBehaviour owner, Routine r)
    {
        if (!r.body.MoveNext())
        {
            owner.routines.Remove(r);
            return;
        }
        r.frame = _frame;
        r.resumeAt = Time.time + (r.body.Current is WaitForSeconds wait ? wait.seconds : 0);
    }

    internal static object Call(object target, string method) =>
        target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            ?.Invoke(target, BindingFlags.DoNotWrapExceptions, null, null, null);

    internal static void Wake(Component c)
    {
        if (_loading || !(c is MonoBehaviour b) || !IsActive(b))
        {
            return;
        }
        if (!b.awoken)
        {
            b.awoken = true;
            Call(b, "Awake");
        }
        Call(b, "OnEnable");
    }

    internal static void WakeTree(GameObject go)
    {
        go.components.ToList().ForEach(Wake);
        go.transform.children.Where(t => t.gameObject.activeSelf).ToList().ForEach(t => WakeTree(t.gameObject));
    }
}

public static class Time
{
    public static float time { get; internal set; }
    public static float deltaTime { get; internal set; }
    public static float timeScale { get; set; } = 1;
}

public enum KeyCode { Escape }

public enum TouchPhase { Began }

public struct Touch
{
    public Vector2 position;
    public TouchPhase phase;
}

public static class Input
{
    internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
    public static Touch[] touches { get; internal set; } = new Touch[0];
    public static int touchCount => touches.Length;
    public static bool GetKeyDown(KeyCode key) => keysDown.Contains(key);
}

public class Camera : Behaviour
{
    public static Camera main => Engine.ActiveComponents().OfType<Camera>().FirstOrDefault(c => c.tag == "MainCamera");

    /// <summary>One screen unit is one world unit.</summary>
    public Vector3 ScreenToWorldPoint(Vector3 position) => position;
}

public class Collider2D : Behaviour { }

public class CircleCollider2D : Collider2D
{
    public float radius = 0.5f;
}

public struct RaycastHit2D
{
    public Collider2D collider;
}

public static class Physics2D
{
    /// <summary>Only the zero-direction ray the game casts: every active collider under the point.</summary>
    public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction) =>
        Engine.ActiveComponents().OfType<CircleCollider2D>()
            .Where(c => Vector3.Distance(c.transform.position, origin) <= c.radius)
            .Select(c => new RaycastHit2D { collider = c }).ToArray();
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) { this.x = x; this.y = y; }
    public static Vector2 zero => default;
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    public float magnitude => MathF.Sqrt(x * x + y * y + z * z);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
    public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
    public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new Vector2(v.x, v.y);
    public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;

    public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta)
    {
        float distance = Distance(current, target);
        return distance <= maxDistanceDelta ? target : current + (target - current) * (maxDistanceDelta / distance);
    }
}

public struct Quaternion
{
    public float x, y, z, w;
    public static Quaternion identity => new Quaternion { w = 1 };
}

public static class Mathf
{
    /// <summary>
    /// A fixed tolerance of 1e-5, unlike Unity, whose tolerance grows with the size of the values
    /// compared.
    /// </summary>
    public static bool Approximately(float a, float b) => Math.Abs(a - b) < 1e-5f;
}

public static class Random
{
    private static System.Random _random = new System.Random();
    /// <summary>
    /// A seed gives System.Random's sequence, not the one Unity gives for the same seed.
    /// </summary>
    public static void InitState(int seed) => _random = new System.Random(seed);
    public static float value => (float)_random.NextDouble();
    public static int Range(int min, int max) => _random.Next(min, max);
    /// <summary>
    /// The max is never returned, since NextDouble stays below 1; Unity's float Range can return
    /// it.
    /// </summary>
    public static float Range(float min, float max) => min + value * (max - min);
}

public static class Debug
{
    /// <summary>
    /// Writes to standard output, so logged lines such as sound names appear among the lines
    /// Program prints.
    /// </summary>
    public static void Log(object message) => Console.WriteLine(message);
}

/// <summary>A blank placeholder: there is no renderer here.</summary>
public class Texture : Object { }

public class Texture2D : Texture
{
    public Texture2D(int width, int height) { }
}
