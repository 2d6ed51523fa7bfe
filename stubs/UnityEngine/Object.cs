// Stands in for Unity's engine, which can't run here: objects, components and the transform
// hierarchy, with Instantiate and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {
    public class Object {
        public string name;
        internal bool m_destroyed;

        static bool Alive (Object o) {
            return (object)o != null && !o.m_destroyed;
        }

        /// <summary>
        /// A destroyed object compares equal to null.
        /// </summary>
        public static bool operator == (Object a, Object b) {
            return Alive(a) ? ReferenceEquals(a, b) : !Alive(b);
        }

        public static bool operator != (Object a, Object b) {
            return !(a == b);
        }

        /// <summary>
        /// Copies the hierarchy of the original's GameObject with each component's public fields;
        /// references into the copied hierarchy point at the copy.
        /// </summary>
        public static Object Instantiate (Object original, Vector3 position, Quaternion rotation) {
            var map = new Dictionary<Object, Object>();
            var source = original as GameObject ?? ((Component)original).gameObject;
            var copy = Clone(source, map);
            copy.name = source.name + "(Clone)";
            foreach (var pair in map) {
                if (pair.Key is Component && !(pair.Key is Transform)) {
                    CopyFields(pair.Key, pair.Value, map);
                }
            }
            copy.transform.position = position;
            copy.transform.rotation = rotation;
            Engine.Created(copy);
            return map[original];
        }

        static GameObject Clone (GameObject source, Dictionary<Object, Object> map) {
            var copy = new GameObject(source.name);
            map[source] = copy;
            map[source.transform] = copy.transform;
            copy.transform.m_localPosition = source.transform.m_localPosition;
            copy.transform.m_localRotation = source.transform.m_localRotation;
            foreach (var component in source.m_components.Skip(1)) {
                map[component] = copy.AddComponent(component.GetType());
            }
            foreach (var child in source.transform.m_children) {
                var childCopy = Clone(child.gameObject, map).transform;
                childCopy.m_parent = copy.transform;
                copy.transform.m_children.Add(childCopy);
            }
            return copy;
        }

        static void CopyFields (object source, object copy, Dictionary<Object, Object> map) {
            for (var type = source.GetType(); type != typeof(MonoBehaviour) && type != typeof(Component); type = type.BaseType) {
                foreach (var field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
                    // Private fields of game scripts are never copied here, even with
                    // [SerializeField], unlike Unity, which copies them.
                    if (field.IsPublic || type.Assembly == typeof(Object).Assembly) {
                        field.SetValue(copy, CopyValue(field.GetValue(source), map));
                    }
                }
            }
        }

        /// <summary>
        /// Lists and [Serializable] classes are copied deep, as Unity serializes them.
        /// </summary>
        static object CopyValue (object value, Dictionary<Object, Object> map) {
            Object copied;
            if (value is Object) {
                return map.TryGetValue((Object)value, out copied) ? copied : value;
            }
            // Arrays are not generic types, so an array field is shared between the original and
            // the copy here. Unity gives the copy its own array.
            if (value is IList && value.GetType().IsGenericType) {
                var list = (IList)Activator.CreateInstance(value.GetType());
                foreach (var item in (IList)value) {
                    list.Add(CopyValue(item, map));
                }
                return list;
            }
            if (value != null && value.GetType().IsClass && !(value is string) && value.GetType().IsDefined(typeof(SerializableAttribute), false)) {
                var copy = Activator.CreateInstance(value.GetType());
                foreach (var field in value.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public)) {
                    field.SetValue(copy, CopyValue(field.GetValue(value), map));
                }
                return copy;
            }
            return value;
        }

        /// <summary>
        /// Takes effect at the end of the frame in which the delay has run out.
        /// </summary>
        public static void Destroy (Object obj, float t = 0) {
            Engine.s_destroys.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
        }
    }

    public class GameObject : Object {
        internal List<Component> m_components = new List<Component>();
        internal bool m_prefab;

        public GameObject (string name) {
            this.name = name;
            AddComponent(typeof(Transform));
            Engine.s_objects.Add(this);
        }

        public Transform transform { get { return (Transform)m_components[0]; } }
        public GameObject gameObject { get { return this; } }

        public T AddComponent<T> () where T : Component {
            return (T)AddComponent(typeof(T));
        }

        internal Component AddComponent (Type type) {
            var component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            m_components.Add(component);
            return component;
        }

        public T GetComponent<T> () where T : Component {
            return m_components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object {
        public GameObject gameObject { get; internal set; }
        public Transform transform { get { return gameObject.transform; } }
        public Collider collider { get { return GetComponent<Collider>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

        public T GetComponent<T> () where T : Component {
            return gameObject.GetComponent<T>();
        }

        public T GetComponentInChildren<T> () where T : Component {
            return GetComponentsInChildren<T>().FirstOrDefault();
        }

        /// <summary>
        /// This object's components first, then its children's, depth first.
        /// </summary>
        public T[] GetComponentsInChildren<T> () where T : Component {
            return gameObject.m_components.OfType<T>()
                .Concat(transform.m_children.SelectMany(child => child.GetComponentsInChildren<T>())).ToArray();
        }
    }

    public class MonoBehaviour : Component {
        internal bool m_awake, m_started;

        public void StartCoroutine (IEnumerator routine) {
            Engine.StartCoroutine(this, routine);
        }
    }

    /// <summary>
    /// Children follow their parent's position and rotation; there is no scale.
    /// </summary>
    public class Transform : Component {
        internal Vector3 m_localPosition;
        internal Quaternion m_localRotation = Quaternion.identity;
        internal Transform m_parent;
        internal List<Transform> m_children = new List<Transform>();

        public Vector3 position {
            get { return m_parent == null ? m_localPosition : m_parent.position + m_parent.rotation * m_localPosition; }
            set { m_localPosition = m_parent == null ? value : m_parent.rotation.Inverse() * (value - m_parent.position); }
        }

        public Quaternion rotation {
            get { return m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
            set { m_localRotation = m_parent == null ? value : m_parent.rotation.Inverse() * value; }
        }

        /// <summary>
        /// Setting it keeps the world position and rotation.
        /// </summary>
        public Transform parent {
            get { return m_parent; }
            set {
                var worldPosition = position;
                var worldRotation = rotation;
                if (m_parent != null) {
                    m_parent.m_children.Remove(this);
                }
                m_parent = value;
                if (value != null) {
                    value.m_children.Add(this);
                }
                position = worldPosition;
                rotation = worldRotation;
            }
        }
    }
}
