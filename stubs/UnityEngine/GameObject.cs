// Stand-in for UnityEngine.GameObject (Unity engine): a real hierarchy of components with Unity's
// activation and message lifecycle.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();
        internal SceneData sceneData;
        bool _activeSelf = true;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name)
        {
            this.name = name;
            sceneData = SceneManager.ActiveData;
            // Every object gets a RectTransform as its transform, whereas Unity gives a plain
            // Transform unless a RectTransform is asked for.
            Components.Add(new RectTransform { go = this });
            Engine.Register(this);
        }

        public Transform transform { get { return (Transform)Components[0]; } }
        public GameObject gameObject { get { return this; } }
        public string tag { get; set; } = "Untagged";
        public int layer { get; set; }
        public Scene scene { get { return new Scene(Root.sceneData); } }
        public bool activeSelf { get { return _activeSelf; } }
        public bool activeInHierarchy { get { return _activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        internal GameObject Root { get { var t = transform; while (t.parent != null) t = t.parent; return t.gameObject; } }

        /// <summary>
        /// A tag that is not defined just finds nothing and gives null in this stub, unlike Unity,
        /// which throws for an undefined tag.
        /// </summary>
        public static GameObject FindWithTag(string tag)
        {
            return Engine.AllObjects().FirstOrDefault(g => g.activeInHierarchy && g.tag == tag);
        }

        public void SetActive(bool value)
        {
            if (_activeSelf == value || destroyed) return;
            bool was = activeInHierarchy;
            _activeSelf = value;
            if (was != activeInHierarchy) Engine.ActivationChanged(this, value);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(Type type)
        {
            var c = (Component)Activator.CreateInstance(type, true);
            c.go = this;
            Components.Add(c);
            if (activeInHierarchy) Engine.Wake(c);
            return c;
        }

        public T GetComponent<T>() { return Components.OfType<T>().FirstOrDefault(); }
        public Component GetComponent(Type type) { return Components.FirstOrDefault(type.IsInstanceOfType); }
        public T GetComponentInChildren<T>(bool includeInactive = false) { return GetComponentsInChildren<T>(includeInactive).FirstOrDefault(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            var list = new List<T>();
            GetComponentsInChildren(includeInactive, list);
            return list.ToArray();
        }
        public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
        {
            result.Clear();
            Collect(includeInactive, result);
        }
        void Collect<T>(bool includeInactive, List<T> result)
        {
            if (!includeInactive && !activeInHierarchy) return;
            result.AddRange(Components.OfType<T>());
            foreach (var child in transform.children) child.gameObject.Collect(includeInactive, result);
        }
        public T GetComponentInParent<T>()
        {
            for (var t = transform; t != null; t = t.parent)
            {
                var found = t.gameObject.GetComponent<T>();
                if (found != null && t.gameObject.activeInHierarchy) return found;
            }
            return default(T);
        }

        internal void MoveToScene(SceneData data) { sceneData = data; }

        internal void RemoveComponentNow(Component c)
        {
            // Destroying the Transform here destroys the whole object, unlike Unity, which refuses
            // to destroy a Transform component and logs an error instead.
            if (c is Transform) { DestroyNow(); return; }
            Engine.Kill(c);
            Components.Remove(c);
        }

        internal void DestroyNow()
        {
            if (destroyed) return;
            foreach (var child in transform.children.ToArray()) child.gameObject.DestroyNow();
            foreach (var c in Components.ToArray()) Engine.Kill(c);
            destroyed = true;
            transform.destroyed = true;
            if (transform.parent != null) transform.parent.children.Remove(transform);
            Engine.Unregister(this);
        }

        internal GameObject CloneInto(Transform parent, Dictionary<Object, Object> map)
        {
            var clone = new GameObject(name) { tag = tag, layer = layer, _activeSelf = _activeSelf };
            map[this] = clone;
            var t = clone.transform;
            t.CopyFrom(transform);
            map[transform] = t;
            if (parent != null) t.SetParent(parent, false);
            foreach (var c in Components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.go = clone;
                clone.Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.CloneInto(t, map);
            return clone;
        }

        /// <summary>
        /// Copies each cloned component's data as Unity does: the engine's own components whole, a
        /// script's serialized fields (public or [SerializeField]) deeply, with references into the
        /// cloned hierarchy pointing at the clones. Then the clone wakes.
        /// </summary>
        internal void RemapAndWake(Dictionary<Object, Object> map)
        {
            foreach (var pair in map.ToList())
            {
                if (!(pair.Value is Component copy) || copy is Transform) continue;
                for (var type = copy.GetType(); type != typeof(Component); type = type.BaseType)
                {
                    bool engineType = type.Assembly == typeof(Component).Assembly;
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (engineType ? f.FieldType.Namespace != "UnityEngine.Events" && !typeof(Delegate).IsAssignableFrom(f.FieldType) : Serialized(f))
                            f.SetValue(copy, CloneValue(f.GetValue(pair.Key), map, 0));
                }
            }
            if (activeInHierarchy) Engine.ActivationChanged(this, true);
        }

        static bool Serialized(FieldInfo f)
        {
            return (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && !typeof(Delegate).IsAssignableFrom(f.FieldType);
        }

        static object CloneValue(object value, Dictionary<Object, Object> map, int depth)
        {
            if (value is Object o) return map.TryGetValue(o, out var mapped) ? mapped : o;
            if (value == null || depth >= 10 || value is string || value.GetType().IsValueType) return value;
            var type = value.GetType();
            if (value is Array array)
            {
                var copy = Array.CreateInstance(type.GetElementType(), array.Length);
                for (int i = 0; i < array.Length; i++) copy.SetValue(CloneValue(array.GetValue(i), map, depth + 1), i);
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (var item in (System.Collections.IList)value) list.Add(CloneValue(item, map, depth + 1));
                return list;
            }
            // A class without [Serializable] is handed back as the same reference, so the clone
            // shares it with the original; Unity does not copy such a field, and the clone keeps
            // the value its own initializer gives.
            if (!type.IsDefined(typeof(SerializableAttribute), false)) return value;
            var clone = Activator.CreateInstance(type, true);
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (Serialized(f)) f.SetValue(clone, CloneValue(f.GetValue(value), map, depth + 1));
            return clone;
        }
    }
}
