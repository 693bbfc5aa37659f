// Stand-in for the Unity engine: what src/ calls, on plain .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using static System.Reflection.BindingFlags;
using N = System.Numerics;

namespace UnityEngine;

public static class Engine // run by the host
{
    internal static readonly List<GameObject> scene = new();
    static readonly HashSet<MonoBehaviour> started = new();

    public static void RunFrame()
    {
        var behaviours = scene.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray();
        foreach (var behaviour in behaviours.Where(started.Add))
            Call(behaviour, "Start");
        foreach (var behaviour in behaviours)
            Call(behaviour, "Update");
    }

    public static void Reset() => scene.Clear();

    internal static void Call(MonoBehaviour behaviour, string methodName, string value = null)
    {
        for (var type = behaviour.GetType(); type != typeof(MonoBehaviour); type = type.BaseType)
            if (type.GetMethod(methodName, Instance | Public | NonPublic | DeclaredOnly) is { } method)
            {
                method.Invoke(behaviour, method.GetParameters().Length > 0 ? new[] { value } : null);
                return;
            }
    }
}

public class Object
{
    public virtual string name { get; set; }
    /// <summary>
    /// Unity also treats a destroyed object as false; here only null is false.
    /// </summary>
    public static implicit operator bool(Object o) => o != null;

    // Each WWW reads its bundle anew.
    public static Object Instantiate(Object original) => original;

    // The GameObject and its children leave the scene.
    public static void Destroy(Object obj)
    {
        ((GameObject)obj).transform.SetParent(null);
        // The objects are removed from the scene at once. Unity defers destruction until the end
        // of the frame.
        foreach (var t in ((GameObject)obj).GetComponentsInChildren<Transform>())
            Engine.scene.Remove(t.gameObject);
    }
}

public class Component : Object
{
    public GameObject gameObject;
    public Transform transform => gameObject.transform;
    public override string name { get => gameObject.name; set => gameObject.name = value; }
    public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
}

public class MonoBehaviour : Component
{
    /// <summary>
    /// The routine runs to its end at once, with every yield ignored. Unity resumes a coroutine
    /// across frames.
    /// </summary>
    public void StartCoroutine(IEnumerator routine) { while (routine.MoveNext()) { } }
}

public sealed class GameObject : Object
{
    internal readonly List<Component> components = new();
    public int layer;
    public readonly Transform transform;

    public GameObject(string name)
    {
        this.name = name;
        transform = AddComponent<Transform>();
        Engine.scene.Add(this);
    }

    public static GameObject Find(string name) => Engine.scene.FirstOrDefault(go => go.name == name);
    public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));
    public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();
    public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

    public T[] GetComponentsInChildren<T>() =>
        components.OfType<T>().Concat(transform.children.SelectMany(c => c.gameObject.GetComponentsInChildren<T>())).ToArray();

    /// <summary>
    /// A message that no behaviour handles does nothing here. Unity's default SendMessage logs an
    /// error when no receiver is found.
    /// </summary>
    public void SendMessage(string methodName, string value)
    {
        foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            Engine.Call(behaviour, methodName, value);
    }

    internal Component AddComponent(Type type)
    {
        var component = (Component)Activator.CreateInstance(type);
        component.gameObject = this;
        components.Add(component);
        if (component is MonoBehaviour behaviour)
            Engine.Call(behaviour, "Awake");
        return component;
    }
}

public class Transform : Component
{
    internal readonly List<Transform> children = new();
    public Vector3 localPosition;
    public Vector3 localScale = Vector3.one;
    public Quaternion localRotation = Quaternion.identity;
    public Transform parent { get; private set; }
    public int childCount => children.Count;
    public Transform GetChild(int index) => children[index];
    public Vector3 localEulerAngles { get => localRotation.eulerAngles; set => localRotation = Quaternion.Euler(value); }

    public Quaternion rotation
    {
        get => parent == null ? localRotation : parent.rotation * localRotation;
        set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
    }

    public void SetParent(Transform newParent)
    {
        parent?.children.Remove(this);
        (parent = newParent)?.children.Add(this);
    }
}

public class Camera : Component
{
    public float depth;
    public Rect rect = new(0, 0, 1, 1);
    public Color backgroundColor;
}

public class Mesh : Object
{
    internal string[] blendShapeNames;
    public int blendShapeCount => blendShapeNames.Length;
    public string GetBlendShapeName(int shapeIndex) => blendShapeNames[shapeIndex];
}

public class SkinnedMeshRenderer : Component
{
    float[] weights;
    Mesh mesh;
    public Mesh sharedMesh { get => mesh; set => (mesh, weights) = (value, new float[value.blendShapeCount]); }
    public float GetBlendShapeWeight(int index) => weights[index];
    public void SetBlendShapeWeight(int index, float value) => weights[index] = value;
}

public class WWW
{
    public string error;
    public AssetBundle assetBundle;

    public WWW(string url)
    {
        try { assetBundle = new AssetBundle(File.ReadAllLines(url.Substring("file://".Length))); }
        catch (Exception e) { error = e.Message; }
    }
}

