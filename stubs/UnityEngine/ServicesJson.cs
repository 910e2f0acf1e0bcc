// Stand-in for the Unity engine (JsonUtility): only the types and members the project calls.
// Unity's rules, done with Newtonsoft.Json: an object's public fields and its [SerializeField] private
// fields (base classes first), never properties, static, readonly or [NonSerialized] fields; a field is
// kept when its type is a primitive, string, enum, a UnityEngine struct (Vector3, Color...), a
// [Serializable] class or struct, or an array / List<T> of those. Null strings and lists are written
// empty. Enums are numbers. Pretty print indents by 4 spaces.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        static readonly JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ObjectCreationHandling = ObjectCreationHandling.Replace,
        });

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            var text = new StringWriter();
            using (var writer = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4 })
                serializer.Serialize(writer, obj);
            return text.ToString();
        }

        public static T FromJson<T>(string json)
        {
            if (string.IsNullOrEmpty(json)) return default(T);
            using (var reader = new JsonTextReader(new StringReader(json)))
                return serializer.Deserialize<T>(reader);
        }

        class UnityContractResolver : DefaultContractResolver
        {
            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType) chain.Insert(0, t);
                var properties = new List<JsonProperty>();
                foreach (Type t in chain)
                    foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (field.IsInitOnly || field.IsNotSerialized || !Supported(field.FieldType)) continue;
                        if (!field.IsPublic && !field.IsDefined(typeof(SerializeField), true)) continue;
                        JsonProperty property = CreateProperty(field, memberSerialization);
                        property.Readable = property.Writable = true;
                        property.Ignored = false;
                        property.ValueProvider = new EmptyForNull(field);
                        properties.Add(property);
                    }
                return properties;
            }

            static bool Supported(Type t)
            {
                if (t.IsPrimitive || t.IsEnum || t == typeof(string)) return true;
                if (t.IsArray) return t.GetArrayRank() == 1 && Element(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Element(t.GetGenericArguments()[0]);
                if (typeof(Object).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsPointer) return false;
                if (t.Namespace != null && t.Namespace.StartsWith("System", StringComparison.Ordinal)) return false;
                return (t.IsValueType && t.Namespace == "UnityEngine") || t.IsDefined(typeof(SerializableAttribute), false);
            }

            static bool Element(Type t) => !t.IsArray && !(t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) && Supported(t);
        }

        /// <summary>Reads and writes a field; a null string, array or list is written empty, as Unity does.</summary>
        class EmptyForNull : IValueProvider
        {
            readonly FieldInfo field;
            public EmptyForNull(FieldInfo field) { this.field = field; }

            public void SetValue(object target, object value) => field.SetValue(target, value);

            public object GetValue(object target)
            {
                object value = field.GetValue(target);
                if (value != null) return value;
                Type t = field.FieldType;
                if (t == typeof(string)) return "";
                if (t.IsArray) return Array.CreateInstance(t.GetElementType(), 0);
                if (typeof(IList).IsAssignableFrom(t)) return Activator.CreateInstance(t);
                return null;
            }
        }
    }
}
