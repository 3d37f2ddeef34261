// Stand-in for Easy Save 2 (ES2, ES2Settings, ES2Data, namespace ES2Types): saves values under tags in files
// below Application.persistentDataPath. Paths are "file?tag=name"; a path without a tag means the whole file.
// A save file is text, one line per tag: tag, tab, the value's type name, tab, the value as JSON; every save
// rewrites the file. Encryption is a no-op here: values are stored unencrypted whatever encrypt and
// encryptionPassword say, so a tag reads back the same under any settings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Serialization;
using ES2Types;
using UnityEngine;

public class ES2Settings
{
    public bool encrypt;
    public string encryptionPassword = "";
    internal string file;
    public ES2Settings() { }
    public ES2Settings(string path) { file = ES2File.Split(path, null).Item1; }
}

public class ES2Data
{
    public Dictionary<string, object> loadedData = new Dictionary<string, object>();
    public string[] GetTags() { return loadedData.Keys.ToArray(); }
}

public static class ES2
{
    public static void Save<T>(T value, string path, ES2Settings settings = null)
    {
        var (file, tag) = ES2File.Split(path, settings);
        var tags = ES2File.Read(file, false) ?? new List<ES2File.Entry>();
        Type type = value == null ? typeof(T) : value.GetType();
        var entry = new ES2File.Entry { tag = tag, type = type.FullName, json = JsonSerializer.Serialize(value, type, ES2File.json) };
        int i = tags.FindIndex(e => e.tag == tag);
        if (i < 0) tags.Add(entry); else tags[i] = entry;
        ES2File.Write(file, tags);
    }

    public static T Load<T>(string path, ES2Settings settings = null)
    {
        var (file, tag) = ES2File.Split(path, settings);
        var entry = ES2File.Read(file, true).Find(e => e.tag == tag);
        if (entry == null) throw new KeyNotFoundException("ES2: no tag '" + tag + "' in " + file);
        return ES2File.As<T>(entry);
    }

    public static bool Exists(string path, ES2Settings settings = null)
    {
        var (file, tag) = ES2File.Split(path, settings);
        if (tag == null) return File.Exists(ES2File.Full(file));
        var tags = ES2File.Read(file, false);
        return tags != null && tags.Exists(e => e.tag == tag);
    }

    public static void Delete(string path, ES2Settings settings = null)
    {
        var (file, tag) = ES2File.Split(path, settings);
        if (tag == null) { if (File.Exists(ES2File.Full(file))) File.Delete(ES2File.Full(file)); return; }
        var tags = ES2File.Read(file, false);
        if (tags != null && tags.RemoveAll(e => e.tag == tag) > 0) ES2File.Write(file, tags);
    }

    public static ES2Data LoadAll(string path, ES2Settings settings = null)
    {
        ES2Data data = new ES2Data();
        foreach (var e in ES2File.Read(ES2File.Split(path, settings).Item1, true))
            data.loadedData[e.tag] = ES2File.As<object>(e);
        return data;
    }

    public static void DeleteDefaultFolder()
    {
        if (Directory.Exists(Application.persistentDataPath)) Directory.Delete(Application.persistentDataPath, true);
        Directory.CreateDirectory(Application.persistentDataPath);
    }

    public static void SaveImage(Texture2D texture, string path)
    {
        string full = ES2File.Full(ES2File.Split(path, null).Item1);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        File.WriteAllBytes(full, texture.EncodeToPNG());
    }

    public static Texture2D LoadImage(string path)
    {
        Texture2D texture = new Texture2D(2, 2);
        texture.LoadImage(File.ReadAllBytes(ES2File.Full(ES2File.Split(path, null).Item1)));
        return texture;
    }
}

namespace ES2Types
{
    internal static class ES2File
    {
        public class Entry { public string tag, type, json; }

        internal static readonly JsonSerializerOptions json = new JsonSerializerOptions { IncludeFields = true, NumberHandling = JsonNumberHandling.AllowNamedFloatingPointLiterals };

        internal static (string, string) Split(string path, ES2Settings settings)
        {
            int q = path.IndexOf('?');
            string file = q < 0 ? path : path.Substring(0, q), tag = null;
            if (q >= 0)
                foreach (string p in path.Substring(q + 1).Split('&'))
                    if (p.StartsWith("tag=")) tag = p.Substring(4);
            return (file.Length == 0 && settings != null ? settings.file : file, tag);
        }

        internal static string Full(string file) { return Path.Combine(Application.persistentDataPath, file); }

        internal static List<Entry> Read(string file, bool mustExist)
        {
            string full = Full(file);
            if (!File.Exists(full))
            {
                if (mustExist) throw new FileNotFoundException("ES2: no file " + file, full);
                return null;
            }
            return File.ReadAllLines(full).Where(l => l.Length > 0).Select(l => l.Split('\t', 3))
                .Select(p => new Entry { tag = p[0], type = p[1], json = p[2] }).ToList();
        }

        internal static void Write(string file, List<Entry> tags)
        {
            string full = Full(file);
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllLines(full, tags.Select(e => e.tag + "\t" + e.type + "\t" + e.json));
        }

        internal static T As<T>(Entry e)
        {
            Type stored = Type.GetType(e.type) ?? AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(e.type)).FirstOrDefault(t => t != null);
            object v = stored == null ? null : JsonSerializer.Deserialize(e.json, stored, json);
            if (v is T || (v == null && stored != null && !typeof(T).IsValueType)) return (T)v;
            Type u = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
            if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(u) && !u.IsEnum)
                return (T)Convert.ChangeType(v, u, CultureInfo.InvariantCulture);
            return JsonSerializer.Deserialize<T>(e.json, json);
        }
    }
}
