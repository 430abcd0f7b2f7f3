// Stand-in for Unity's Screen, SleepTimeout, Sprite (a blank 100x100 picture) and AudioClip (UnityEngine).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; internal set; } = 1920;
        public static int height { get; internal set; } = 1080;
        public static float dpi => 420f;
        public static int sleepTimeout { get; set; }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
    }

    public class Sprite : Object
    {
        public Rect rect => new Rect(0, 0, 100, 100);
    }

    public class AudioClip : Object { }
}
