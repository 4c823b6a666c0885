// Stand-in for Easy Save 3's serializer internals: the Newtonsoft.Json settings that pick the members
// Easy Save saves, and hand a type with its own ES3Type to it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using ES3Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ES3Internal
{
    internal static class ES3Serializer
    {
        internal static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new ES3ContractResolver(),
            TypeNameHandling = TypeNameHandling.Auto,
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace,
            Converters = { new ES3TypeConverter() }
        };

        internal static readonly JsonSerializer Serializer = JsonSerializer.Create(Settings);

        /// <summary>The folder a relative save path is taken under.</summary>
        internal static string BaseFolder => UnityEngine.Application.persistentDataPath;

        internal static string ResolvePath(string path)
        {
            if (string.IsNullOrEmpty(path)) path = "SaveFile.es3";
            return Path.IsPathRooted(path) ? path : Path.Combine(BaseFolder, path);
        }

        internal static JToken Parse(string text)
        {
            try
            {
                return JToken.Parse(text);
            }
            catch (JsonException e)
            {
                throw new FormatException(e.Message, e);
            }
        }

        internal static JObject ParseObject(string text)
        {
            if (string.IsNullOrWhiteSpace(text)) return new JObject();
            return Parse(text) as JObject ?? throw new FormatException("The save file does not hold keyed values.");
        }
    }

    internal sealed class ES3ContractResolver : DefaultContractResolver
    {
        protected override List<MemberInfo> GetSerializableMembers(Type objectType)
        {
            var members = new List<MemberInfo>();
            for (var type = objectType; type != null && type != typeof(object); type = type.BaseType)
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                foreach (var field in type.GetFields(flags))
                {
                    if (field.IsDefined(typeof(ES3NonSerializable)) || field.IsDefined(typeof(NonSerializedAttribute)) || field.IsInitOnly) continue;
                    if (field.Name.Contains("k__BackingField")) continue;
                    if (field.IsPublic || field.IsDefined(typeof(ES3Serializable)) || field.IsDefined(typeof(UnityEngine.SerializeField)))
                        members.Add(field);
                }
                foreach (var property in type.GetProperties(flags))
                {
                    if (property.IsDefined(typeof(ES3Serializable)) && property.CanRead && property.CanWrite
                        && property.GetIndexParameters().Length == 0)
                        members.Add(property);
                }
            }
            return members;
        }

        // As Easy Save does, a type with no parameterless constructor is made blank and then filled.
        protected override JsonObjectContract CreateObjectContract(Type objectType)
        {
            var contract = base.CreateObjectContract(objectType);
            if (contract.DefaultCreator == null && !objectType.IsAbstract && !objectType.IsInterface && contract.CreatorParameters.Count == 0)
                contract.DefaultCreator = () => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
            return contract;
        }

        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            property.Readable = true;
            property.Writable = true;
            return property;
        }
    }

    /// <summary>Writes and reads a type through the ES3Type written for it.</summary>
    internal sealed class ES3TypeConverter : JsonConverter
    {
        private static Dictionary<Type, ES3Type> _types;

        private static Dictionary<Type, ES3Type> Types
        {
            get
            {
                if (_types != null) return _types;
                var found = new Dictionary<Type, ES3Type>();
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] candidates;
                    try { candidates = assembly.GetTypes(); }
                    catch (ReflectionTypeLoadException e) { candidates = e.Types.Where(t => t != null).ToArray(); }
                    foreach (var candidate in candidates)
                    {
                        if (candidate.IsAbstract || !typeof(ES3Type).IsAssignableFrom(candidate)) continue;
                        if (candidate.GetConstructor(Type.EmptyTypes) == null) continue;
                        var es3Type = (ES3Type)Activator.CreateInstance(candidate);
                        found[es3Type.type] = es3Type;
                    }
                }
                return _types = found;
            }
        }

        public override bool CanConvert(Type objectType) => Types.ContainsKey(objectType);

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var es3Writer = new ES3Writer(serializer);
            ((ES3ObjectType)Types[value.GetType()]).Write(value, es3Writer);
            es3Writer.Object.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null) return null;
            var es3Reader = new ES3Reader(JObject.Load(reader), serializer);
            var es3Type = (ES3ObjectType)Types[objectType];
            if (existingValue == null) return es3Type.Read(es3Reader);
            es3Type.Read(es3Reader, existingValue);
            return existingValue;
        }
    }

    /// <summary>
    /// In this stub the attribute only stores the names, and the contract resolver never reads
    /// them. Easy Save uses the listed names to choose which members it saves.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ES3PropertiesAttribute : Attribute
    {
        public readonly string[] members;

        public ES3PropertiesAttribute(params string[] members)
        {
            this.members = members;
        }
    }
}
