/*
 * Turns short pointer presses on its surface into scene picks: a release close to the press point
 * raycasts into the Pickable layer and calls OnPicked on whatever it hits, or fires
 * OnBackgroundClicked on a miss. Setup must supply the camera before any release.
 */
using UnityEngine;
using UnityEngine.EventSystems;

internal class GarageInteractionHandler : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    public System.Action OnBackgroundClicked = () => { };

    private Camera _camera;

    public void Setup(Camera camera) {
        _camera = camera;
    }

    public void OnPointerUp(PointerEventData eventData) {
        float dist = Vector2.Distance(eventData.pressPosition, eventData.position);
        // Counts as a tap when the pointer moved less than a twentieth of the screen width, such
        // as under 54 pixels on a screen 1080 pixels wide; longer drags are ignored.
        if (dist < Screen.width / 20f) {
            MouseUpAsButton();
        }
    }

    private void MouseUpAsButton() {
        var ray = _camera.ScreenPointToRay(Input.mousePosition);
        RaycastHit hit;

        // Anything farther than 100 units counts as background.
        int layerMask = LayerMask.GetMask("Pickable");
        
        if (Physics.Raycast(ray, out hit, 100.0f, layerMask)) {
            var pickable = hit.collider.GetComponent<IPickable>();
            pickable.OnPicked();
        }
        else {
            OnBackgroundClicked();
        }
    }

    /// <summary>
    /// Empty, but implementing IPointerDownHandler is what lets this object receive OnPointerUp.
    /// </summary>
    public void OnPointerDown(PointerEventData eventData) {
        
    }
}
