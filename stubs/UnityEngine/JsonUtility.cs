// Stand-in for the Unity engine: JsonUtility, with Unity's serializer rules, handing the JSON work to Newtonsoft.Json.
// Rules kept: public and [SerializeField] fields (no properties, no static/readonly/[NonSerialized] fields) of the root
// object's type and of nested [Serializable] classes/structs; field types limited to primitives, strings, enums, Unity value
// types, [Serializable] types, one-level List<T>/T[] of those, and UnityEngine.Object references (written as instanceIDs,
// never deeply). Null strings, lists and nested objects are written as empty ones. ISerializationCallbackReceiver is called.
// FromJsonOverwrite fills an existing object: fields missing from the JSON keep their values, lists are replaced.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class JsonUtility
    {
        private const int MaxDefaultDepth = 10;

        [ThreadStatic] private static bool serializing;
        [ThreadStatic] private static int depth;

        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityContractResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Auto,
            MetadataPropertyHandling = MetadataPropertyHandling.Ignore,
            TypeNameHandling = TypeNameHandling.None,
            DateParseHandling = DateParseHandling.None,
            FloatParseHandling = FloatParseHandling.Double,
            MissingMemberHandling = MissingMemberHandling.Ignore,
            Culture = CultureInfo.InvariantCulture
        };

        public static string ToJson(object obj)
        {
            return ToJson(obj, false);
        }

        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null)
            {
                return string.Empty;
            }
            bool wasSerializing = serializing;
            int oldDepth = depth;
            serializing = true;
            depth = 0;
            try
            {
                JsonSerializer serializer = JsonSerializer.Create(settings);
                using (StringWriter text = new StringWriter(CultureInfo.InvariantCulture))
                {
                    using (JsonTextWriter writer = new JsonTextWriter(text))
                    {
                        writer.Formatting = prettyPrint ? Formatting.Indented : Formatting.None;
                        writer.Indentation = 4;
                        // Newtonsoft writes a top-level array, list or primitive as JSON of that
                        // kind here, unlike Unity, which supports only objects at the top level
                        // and writes {} for the others.
                        serializer.Serialize(writer, obj);
                    }
                    return text.ToString();
                }
            }
            finally
            {
                serializing = wasSerializing;
                depth = oldDepth;
            }
        }

        public static T FromJson<T>(string json)
        {
            object result = FromJson(json, typeof(T));
            return result == null ? default(T) : (T)result;
        }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json))
            {
                return null;
            }
            if (type == null)
            {
                throw new ArgumentNullException("type");
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            }
            bool wasSerializing = serializing;
            serializing = false;
            try
            {
                JsonSerializer serializer = JsonSerializer.Create(settings);
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    // A top-level array, list or primitive type is read here without complaint,
                    // unlike Unity, which throws an ArgumentException saying the JSON must
                    // represent an object type.
                    return serializer.Deserialize(reader, type);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            finally
            {
                serializing = wasSerializing;
            }
        }

        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            if (string.IsNullOrEmpty(json))
            {
                return;
            }
            if (objectToOverwrite == null)
            {
                throw new ArgumentNullException("objectToOverwrite");
            }
            bool wasSerializing = serializing;
            serializing = false;
            try
            {
                JsonSerializer serializer = JsonSerializer.Create(settings);
                using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
                {
                    serializer.Populate(reader, objectToOverwrite);
                }
            }
            catch (JsonException e)
            {
                throw new ArgumentException("JSON parse error: " + e.Message, e);
            }
            finally
            {
                serializing = wasSerializing;
            }
        }

        // --- Unity's rules for which fields are serialized ---

        private static bool IsEngineObject(Type t)
        {
            return typeof(Object).IsAssignableFrom(t);
        }

        private static bool IsList(Type t)
        {
            return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        }

        private static Type ElementType(Type t)
        {
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 ? t.GetElementType() : null;
            }
            return IsList(t) ? t.GetGenericArguments()[0] : null;
        }

        private static bool IsSystemType(Type t)
        {
            string ns = t.Namespace ?? string.Empty;
            return ns == "System" || ns.StartsWith("System.", StringComparison.Ordinal)
                || ns.StartsWith("Microsoft", StringComparison.Ordinal) || ns.StartsWith("Newtonsoft", StringComparison.Ordinal);
        }

        private static bool IsUnityValueType(Type t)
        {
            return t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace == "UnityEngine";
        }

        private static bool IsSerializableCustomType(Type t)
        {
            return (t.IsClass || (t.IsValueType && !t.IsPrimitive && !t.IsEnum))
                && !t.IsAbstract && !t.IsInterface && !IsSystemType(t) && !typeof(Delegate).IsAssignableFrom(t)
                && t.IsDefined(typeof(SerializableAttribute), false);
        }

        private static bool IsSerializableFieldType(Type t, bool allowCollection)
        {
            if (t.IsPrimitive)
            {
                return t != typeof(IntPtr) && t != typeof(UIntPtr);
            }
            if (t == typeof(string) || t.IsEnum || IsEngineObject(t))
            {
                return true;
            }
            Type element = ElementType(t);
            if (element != null || t.IsArray)
            {
                return allowCollection && element != null && IsSerializableFieldType(element, false);
            }
            return IsSerializableCustomType(t);
        }

        // Fields of the type and its bases, base first; engine base classes (Object, Component, MonoBehaviour, …) add none.
        private static List<FieldInfo> SerializedFields(Type type)
        {
            List<Type> chain = new List<Type>();
            for (Type c = type; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (IsEngineObject(c) && (c.Namespace ?? string.Empty).StartsWith("UnityEngine", StringComparison.Ordinal))
                {
                    break;
                }
                chain.Insert(0, c);
            }
            bool allFields = IsUnityValueType(type);
            List<FieldInfo> fields = new List<FieldInfo>();
            foreach (Type c in chain)
            {
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (f.IsInitOnly || (f.Attributes & FieldAttributes.NotSerialized) != 0)
                    {
                        continue;
                    }
                    if (!allFields && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true))
                    {
                        continue;
                    }
                    if (!IsSerializableFieldType(f.FieldType, true))
                    {
                        continue;
                    }
                    // A field hidden by one of the same name in a derived class gives way to it.
                    fields.RemoveAll(existing => existing.Name == f.Name);
                    fields.Add(f);
                }
            }
            return fields;
        }

        private static object CreateInstance(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(type);
        }

        private sealed class UnityContractResolver : DefaultContractResolver
        {
            public UnityContractResolver()
            {
                IgnoreSerializableInterface = true;
                IgnoreSerializableAttribute = true;
            }

            protected override JsonContract CreateContract(Type objectType)
            {
                Type t = Nullable.GetUnderlyingType(objectType) ?? objectType;
                if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(object) || t.IsArray || IsList(t)
                    || IsSystemType(t) || t.IsInterface || t.IsAbstract && !IsEngineObject(t))
                {
                    return base.CreateContract(objectType);
                }
                return CreateObjectContract(objectType);
            }

            protected override JsonObjectContract CreateObjectContract(Type objectType)
            {
                JsonObjectContract contract = base.CreateObjectContract(objectType);
                contract.MemberSerialization = MemberSerialization.Fields;
                if (!objectType.IsAbstract && !objectType.IsInterface)
                {
                    contract.DefaultCreator = () => CreateInstance(objectType);
                    contract.DefaultCreatorNonPublic = false;
                }
                contract.OnSerializingCallbacks.Add((o, context) => depth++);
                contract.OnSerializedCallbacks.Add((o, context) => depth--);
                if (typeof(ISerializationCallbackReceiver).IsAssignableFrom(objectType))
                {
                    contract.OnSerializingCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnBeforeSerialize());
                    contract.OnDeserializedCallbacks.Add((o, context) => ((ISerializationCallbackReceiver)o).OnAfterDeserialize());
                }
                return contract;
            }

            protected override IList<JsonProperty> CreateProperties(Type type, MemberSerialization memberSerialization)
            {
                List<JsonProperty> properties = new List<JsonProperty>();
                foreach (FieldInfo field in SerializedFields(type))
                {
                    JsonProperty property = base.CreateProperty(field, MemberSerialization.Fields);
                    property.PropertyName = field.Name;
                    property.Ignored = false;
                    property.Readable = true;
                    property.Writable = true;
                    property.ShouldSerialize = null;
                    property.NullValueHandling = NullValueHandling.Include;
                    property.DefaultValueHandling = DefaultValueHandling.Include;
                    property.Converter = null;
                    // Newtonsoft picks the contract from the runtime type of the value, so a field
                    // that holds a derived class writes that class's fields, unlike Unity, which
                    // writes only the fields of the declared type.
                    Type fieldType = field.FieldType;
                    Type element = ElementType(fieldType);
                    if (IsEngineObject(fieldType))
                    {
                        property.Converter = ObjectReferenceConverter.Instance;
                    }
                    else if (element != null)
                    {
                        property.ObjectCreationHandling = ObjectCreationHandling.Replace;
                        if (IsEngineObject(element))
                        {
                            property.ItemConverter = ObjectReferenceConverter.Instance;
                        }
                    }
                    property.ValueProvider = new UnityValueProvider(property.ValueProvider, fieldType);
                    properties.Add(property);
                }
                return properties;
            }
        }

        // While writing, Unity writes no nulls: empty strings, lists and default objects take their place.
        private sealed class UnityValueProvider : IValueProvider
        {
            private readonly IValueProvider inner;
            private readonly Type type;

            public UnityValueProvider(IValueProvider inner, Type type)
            {
                this.inner = inner;
                this.type = type;
            }

            public object GetValue(object target)
            {
                object value = inner.GetValue(target);
                if (value != null || !serializing)
                {
                    return value;
                }
                if (type == typeof(string))
                {
                    return string.Empty;
                }
                if (IsEngineObject(type))
                {
                    return ObjectReferenceConverter.NullReference;
                }
                if (type.IsArray)
                {
                    return Array.CreateInstance(type.GetElementType(), 0);
                }
                if (IsList(type))
                {
                    return Activator.CreateInstance(type);
                }
                if (depth < MaxDefaultDepth)
                {
                    return CreateInstance(type);
                }
                return null;
            }

            public void SetValue(object target, object value)
            {
                inner.SetValue(target, value);
            }
        }

        // Engine objects are referenced, not written: {"instanceID":N}. Reading keeps the reference the field already holds.
        private sealed class ObjectReferenceConverter : JsonConverter
        {
            public static readonly ObjectReferenceConverter Instance = new ObjectReferenceConverter();
            public static readonly object NullReference = new object();

            public override bool CanConvert(Type objectType)
            {
                return IsEngineObject(objectType);
            }

            public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
            {
                Object obj = value as Object;
                writer.WriteStartObject();
                writer.WritePropertyName("instanceID");
                writer.WriteValue((object)obj == null ? 0 : obj.GetInstanceID());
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
