/*
 * Scales the EventSystem's drag threshold by screen density. For example, a base of 6 at 420 dpi
 * gives 12 pixels. An unknown dpi of 0 falls back to the base density, which keeps the threshold
 * at 6.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragCorrector : MonoBehaviour
{
    [SerializeField]
    private float _baseThreshold = 6.0f;
    [SerializeField]
    private int _basePixelsPerInch = 210;

    private void Start()
    {
        int pixelDragThreshold = (int)(_baseThreshold * (Screen.dpi > 0 ? Screen.dpi : _basePixelsPerInch) / _basePixelsPerInch);
        EventSystem system = GetComponent<EventSystem>();
        if (system)
        {
            system.pixelDragThreshold = pixelDragThreshold;
        }
    }
}
