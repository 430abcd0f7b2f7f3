/*
 * Colours an Image with the parent Button's normal or disabled colour from its ColorBlock, and
 * updates only when the button's interactable flag changes.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class ButtonImageStateSync : MonoBehaviour {

    private Image _image;
    private Button _button;

    /// <summary>
    /// Starting at true means the Image keeps its own colour until the button first becomes
    /// non-interactable.
    /// </summary>
    private bool _interactable = true;

    private void Awake () {
        _image = GetComponent<Image>();
        _button = GetComponentInParent<Button>();
    }

    private void Update () {
        if (_button.interactable != _interactable) {
            _image.color = _button.interactable ? _button.colors.normalColor : _button.colors.disabledColor;
            _interactable = _button.interactable;
        }
    }
}
