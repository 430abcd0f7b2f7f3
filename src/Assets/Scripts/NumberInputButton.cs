/*
 * Sends its serialized integer to a callback on pointer down; Setup must be called first, or
 * presses are ignored.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class NumberInputButton : MonoBehaviour, IPointerDownHandler
{
    System.Action<int> _callback;

    [SerializeField]
    int _input = 1;

    public void Setup(System.Action<int> callback)
    {
        _callback = callback;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        if (_callback != null)
            _callback(_input);
    }
}
