// Stand-in for the phone itself: what the user allows when asked and what the device supports, per the settings in
// device.json in the data folder (the tests write it); a permission granted when asked is kept there.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace Stubs
{
    internal static class Device
    {
        static Dictionary<string, string> _settings;

        static string FilePath => Path.Combine(Application.DataPath, "device.json");

        static Dictionary<string, string> Settings =>
            _settings ??= File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath)) : new Dictionary<string, string>();

        public static string Get(string key, string fallback) => Settings.TryGetValue(key, out var value) ? value : fallback;

        public static void Set(string key, string value)
        {
            Settings[key] = value;
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Settings));
        }
    }
}
