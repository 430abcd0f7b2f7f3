// Stand-in for Unity's UI base types (UnityEngine.UI): Graphic, Image, CanvasGroup, RectTransform.
using System;

namespace UnityEngine
{
    public partial class RectTransform : Transform
    {
    }

    public partial class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
    }
}

namespace UnityEngine.UI
{
    public partial class Graphic : MonoBehaviour
    {
        [SerializeField] Color m_Color = Color.white;

        public virtual Color color
        {
            get => m_Color;
            set => m_Color = value;
        }

        public RectTransform rectTransform => transform as RectTransform;
    }

    public partial class Image : Graphic
    {
    }
}
