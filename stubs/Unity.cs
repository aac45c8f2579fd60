// Stand-in for the Unity engine: plain objects, components and transforms, enough for the
// plug-in and the game's stand-in to run outside the engine. Nothing is rendered or simulated.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool m_destroyed;

        public virtual string name { get; set; } = "";

        // A destroyed object compares equal to null, as the engine's own objects do.
        private static bool Alive(Object? o) => o is not null && !o.m_destroyed;
        public static bool operator ==(Object? a, Object? b) => Alive(a) || Alive(b) ? ReferenceEquals(a, b) : true;
        public static bool operator !=(Object? a, Object? b) => !(a == b);
        public override bool Equals(object? other) => base.Equals(other);
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Destruction takes effect at once here, unlike Unity, where the object is removed at the
        /// end of the frame.
        /// </summary>
        public static void Destroy(Object obj)
        {
            obj.m_destroyed = true;
            if (obj is GameObject gameObject)
            {
                gameObject.m_components.ForEach(c => c.m_destroyed = true);
                foreach (Transform child in gameObject.transform.m_children)
                {
                    Destroy(child.gameObject);
                }
            }
            else if (obj is Component component)
            {
                component.gameObject.m_components.Remove(component);
            }
        }

        // Copies the object with its children and components; the copies wake as added ones do.
        public static GameObject Instantiate(GameObject original)
        {
            // The copy keeps the original's name, unlike Unity, which adds (Clone) to it.
            var copy = new GameObject(original.name) { activeSelf = original.activeSelf };
            copy.transform.position = original.transform.position;
            foreach (Component component in original.m_components)
            {
                if (component is not Transform)
                {
                    copy.Attach((Component)component.MemberwiseClone());
                }
            }
            foreach (Transform child in original.transform.m_children)
            {
                Instantiate(child.gameObject).transform.SetParent(copy.transform);
            }
            return copy;
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> m_components = new();

        public GameObject(string name = "GameObject")
        {
            this.name = name;
            transform = Attach(new Transform());
        }

        public Transform transform { get; }

        public bool activeSelf { get; internal set; } = true;

        // Components added to an inactive object wake when it is activated, as in the engine.
        public void SetActive(bool value)
        {
            // Only this object's own components wake, and children and parents are not considered,
            // unlike Unity, which wakes components by their activity in the hierarchy.
            activeSelf = value;
            if (value)
            {
                foreach (Component component in m_components.ToArray())
                {
                    component.Wake();
                }
            }
        }

        public T AddComponent<T>() where T : Component, new() => Attach(new T());

        internal T Attach<T>(T component) where T : Component
        {
            component.gameObject = this;
            component.m_awake = false;
            m_components.Add(component);
            if (activeSelf)
            {
                component.Wake();
            }
            return component;
        }

        public T GetComponent<T>() => (T)(object)m_components.Find(c => c is T);

        public T GetComponentInChildren<T>()
        {
            T found = GetComponent<T>();
            for (int i = 0; found == null && i < transform.childCount; i++)
            {
                found = transform.GetChild(i).gameObject.GetComponentInChildren<T>();
            }
            return found;
        }
    }

    public class Component : Object
    {
        internal bool m_awake;

        public GameObject gameObject { get; internal set; }

        public Transform transform => gameObject.transform;

        public override string name { get => gameObject.name; set => gameObject.name = value; }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        internal void Wake()
        {
            if (m_awake)
            {
                return;
            }
            m_awake = true;
            GetType().GetMethod("Awake", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)?.Invoke(this, null);
        }
    }

    public class MonoBehaviour : Component
    {
    }

    public class Transform : Component
    {
        internal readonly List<Transform> m_children = new();
        private Transform? m_parent;

        public Vector3 position { get; set; }

        public int childCount => m_children.Count;

        public Transform GetChild(int index) => m_children[index];

        /// <summary>
        /// Only a direct child with exactly that name is found, unlike Unity, which also follows a
        /// path written with '/'.
        /// </summary>
        public Transform Find(string name) => m_children.Find(c => c.name == name);

        /// <summary>
        /// Returns Component[] rather than T[], unlike Unity's GetComponents.
        /// </summary>
        public Component[] GetComponents<T>() where T : Component => gameObject.m_components.FindAll(c => c is T).ToArray();

        public void SetParent(Transform parent)
        {
            m_parent?.m_children.Remove(this);
            m_parent = parent;
            parent.m_children.Add(this);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static float Distance(Vector3 a, Vector3 b)
        {
            float dx = a.x - b.x, dy = a.y - b.y, dz = a.z - b.z;
            return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
        }
    }

    public static class Mathf
    {
        public static int Min(int a, int b) => Math.Min(a, b);

        public static float Clamp(float value, float min, float max) => Math.Clamp(value, min, max);
    }

    public struct Color
    {
        public float r, g, b, a;

        public static Color white => new() { r = 1f, g = 1f, b = 1f, a = 1f };
    }

    public class Sprite : Object
    {
    }

    public class ParticleSystemForceField : Component
    {
        public float startRange;
        public float endRange;
    }
}

namespace UnityEngine.UI
{
    public class Image : Component
    {
        public Sprite sprite;
        public Color color;
    }
}

namespace TMPro
{
    public class TMP_Text : UnityEngine.Component
    {
        public string text = "";
        public UnityEngine.Color color;
    }
}
