// Stand-in for the Unity engine, not Unity itself: scene objects, components and transforms on plain .NET.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; }

        internal Object Clone() => (Object)MemberwiseClone();

        // False when null or destroyed, as in Unity.
        public static implicit operator bool(Object o)
        {
            return !ReferenceEquals(o, null) && !o.destroyed;
        }

        /// <summary>
        /// Deep copy of a GameObject with its children and components; references inside the copied
        /// hierarchy point at the copies. The copy joins the scene and its MonoBehaviours get Awake.
        /// </summary>
        public static Object Instantiate(Object original)
        {
            var copies = new Dictionary<Object, Object>();
            var copy = ((GameObject)original).Copy(copies);
            copy.name = original.name + "(Clone)";
            foreach (var component in copies.Values.OfType<Component>())
            {
                for (var type = component.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        var value = field.GetValue(component);
                        if (value is Object o && copies.TryGetValue(o, out var mapped))
                            field.SetValue(component, mapped);
                        else if (value is Array array)
                            field.SetValue(component, array.Clone());
                    }
                }
            }
            copy.EnterScene();
            return copy;
        }

        /// <summary>The GameObject and its children leave the scene and count as destroyed.</summary>
        public static void Destroy(Object obj)
        {
            var go = (GameObject)obj;
            go.transform.SetParent(null);
            foreach (var t in go.GetComponentsInChildren<Transform>())
            {
                t.gameObject.destroyed = true;
                Engine.scene.Remove(t.gameObject);
                foreach (var c in t.gameObject.components)
                    c.destroyed = true;
            }
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();
    }

    public class MonoBehaviour : Component
    {
        internal bool started;

        // WWW reads its file when it is made, so a coroutine runs to its end at once.
        public void StartCoroutine(IEnumerator routine)
        {
            while (routine.MoveNext())
            {
            }
        }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        internal bool inScene;

        public int layer;

        public Transform transform { get; }

        public GameObject(string name) : this(name, true)
        {
        }

        // Objects of an asset bundle are made outside the scene.
        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            transform = new Transform { gameObject = this };
            components.Add(transform);
            if (inScene)
                EnterScene();
        }

        public static GameObject Find(string name)
        {
            return Engine.scene.FirstOrDefault(go => go.name == name);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            if (inScene && component is MonoBehaviour behaviour)
                Engine.Call(behaviour, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentsInChildren<T>().FirstOrDefault();

        /// <summary>This object's components first, then its children's, depth first.</summary>
        public T[] GetComponentsInChildren<T>()
        {
            var found = new List<T>(components.OfType<T>());
            foreach (var child in transform.children)
                found.AddRange(child.gameObject.GetComponentsInChildren<T>());
            return found.ToArray();
        }

        /// <summary>
        /// Calls the method of that name, public or private, on each MonoBehaviour of this object, with
        /// the value, or with no argument where the method takes none.
        /// </summary>
        public void SendMessage(string methodName, string value)
        {
            var received = false;
            foreach (var behaviour in components.OfType<MonoBehaviour>().ToArray())
            {
                received |= Engine.Call(behaviour, methodName, value);
            }
            if (!received)
                Debug.LogError("SendMessage " + methodName + " has no receiver!");
        }

        internal GameObject Copy(Dictionary<Object, Object> copies)
        {
            var copy = new GameObject(name, false) { layer = layer };
            copies[this] = copy;
            copies[transform] = copy.transform;
            copy.transform.localPosition = transform.localPosition;
            copy.transform.localRotation = transform.localRotation;
            copy.transform.localScale = transform.localScale;
            foreach (var component in components.Where(c => c != transform))
            {
                var clone = (Component)component.Clone();
                clone.gameObject = copy;
                copy.components.Add(clone);
                copies[component] = clone;
            }
            foreach (var child in transform.children)
                child.gameObject.Copy(copies).transform.SetParent(copy.transform);
            return copy;
        }

        // This object and its children join the scene; then their MonoBehaviours get Awake.
        internal void EnterScene()
        {
            var objects = GetComponentsInChildren<Transform>().Select(t => t.gameObject).ToArray();
            foreach (var go in objects)
            {
                go.inScene = true;
                Engine.scene.Add(go);
            }
            foreach (var behaviour in objects.SelectMany(go => go.components.OfType<MonoBehaviour>()).ToArray())
                Engine.Call(behaviour, "Awake");
        }
    }

    public class Transform : Component
    {
        internal readonly List<Transform> children = new List<Transform>();

        public Vector3 localPosition;

        public Vector3 localScale = Vector3.one;

        public Quaternion localRotation = Quaternion.identity;

        public Transform parent { get; private set; }

        public int childCount => children.Count;

        public Transform GetChild(int index) => children[index];

        // Local values are kept, so the object moves with its new parent.
        public void SetParent(Transform newParent)
        {
            parent?.children.Remove(this);
            parent = newParent;
            newParent?.children.Add(this);
        }

        public Vector3 localEulerAngles
        {
            get => localRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }

        /// <summary>World rotation: the parents' rotations times the local one.</summary>
        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }
    }
}
