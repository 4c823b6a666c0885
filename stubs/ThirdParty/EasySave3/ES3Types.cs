// Stand-in for Easy Save 3's custom types (ES3Types.ES3Type, ES3ObjectType) and the writer and reader
// they are handed (ES3Writer, ES3Reader): properties by name over a JSON object.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ES3Types
{
    public abstract class ES3Type
    {
        public Type type;

        protected ES3Type(Type type)
        {
            this.type = type;
        }
    }

    public abstract class ES3ObjectType : ES3Type
    {
        protected ES3ObjectType(Type type) : base(type)
        {
        }

        protected abstract void WriteObject(object obj, ES3Writer writer);

        protected abstract void ReadObject<T>(ES3Reader reader, object obj);

        protected abstract object ReadObject<T>(ES3Reader reader);

        internal void Write(object obj, ES3Writer writer) => WriteObject(obj, writer);

        internal void Read(ES3Reader reader, object obj) => ReadObject<object>(reader, obj);

        internal object Read(ES3Reader reader) => ReadObject<object>(reader);
    }
}

public class ES3Writer
{
    private readonly JsonSerializer _serializer;
    internal readonly JObject Object = new JObject();

    internal ES3Writer(JsonSerializer serializer)
    {
        _serializer = serializer;
    }

    public void WriteProperty<T>(string name, T value)
    {
        Object[name] = value == null ? JValue.CreateNull() : JToken.FromObject(value, _serializer);
    }
}

public class ES3Reader
{
    private readonly JObject _object;
    private readonly JsonSerializer _serializer;
    private JToken _current;

    internal ES3Reader(JObject obj, JsonSerializer serializer)
    {
        _object = obj;
        _serializer = serializer;
    }

    /// <summary>The property names in the order they were written; each step makes that property the one Read reads.</summary>
    public IEnumerable<string> Properties
    {
        get
        {
            foreach (var property in _object.Properties())
            {
                _current = property.Value;
                yield return property.Name;
            }
        }
    }

    public T Read<T>() => _current == null ? default : _current.ToObject<T>(_serializer);

    public void Skip()
    {
        _current = null;
    }
}
