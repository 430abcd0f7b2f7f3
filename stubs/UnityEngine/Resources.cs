// Stand-in for Unity's Resources and TextAsset: assets under the build output's Resources folder, one instance per path.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();
        static readonly Dictionary<string, Func<GameObject>> _prefabs = new Dictionary<string, Func<GameObject>>();

        internal static string Folder = Path.Combine(AppContext.BaseDirectory, "Resources");

        internal static void RegisterPrefab(string path, Func<GameObject> build) => _prefabs[path] = build;

        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;

        public static Object Load(string path, Type type)
        {
            if (typeof(Component).IsAssignableFrom(type)) return (Load(path, typeof(GameObject)) as GameObject)?.GetComponent(type);
            var key = path + "|" + (type == typeof(GameObject) || type == typeof(TextAsset) || typeof(ScriptableObject).IsAssignableFrom(type) ? type.Name : "asset");
            if (!_loaded.TryGetValue(key, out var asset)) asset = _loaded[key] = Create(path, type, key);
            return asset;
        }

        static Object Create(string path, Type type, string key)
        {
            var file = Path.Combine(Folder, path);
            if (type == typeof(GameObject))
            {
                if (!_prefabs.TryGetValue(path, out var build)) return null;
                Engine._buildingAsset++;
                try
                {
                    return build();
                }
                finally
                {
                    Engine._buildingAsset--;
                }
            }
            if (type == typeof(TextAsset))
            {
                // Only .txt, .json and .bytes files are looked for; Unity also imports .xml, .csv,
                // .html, .yaml and other text files as TextAssets.
                foreach (var extension in new[] { ".txt", ".json", ".bytes" })
                    if (File.Exists(file + extension)) return new TextAsset(File.ReadAllBytes(file + extension));
                return null;
            }
            if (File.Exists(file + ".json"))
            {
                var asset = (Object)Serializer.New(type);
                asset.name = Path.GetFileName(path);
                _loaded[key] = asset;
                Serializer.Fill(asset, JObject.Parse(File.ReadAllText(file + ".json")));
                if (asset is ScriptableObject so)
                {
                    Engine.Send(so, "Awake");
                    Engine.Send(so, "OnEnable");
                }
                return asset;
            }
            if (typeof(ScriptableObject).IsAssignableFrom(type)) return null;
            // A path with no file still gives a fresh blank asset of the type; Unity's Load
            // returns null when nothing is at the path.
            var blank = (Object)Serializer.New(type);
            blank.name = Path.GetFileName(path);
            return blank;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { _bytes = System.Text.Encoding.UTF8.GetBytes(text); }
        internal TextAsset(byte[] bytes) { _bytes = bytes; }

        public string text => System.Text.Encoding.UTF8.GetString(_bytes);
        public byte[] bytes => _bytes;
        public override string ToString() => text;
    }
}
