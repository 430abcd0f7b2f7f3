// Stand-in for Unity's Input (UnityEngine): the pointer (mouse button 0, and one touch while held), keys and the wheel
// as the host sets them; down/up edges and the wheel last for the one frame after the host's change.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0,
        Escape = 27,
        R = 114,
        RightArrow = 275,
        LeftArrow = 276,
    }

    public enum DeviceOrientation
    {
        Unknown,
        Portrait,
        PortraitUpsideDown,
        LandscapeLeft,
        LandscapeRight,
        FaceUp,
        FaceDown,
    }

    public struct Touch
    {
        public Vector2 position;
    }

    public static class Input
    {
        static bool _held, _pressed, _released, _down, _up;
        static float _scroll;
        static readonly HashSet<KeyCode> _keys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _pressedKeys = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> _keysDown = new HashSet<KeyCode>();

        static Input()
        {
            Engine.OnFrameStart += () =>
            {
                _down = _pressed;
                _up = _released;
                _pressed = _released = false;
                _keysDown.Clear();
                _keysDown.UnionWith(_pressedKeys);
                _pressedKeys.Clear();
                mouseScrollDelta = new Vector2(0f, _scroll);
                _scroll = 0f;
            };
        }

        public static Vector3 mousePosition { get; private set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool simulateMouseWithTouches { get; set; } = true;
        public static Vector3 acceleration { get; internal set; } = new Vector3(0f, 0f, -1f);
        public static DeviceOrientation deviceOrientation { get; internal set; } = DeviceOrientation.LandscapeLeft;
        /// <summary>
        /// Counts a held mouse as one touch; in Unity a mouse never adds to touchCount or touches.
        /// </summary>
        public static int touchCount => _held ? 1 : 0;
        public static Touch[] touches => _held ? new[] { new Touch { position = mousePosition } } : new Touch[0];

        /// <summary>
        /// Buttons other than 0 always read false here, unlike Unity, which reports the right and
        /// middle buttons too.
        /// </summary>
        public static bool GetMouseButton(int button) => button == 0 && _held;
        public static bool GetMouseButtonDown(int button) => button == 0 && _down;
        public static bool GetMouseButtonUp(int button) => button == 0 && _up;
        public static bool GetKey(KeyCode key) => _keys.Contains(key);
        public static bool GetKeyDown(KeyCode key) => _keysDown.Contains(key);

        internal static void SetMouse(Vector2 position, bool held)
        {
            mousePosition = position;
            _pressed |= held && !_held;
            _released |= !held && _held;
            _held = held;
        }

        internal static void SetKey(KeyCode key, bool held)
        {
            if (!held) _keys.Remove(key);
            else if (_keys.Add(key)) _pressedKeys.Add(key);
        }

        internal static void Scroll(float dy) => _scroll += dy;
    }
}
