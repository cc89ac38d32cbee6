// Stand-in for Unity's JsonUtility, on Newtonsoft.Json with Unity's rules: fields only (public, or
// private with [SerializeField]), never [NonSerialized] ones or properties; nested class fields only
// of [Serializable] types. ToJson writes a null string as "", a null array or list as [] and a null
// nested [Serializable] object as one with default values, as Unity does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        const int MaxDepth = 10;

        sealed class UnityContract : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                return Fields(objectType).Cast<MemberInfo>().ToList();
            }
            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                var p = base.CreateProperty(member, memberSerialization);
                p.Readable = p.Writable = true;
                return p;
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityContract() };

        static IEnumerable<FieldInfo> Fields(Type type)
        {
            var list = new List<FieldInfo>();
            for (var t = type; t != null && t != typeof(object); t = t.BaseType)
            {
                list.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsNotSerialized && !f.IsInitOnly && Supported(f.FieldType)));
            }
            return list;
        }

        static Type ElementType(Type t)
        {
            if (t.IsArray) return t.GetElementType();
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
            return null;
        }

        static bool Supported(Type t)
        {
            var element = ElementType(t);
            if (element != null) return ElementType(element) == null && Supported(element);
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)
                || (t.IsDefined(typeof(SerializableAttribute), false) && !typeof(Delegate).IsAssignableFrom(t) && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>)));
        }

        public static string ToJson(object obj)
        {
            if (obj == null) return "";
            return ToToken(obj, obj.GetType(), 0).ToString(Formatting.None);
        }

        static JToken ToToken(object value, Type type, int depth)
        {
            if (type == typeof(string)) return new JValue((string)value ?? "");
            if (type.IsEnum) return new JValue(Convert.ToInt64(value));
            if (type.IsPrimitive || type == typeof(decimal)) return new JValue(value);
            var element = ElementType(type);
            if (element != null)
            {
                var array = new JArray();
                if (value != null) foreach (var item in (IEnumerable)value) array.Add(ToToken(item, element, depth + 1));
                return array;
            }
            var o = new JObject();
            if (value == null)
            {
                if (depth >= MaxDepth || type.GetConstructor(Type.EmptyTypes) == null && !type.IsValueType) return o;
                value = Activator.CreateInstance(type);
            }
            foreach (var f in Fields(type)) o[f.Name] = ToToken(f.GetValue(value), f.FieldType, depth + 1);
            return o;
        }

        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Newtonsoft matches JSON names to fields ignoring case when no exact match exists,
            // unlike Unity's JsonUtility, which needs the exact field name.
            return JsonConvert.DeserializeObject(json, type, settings);
        }
    }
}
