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
        public T[] GetComponents<T>() { return Components.OfType<T>().ToArray(); }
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
                var copy = (Component)c.ShallowCopy();
                copy.go = clone;
                copy.ResetLifecycle();
                clone.Components.Add(copy);
                map[c] = copy;
            }
            foreach (var child in transform.children.ToArray()) child.gameObject.CloneInto(t, map);
            return clone;
        }

        internal void RemapAndWake(Dictionary<Object, Object> map)
        {
            foreach (var pair in map)
            {
                if (!(pair.Value is Component copy) || copy is Transform) continue;
                for (var type = copy.GetType(); type != typeof(Component) && type != null; type = type.BaseType)
                {
                    foreach (var f in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (typeof(Object).IsAssignableFrom(f.FieldType) && f.GetValue(copy) is Object o && map.TryGetValue(o, out var mapped))
                            f.SetValue(copy, mapped);
                    }
                }
            }
            if (activeInHierarchy) Engine.ActivationChanged(this, true);
        }
    }
}
