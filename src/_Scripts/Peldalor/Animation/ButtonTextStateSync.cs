/*
 * Colours a TextMeshPro label with the parent Button's normal or disabled colour whenever the
 * button's interactable flag changes, and logs each change.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class ButtonTextStateSync : MonoBehaviour {

    private TextMeshProUGUI _text;
    private Button _button;

    /// <summary>
    /// Starting at true means the label keeps its own colour until the button is first disabled;
    /// the log prints the previous flag because it runs before the update.
    /// </summary>
    private bool _interactable = true;

    private void Awake () {
        _text = GetComponent<TextMeshProUGUI>();
        _button = GetComponentInParent<Button>();
    }

    private void Update () {
        if (_button.interactable != _interactable) {
            _text.color = _button.interactable ? _button.colors.normalColor : _button.colors.disabledColor;
            Debug.Log("_interactable : " + _interactable + " _text.color: " + _text.color);
            _interactable = _button.interactable;
        }
    }
}
