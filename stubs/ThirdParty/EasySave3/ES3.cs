// Stand-in for Easy Save 3 (ES3, ES3File, ES3Settings): saves and loads keyed values for real, one JSON
// object per file, through Newtonsoft.Json. A relative path is taken under the engine's persistent data
// folder. What is saved: public fields, fields marked [SerializeField] or [ES3Serializable] and
// properties marked [ES3Serializable], less those marked [ES3NonSerializable] or [NonSerialized];
// a type with an ES3Type of its own is written and read by it. A file that can't be parsed gives a
// FormatException; a missing key (without a default) a KeyNotFoundException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ES3Internal;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class ES3Settings
{
    public string path;
    public bool prettyPrint = true;

    public ES3Settings(string path = null, ES3Settings settings = null)
    {
        this.path = path ?? settings?.path;
        if (settings != null) prettyPrint = settings.prettyPrint;
    }
}

public static class ES3
{
    public static void Save<T>(string key, T value, string filePath)
    {
        var file = new ES3File(filePath);
        file.Save(key, value);
        file.Sync();
    }

    public static T Load<T>(string key, string filePath)
    {
        var resolved = ES3Serializer.ResolvePath(filePath);
        if (!File.Exists(resolved)) throw new FileNotFoundException("File \"" + resolved + "\" could not be found.", resolved);
        return new ES3File(filePath).Load<T>(key);
    }

    public static T Load<T>(string key, string filePath, T defaultValue)
    {
        var file = new ES3File(filePath);
        return file.KeyExists(key) ? file.Load<T>(key) : defaultValue;
    }

    public static bool KeyExists(string key, string filePath) => new ES3File(filePath).KeyExists(key);

    public static void DeleteFile(string filePath)
    {
        var resolved = ES3Serializer.ResolvePath(filePath);
        if (File.Exists(resolved)) File.Delete(resolved);
    }

    /// <summary>The time the file was last written, in UTC; the start of the Unix epoch when there is no file.</summary>
    public static DateTime GetTimestamp(string filePath)
    {
        var resolved = ES3Serializer.ResolvePath(filePath);
        return File.Exists(resolved) ? File.GetLastWriteTimeUtc(resolved) : DateTime.UnixEpoch;
    }

    public static byte[] Serialize<T>(T value, ES3Settings settings = null)
    {
        var json = JsonConvert.SerializeObject(value, typeof(T),
            (settings?.prettyPrint ?? true) ? Formatting.Indented : Formatting.None, ES3Serializer.Settings);
        return Encoding.UTF8.GetBytes(json);
    }

    public static T Deserialize<T>(byte[] bytes, ES3Settings settings = null)
    {
        return ES3Serializer.Parse(Encoding.UTF8.GetString(bytes)).ToObject<T>(ES3Serializer.Serializer);
    }
}

/// <summary>A save file held in memory: changes reach the disk on Sync.</summary>
public class ES3File
{
    private readonly string _path;
    private readonly JObject _root;

    public ES3File(string filePath)
    {
        _path = ES3Serializer.ResolvePath(filePath);
        _root = File.Exists(_path) ? ES3Serializer.ParseObject(File.ReadAllText(_path)) : new JObject();
    }

    public void Save<T>(string key, T value)
    {
        _root[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, ES3Serializer.Serializer);
    }

    public T Load<T>(string key)
    {
        if (!_root.TryGetValue(key, out var token))
            throw new KeyNotFoundException("Key \"" + key + "\" was not found in file \"" + _path + "\".");
        try
        {
            return token.ToObject<T>(ES3Serializer.Serializer);
        }
        catch (JsonException e)
        {
            throw new FormatException(e.Message, e);
        }
    }

    public bool KeyExists(string key) => _root.ContainsKey(key);

    public void DeleteKey(string key) => _root.Remove(key);

    public void Sync()
    {
        var directory = Path.GetDirectoryName(_path);
        if (!string.IsNullOrEmpty(directory)) Directory.CreateDirectory(directory);
        File.WriteAllText(_path, _root.ToString(Formatting.Indented));
    }
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ES3Serializable : Attribute
{
}

[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public sealed class ES3NonSerializable : Attribute
{
}
