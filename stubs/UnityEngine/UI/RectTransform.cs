// Stand-in for Unity's RectTransform and RectTransformUtility (UnityEngine): every canvas is a screen-space overlay,
// so world units are screen pixels (origin bottom-left) and a RectTransform without a RectTransform parent spans the
// Screen. anchoredPosition and localPosition are kept in step: the layout setters move localPosition (and the
// children's), and a localPosition changed through Transform (position, RotateAround, SetParent) is read back into
// anchoredPosition on the next RectTransform call or frame.
using System.Linq;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchoredPosition;
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);
        Vector3 _laidOut;

        static RectTransform()
        {
            Engine.OnFrameStart += () =>
            {
                foreach (var rt in Engine.AllComponents(true).OfType<RectTransform>()) rt.Apply(true);
            };
        }

        public RectTransform()
        {
            Apply(false);
        }

        public Vector2 anchorMin { get => m_AnchorMin; set => Change(ref m_AnchorMin, value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => Change(ref m_AnchorMax, value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => Change(ref m_SizeDelta, value); }
        public Vector2 pivot { get => m_Pivot; set => Change(ref m_Pivot, value); }

        public Vector2 anchoredPosition
        {
            get
            {
                Apply(true);
                return m_AnchoredPosition;
            }
            set => Change(ref m_AnchoredPosition, value);
        }

        public Rect rect
        {
            get
            {
                var size = Size;
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        Vector2 Size => _parent is RectTransform parent
            ? Vector2.Scale(parent.Size, m_AnchorMax - m_AnchorMin) + m_SizeDelta
            : new Vector2(Screen.width, Screen.height);

        public void GetWorldCorners(Vector3[] corners)
        {
            Sync();
            var r = rect;
            corners[0] = TransformPoint(new Vector3(r.x, r.y));
            corners[1] = TransformPoint(new Vector3(r.x, r.y + r.height));
            corners[2] = TransformPoint(new Vector3(r.x + r.width, r.y + r.height));
            corners[3] = TransformPoint(new Vector3(r.x + r.width, r.y));
        }

        // Brings this transform and its RectTransform ancestors up to date, so that world positions are right.
        internal void Sync()
        {
            (_parent as RectTransform)?.Sync();
            Apply(true);
        }

        // Places localPosition from the anchors; with readBack, a localPosition moved since the last layout first
        // sets anchoredPosition. A root is placed so that its rect covers the Screen.
        void Apply(bool readBack)
        {
            var parent = _parent as RectTransform;
            Vector2 reference = parent == null
                ? Vector2.Scale(m_Pivot, Size)
                : parent.rect.min + Vector2.Scale(parent.Size, m_AnchorMin + Vector2.Scale(m_AnchorMax - m_AnchorMin, m_Pivot));
            if (readBack && parent != null && (localPosition.x != _laidOut.x || localPosition.y != _laidOut.y))
                m_AnchoredPosition = new Vector2(localPosition.x - reference.x, localPosition.y - reference.y);
            var offset = parent == null ? Vector2.zero : m_AnchoredPosition;
            localPosition = new Vector3(reference.x + offset.x, reference.y + offset.y, localPosition.z);
            _laidOut = localPosition;
        }

        void ApplyTree(bool readBack)
        {
            Apply(readBack);
            foreach (var child in _children)
                if (child is RectTransform rt) rt.ApplyTree(readBack);
        }

        void Change(ref Vector2 field, Vector2 value)
        {
            (_parent as RectTransform)?.Sync();
            ApplyTree(true);
            field = value;
            ApplyTree(false);
        }
    }

    public static class RectTransformUtility
    {
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            rect.Sync();
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}
