// Stand-in for Unity's event system (UnityEngine.EventSystems): the pointer handler interfaces, PointerEventData, and
// the dispatch of the host's pointer down/move/up to them as Unity's input module does it.
using System;

namespace UnityEngine.EventSystems
{
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
    public interface IBeginDragHandler { void OnBeginDrag(PointerEventData eventData); }
    public interface IDragHandler { void OnDrag(PointerEventData eventData); }
    public interface IEndDragHandler { void OnEndDrag(PointerEventData eventData); }

    public class EventSystem : MonoBehaviour
    {
        public int pixelDragThreshold = 10;
    }

    public class PointerEventData
    {
        public Vector2 position { get; set; }
        public Vector2 delta { get; set; }
        public Vector2 pressPosition { get; set; }
        /// <summary>
        /// Always null in this stub; in Unity it is the event camera of the raycaster that found
        /// the pressed object.
        /// </summary>
        public Camera pressEventCamera => null;
    }

    internal static class Pointer
    {
        static PointerEventData _data;
        static GameObject _press, _drag, _click;
        static bool _dragging;

        internal static void Down(GameObject target, Vector2 screenPosition)
        {
            Input.SetMouse(screenPosition, true);
            _data = new PointerEventData { position = screenPosition, pressPosition = screenPosition };
            _dragging = false;
            _press = Find<IPointerDownHandler>(target);
            _drag = Find<IDragHandler>(target);
            _click = Find<IPointerClickHandler>(target);
            Send<IPointerDownHandler>(_press, h => h.OnPointerDown(_data));
        }

        internal static void Move(Vector2 screenPosition)
        {
            Moved(screenPosition, Input.GetMouseButton(0));
            if (_data == null || _drag == null) return;
            if (!_dragging)
            {
                var system = Object.FindObjectOfType<EventSystem>();
                // With no EventSystem in the scene this stub still dispatches pointer events,
                // using a threshold of 10; in Unity pointer events come only from an EventSystem's
                // input module.
                int threshold = system != null ? system.pixelDragThreshold : 10;
                if ((screenPosition - _data.pressPosition).sqrMagnitude < threshold * threshold) return;
                _dragging = true;
                Send<IBeginDragHandler>(_drag, h => h.OnBeginDrag(_data));
            }
            Send<IDragHandler>(_drag, h => h.OnDrag(_data));
        }

        internal static void Up(GameObject target, Vector2 screenPosition)
        {
            Moved(screenPosition, false);
            if (_data == null) return;
            Send<IPointerUpHandler>(_press, h => h.OnPointerUp(_data));
            var click = Find<IPointerClickHandler>(target);
            if (!_dragging && click != null && click == _click) Send<IPointerClickHandler>(click, h => h.OnPointerClick(_data));
            if (_dragging) Send<IEndDragHandler>(_drag, h => h.OnEndDrag(_data));
            _data = null;
        }

        static void Moved(Vector2 screenPosition, bool held)
        {
            if (_data != null)
            {
                _data.delta = screenPosition - _data.position;
                _data.position = screenPosition;
            }
            Input.SetMouse(screenPosition, held);
        }

        // The first object from go upwards with an active handler of type T.
        static GameObject Find<T>(GameObject go)
        {
            for (var t = go == null ? null : go.transform; t != null; t = t.parent)
                if (Handlers<T>(t.gameObject).Length > 0) return t.gameObject;
            return null;
        }

        static T[] Handlers<T>(GameObject go) =>
            Array.FindAll(go.GetComponents<T>(), h => !(h is Behaviour b) || b.isActiveAndEnabled);

        static void Send<T>(GameObject go, Action<T> action)
        {
            if (go == null) return;
            foreach (var handler in Handlers<T>(go))
            {
                try
                {
                    action(handler);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }
    }
}
