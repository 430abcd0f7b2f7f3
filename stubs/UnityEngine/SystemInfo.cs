// Stand-in for Unity's SystemInfo and QualitySettings (UnityEngine): the phone's model, OS and memory come from the
// device settings; its unique id is made once and kept there.
using System;
using Stubs;

namespace UnityEngine
{
    public static class SystemInfo
    {
        public static string deviceModel => Device.Get("deviceModel", "Stand-in Phone");
        public static string operatingSystem => Device.Get("operatingSystem", "Android OS 9 / API-28");
        public static int systemMemorySize => int.Parse(Device.Get("systemMemorySize", "4096"));
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;

        public static string deviceUniqueIdentifier
        {
            get
            {
                var id = Device.Get("deviceUniqueIdentifier", null);
                if (id == null) Device.Set("deviceUniqueIdentifier", id = Guid.NewGuid().ToString("N"));
                return id;
            }
        }
    }

    public static class QualitySettings
    {
        static int _level = 1;

        public static void SetQualityLevel(int index) => _level = index;
        public static int GetQualityLevel() => _level;
    }
}
