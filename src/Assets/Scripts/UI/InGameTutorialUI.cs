/*
 * Shows a tutorial message panel and calls the caller's onHidden action as it closes. The panel
 * closes on a screen tap, or, when button text is given, only through the button. The animator's
 * "Visible" flag drives visibility, and the object starts inactive.
 */
using System;
using DG.Tweening;
using TMPro;
using UnityEngine;

internal class InGameTutorialUI : SingletonBehaviour<InGameTutorialUI>
{
    [SerializeField]
    private TextMeshProUGUI _message;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private GameObject _button;
    [SerializeField]
    private TextMeshProUGUI _buttonText;
    [SerializeField]
    private TextMeshProUGUI _tapToContinue;
    private Action _onHidden;

    protected override void Awake()
    {
        base.Awake();
        // Stays hidden until the first Show.
        gameObject.SetActive(false);
    }

    public void Show(string message, Action onHidden)
    {
        Show(message, null, onHidden);
    }

    public void Show(string message, string buttonText, Action onHidden)
    {
        gameObject.SetActive(true);
        _onHidden = onHidden;
        _message.text = message;
        _animator.SetBool("Visible", true);

        // With no button text the tap-to-continue hint shows and the button hides; otherwise
        // _button and _buttonText must be assigned.
        if (string.IsNullOrEmpty(buttonText))
        {
            if (_tapToContinue != null)
            {
                _tapToContinue.gameObject.SetActive(true);
            }

            if (_button != null)
            {
                _button.gameObject.SetActive(false);
            }
        }
        else
        {
            if (_tapToContinue != null)
            {
                _tapToContinue.gameObject.SetActive(false);
            }

            _button.gameObject.SetActive(true);
            _buttonText.text = buttonText;
        }
    }

    public void ScreenTapped()
    {
        // While the button is showing, taps are ignored, so only ButtonPressed can close the
        // panel.
        if (_button != null && _button.gameObject.activeSelf)
        {
            return;
        }

        _onHidden?.Invoke();
        Hide();
    }

    public void ButtonPressed()
    {
        _onHidden?.Invoke();
        Hide();
    }

    private void Hide()
    {
        // Only clears the animator flag; the GameObject itself stays active.
        _animator.SetBool("Visible", false);
    }

    public Vector3 ButtonWorldPosition { get { return _button.transform.position; } }
}