public class AssetBundle // in the README's format
{
    readonly List<GameObject> roots = new();
    public Object[] LoadAllAssets() => roots.ToArray();
    /// <summary>
    /// Does nothing in this stub. Unity frees the bundle and, when the argument is true, the
    /// objects loaded from it.
    /// </summary>
    public void Unload(bool unloadAllLoadedObjects) { }

    internal AssetBundle(string[] lines)
    {
        var path = new GameObject[lines.Length];
        foreach (var line in lines)
        {
            var (depth, words) = (line.Length - line.TrimStart().Length, line.Split(' ', StringSplitOptions.RemoveEmptyEntries));
            var go = path[depth] = new GameObject(words[0]);
            if (depth == 0)
                roots.Add(go);
            else
                go.transform.SetParent(path[depth - 2].transform);
            if (words.Length < 2)
                continue;
            if (words[1] == "SkinnedMeshRenderer")
                go.AddComponent<SkinnedMeshRenderer>().sharedMesh = new Mesh { blendShapeNames = words[2..] };
            else
            {
                var field = Type.GetType(words[1] + ", Assembly-CSharp").GetField(words[2]);
                field.SetValue(go.AddComponent(field.DeclaringType), Enum.Parse(field.FieldType, words[3]));
            }
        }
    }
}

public struct Vector2
{
    public float x, y;
    public Vector2(float x, float y) => (this.x, this.y) = (x, y);
    public static Vector2 operator +(Vector2 a, Vector2 b) => new(a.x + b.x, a.y + b.y);
    public static Vector2 operator *(Vector2 a, float d) => new(a.x * d, a.y * d);
    public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
    public static implicit operator Vector2(Vector3 v) => new(v.x, v.y);
}

public struct Vector3
{
    public float x, y, z;
    public Vector3(float x, float y, float z) => (this.x, this.y, this.z) = (x, y, z);
    internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
    public static Vector3 zero => new(0, 0, 0);
    public static Vector3 one => new(1, 1, 1);
    public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
    public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
    public override string ToString() => FormattableString.Invariant($"({x:F1}, {y:F1}, {z:F1})");
}

public struct Quaternion
{
    N.Quaternion q;
    Quaternion(N.Quaternion q) => this.q = q;
    public static Quaternion identity => new(N.Quaternion.Identity);
    public static Quaternion Inverse(Quaternion a) => new(N.Quaternion.Inverse(a.q));
    public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.q * b.q);
    public static Vector3 operator *(Quaternion a, Vector3 v) => new(N.Vector3.Transform(new(v.x, v.y, v.z), a.q));
    public static Quaternion Euler(Vector3 euler) => Euler(euler.x, euler.y, euler.z);

    public static Quaternion Euler(float x, float y, float z) =>
        new(N.Quaternion.CreateFromYawPitchRoll(y * MathF.PI / 180, x * MathF.PI / 180, z * MathF.PI / 180));

    // Off the matrix Ry * Rx * Rz, as Euler turns z, x, then y.
    public Vector3 eulerAngles
    {
        get
        {
            var (x, y, z, w) = (q.X, q.Y, q.Z, q.W);
            return new(Degrees(MathF.Asin(Math.Clamp(2 * (w * x - y * z), -1, 1))),
                Degrees(MathF.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Degrees(MathF.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
        }
    }

    static float Degrees(float radians) => (radians * 180 / MathF.PI % 360 + 360) % 360;
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) => (this.x, this.y, this.width, this.height) = (x, y, width, height);
    public Vector2 position { set => (x, y) = (value.x, value.y); }
    public Vector2 size { set => (width, height) = (value.x, value.y); }
}

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b) => (this.r, this.g, this.b, a) = (r, g, b, 1);
}

public static class Mathf
{
    public static float Lerp(float a, float b, float t) => a + (b - a) * t;
}

public static class Debug
{
    public static void Log(object message) => Console.WriteLine(message);
    public static void LogError(object message) => Console.Error.WriteLine(message);
}

public static class JsonUtility
{
    public static T FromJson<T>(string json) => JsonSerializer.Deserialize<T>(json, new JsonSerializerOptions { IncludeFields = true });
}

public enum RuntimePlatform { Android, LinuxPlayer }

public static class Application
{
    public static RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
    public static string persistentDataPath => Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "/unity3d";
}

public struct LayerMask
{
    public static int NameToLayer(string layerName) =>
        Array.IndexOf(File.ReadAllLines(AppContext.BaseDirectory + "ProjectSettings/TagManager.asset"), layerName);
}

// Unity's Java bridge: fields in memory.
public class AndroidJavaObject
{
    readonly Dictionary<string, object> fields = new();
    /// <summary>
    /// The class name is ignored. No Java object exists here, only a field dictionary.
    /// </summary>
    public AndroidJavaObject(string className) { }
    public void Set<T>(string fieldName, T val) => fields[fieldName] = val;
    public T Get<T>(string fieldName) => (T)fields.GetValueOrDefault(fieldName);
}

public class AndroidJavaClass : AndroidJavaObject
{
    static readonly AndroidJavaObject statics = new(null);
    public AndroidJavaClass(string className) : base(className) { }
    public T GetStatic<T>(string fieldName) => statics.Get<T>(fieldName);
    public void SetStatic<T>(string fieldName, T val) => statics.Set(fieldName, val);
}
