// Stand-in for UnityEngine.Object (Unity engine): a destroyed object equals null, as in Unity.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;
        string _name;

        public virtual string name { get { return _name; } set { _name = value; } }

        public static implicit operator bool(Object o) { return !ReferenceEquals(o, null) && !o.destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool aNull = !a, bNull = !b;
            if (aNull || bNull) return aNull && bNull;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public override bool Equals(object other) { return other is Object o ? this == o : other == null && !this; }
        public override int GetHashCode() { return base.GetHashCode(); }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object obj) { Destroy(obj, 0f); }
        public static void Destroy(Object obj, float t)
        {
            if (obj) Engine.ScheduleDestroy(obj, t);
        }
        public static void DestroyImmediate(Object obj)
        {
            if (!obj) return;
            if (obj is GameObject go) go.DestroyNow();
            else if (obj is Component c) c.gameObject.RemoveComponentNow(c);
            else obj.destroyed = true;
        }
        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            while (go.transform.parent != null) go = go.transform.parent.gameObject;
            go.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
        }

        public static T FindObjectOfType<T>() where T : Object { return FindObjectsOfType<T>().FirstOrDefault(); }
        public static T[] FindObjectsOfType<T>() where T : Object
        {
            var list = new List<T>();
            foreach (var go in Engine.AllObjects())
            {
                if (!go.activeInHierarchy) continue;
                if (go is T t) list.Add(t);
                list.AddRange(go.Components.OfType<T>().Where(c => !(c is Behaviour b) || b.enabled));
            }
            return list.ToArray();
        }

        public static T Instantiate<T>(T original) where T : Object { return Instantiate(original, null, false); }
        public static T Instantiate<T>(T original, Transform parent) where T : Object { return Instantiate(original, parent, false); }
        /// <summary>
        /// worldPositionStays is never passed on here. In Unity, true keeps the clone's world
        /// position under the parent and false keeps its local one.
        /// </summary>
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            // Objects other than GameObjects and components are copied field by field here and
            // keep the original name, whereas Unity appends "(Clone)" to the name of every
            // instantiated object.
            if (source == null) return (T)original.MemberwiseClone();
            var map = new Dictionary<Object, Object>();
            GameObject clone = source.CloneInto(parent, map);
            clone.name = source.name + "(Clone)";
            clone.RemapAndWake(map);
            return (T)map[original];
        }
    }

    [AttributeUsage(AttributeTargets.Field)] public sealed class SerializeField : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HideInInspector : Attribute { }
    [AttributeUsage(AttributeTargets.Field)] public sealed class HeaderAttribute : Attribute { public HeaderAttribute(string header) { } }
    [AttributeUsage(AttributeTargets.Method)] public sealed class RuntimeInitializeOnLoadMethodAttribute : Attribute { }
}
