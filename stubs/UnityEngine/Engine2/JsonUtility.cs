// Stand-in for the Unity engine's JsonUtility, handed on to Newtonsoft.Json with the engine's rules: the serialized fields by their own names, no properties.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using EngineStub;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        /// <summary>
        /// A field that leads back to an object already being written makes Newtonsoft throw here.
        /// Unity's serializer does not throw on such a cycle; it stops nesting at its depth limit
        /// and logs a warning.
        /// </summary>
        private static readonly JsonSerializer s_serializer = JsonSerializer.Create(new JsonSerializerSettings
        {
            ContractResolver = new FieldResolver(),
            ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor,
            ReferenceLoopHandling = ReferenceLoopHandling.Error,
            TypeNameHandling = TypeNameHandling.None,
        });

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            using (var text = new StringWriter())
            {
                using (var writer = new JsonTextWriter(text))
                {
                    writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                    writer.Indentation = 4;
                    s_serializer.Serialize(writer, obj);
                }
                return text.ToString();
            }
        }

        /// <summary>Writes the JSON's values into the object's fields; fields the JSON leaves out keep their values.</summary>
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
            if (string.IsNullOrEmpty(json)) return;
            using (var reader = new JsonTextReader(new StringReader(json)))
                s_serializer.Populate(reader, objectToOverwrite);
        }

        /// <summary>
        /// Each object is its serialized fields (public or [SerializeField], of a serializable type) under their field
        /// names, whatever Newtonsoft attributes they carry, leaving out the engine's own base classes; lists are
        /// replaced, nested objects are written into.
        /// </summary>
        private sealed class FieldResolver : DefaultContractResolver
        {
            protected override JsonConverter ResolveContractConverter(Type objectType) => null;

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                var contract = base.CreateObjectContract(objectType);
                contract.Converter = null;
                contract.ItemConverter = null;
                contract.ExtensionDataGetter = null;
                contract.ExtensionDataSetter = null;
                contract.MemberSerialization = MemberSerialization.Fields;
                if (!objectType.IsValueType && objectType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) == null && !objectType.IsAbstract)
                {
                    contract.DefaultCreator = () => RuntimeHelpers.GetUninitializedObject(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                var chain = new List<Type>();
                for (var t = type; t != null && t != typeof(object) && !(World.IsStubType(t) && typeof(Object).IsAssignableFrom(t)); t = t.BaseType)
                    chain.Insert(0, t);
                var props = new List<JsonProperty>();
                foreach (var t in chain)
                    foreach (var f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (!Placeholders.IsSerialized(f) || props.Any(p => p.PropertyName == f.Name)) continue;
                        var isList = f.FieldType.IsArray || f.FieldType.IsGenericType && f.FieldType.GetGenericTypeDefinition() == typeof(List<>);
                        var element = f.FieldType.IsArray ? f.FieldType.GetElementType() : isList ? f.FieldType.GetGenericArguments()[0] : null;
                        props.Add(new JsonProperty
                        {
                            PropertyName = f.Name,
                            UnderlyingName = f.Name,
                            PropertyType = f.FieldType,
                            DeclaringType = f.DeclaringType,
                            ValueProvider = new FieldValueProvider(f),
                            Readable = true,
                            Writable = true,
                            ObjectCreationHandling = isList ? ObjectCreationHandling.Replace : ObjectCreationHandling.Auto,
                            Converter = typeof(Object).IsAssignableFrom(f.FieldType) ? ObjectReferenceConverter.Instance : null,
                            ItemConverter = element != null && typeof(Object).IsAssignableFrom(element) ? ObjectReferenceConverter.Instance : null,
                        });
                    }
                return props;
            }
        }

        /// <summary>Reads and writes a field; a null string is written as "", as the engine does.</summary>
        private sealed class FieldValueProvider : IValueProvider
        {
            private readonly FieldInfo m_field;

            public FieldValueProvider(FieldInfo field) { m_field = field; }

            /// <summary>
            /// Only strings get a value in place of null. A null list, array or serializable-class
            /// field is written as JSON null here, while Unity, which has no null for these, writes
            /// an empty array or an object with default field values.
            /// </summary>
            public object GetValue(object target)
            {
                var v = m_field.GetValue(target);
                return v == null && m_field.FieldType == typeof(string) ? "" : v;
            }

            public void SetValue(object target, object value) => m_field.SetValue(target, value);
        }

        /// <summary>An engine object is written as its instance id; reading one keeps the reference already there.</summary>
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();

            public override bool CanConvert(Type objectType) => typeof(Object).IsAssignableFrom(objectType);

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                writer.WriteEndObject();
            }

            public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
            {
                reader.Skip();
                return existingValue;
            }
        }
    }
}
