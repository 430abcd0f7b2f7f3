// Stand-in for Unity's Screen and skeletons of engine types that several stand-ins share (UnityEngine); each is
// completed in its own file.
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

    public partial class Sprite : Object
    {
        public Rect rect => new Rect(0, 0, 100, 100);
    }

    public partial class Texture : Object { }
    public partial class Texture2D : Texture { }
    public partial class Material : Object { }
    public partial class AudioClip : Object { }
    public partial class Camera : Behaviour { }
    public partial class Collider : Component { }
    public partial class Rigidbody : Component { }
}
