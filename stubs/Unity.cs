// Stand-in for the host engine Unity, its UI and TextMeshPro: objects in memory, nothing rendered.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public virtual string name { get; set; }

        /// <summary>
        /// Clones by shallow member copy, calls no Awake on the copies and keeps the source's name;
        /// Unity runs Awake on instantiated objects and appends (Clone) to the name.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent) where T : Component
        {
            GameObject source = original.gameObject;
            return (T)Copy(source, parent).components[source.components.IndexOf(original)];
        }

        private static GameObject Copy(GameObject source, Transform parent)
        {
            GameObject copy = new GameObject(source.name);
            copy.components.Clear();
            foreach (Component component in source.components)
            {
                Component clone = (Component)component.MemberwiseClone();
                clone.gameObject = copy;
                copy.components.Add(clone);
            }
            copy.transform.children = new();
            copy.transform.parent = parent;
            foreach (Transform child in source.transform.children)
            {
                Copy(child.gameObject, copy.transform);
            }
            return copy;
        }

        /// <summary>
        /// Only a component can be passed here, while Unity's DestroyImmediate also takes a whole
        /// GameObject.
        /// </summary>
        public static void DestroyImmediate(Object obj) => ((Component)obj).gameObject.components.Remove((Component)obj);
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new();

        public GameObject(string name, params Type[] components)
        {
            this.name = name;
            Add(components.Contains(typeof(RectTransform)) ? new RectTransform() : new Transform());
            foreach (Type type in components.Where(type => type != typeof(RectTransform)))
            {
                Add((Component)Activator.CreateInstance(type));
            }
        }

        public Transform transform => (Transform)components[0];
        public bool activeSelf { get; private set; } = true;

        public void SetActive(bool value) => activeSelf = value;

        public T AddComponent<T>() where T : Component, new() => (T)Add(new T());

        private Component Add(Component component)
        {
            component.gameObject = this;
            components.Add(component);
            Call(component, "Awake");
            return component;
        }

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public void SendMessage(string methodName)
        {
            foreach (Component component in components.ToArray())
            {
                Call(component, methodName);
            }
        }

        private static void Call(Component component, string methodName)
        {
            component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public
                | BindingFlags.NonPublic)?.Invoke(component, null);
        }

        internal IEnumerable<GameObject> WithChildren() =>
            new[] { this }.Concat(transform.children.SelectMany(child => child.gameObject.WithChildren()));
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        /// <summary>
        /// includeInactive is ignored and inactive objects are always searched, while Unity skips
        /// them when it is false.
        /// </summary>
        public T[] GetComponentsInChildren<T>(bool includeInactive) =>
            gameObject.WithChildren().SelectMany(child => child.components.OfType<T>()).ToArray();

        public T GetComponentInChildren<T>(bool includeInactive) =>
            GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
    }

    public class MonoBehaviour : Component { }

    public class Transform : Component
    {
        private Transform parentTransform;
        internal List<Transform> children = new();
        public Vector3 position;
        /// <summary>
        /// A fixed vector that does not follow rotation, unlike Unity, which derives forward from
        /// the rotation.
        /// </summary>
        public Vector3 forward = new Vector3(0f, 0f, 1f);

        public Transform parent
        {
            get => parentTransform;
            set
            {
                parentTransform?.children.Remove(this);
                parentTransform = value;
                value?.children.Add(this);
            }
        }
    }

    public class RectTransform : Transform
    {
        public Vector2 anchorMin, anchorMax, pivot, anchoredPosition;
    }

    public struct Vector2(float x, float y)
    {
        public float x = x, y = y;
    }

    public struct Vector3(float x, float y, float z)
    {
        public float x = x, y = y, z = z;
        public static readonly Vector3 up = new Vector3(0f, 1f, 0f);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);

        public static float Distance(Vector3 a, Vector3 b) =>
            new System.Numerics.Vector3(a.x - b.x, a.y - b.y, a.z - b.z).Length();
    }

    public struct Quaternion
    {
        public static readonly Quaternion identity;
    }

    public static class Time
    {
        public static float unscaledTime;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
    }

    public static class Mathf
    {
        public static int Max(int a, int b) => Math.Max(a, b);
        public static int Min(int a, int b) => Math.Min(a, b);
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public class UnityEvent
    {
        private UnityAction listeners;

        public void AddListener(UnityAction call) => listeners += call;
        public void Invoke() => listeners?.Invoke();
    }
}

namespace UnityEngine.UI
{
    public class Button : MonoBehaviour
    {
        public class ButtonClickedEvent : Events.UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text;
    }
}
