/*
 * A singleton dialog filled from a named MessageBoxConfigs entry. Show sets the title, the
 * formatted body and the button labels, picks the one- or two-button layout and animates the box
 * in. Each button press animates the box out and runs that button's stored callback, if any, once.
 * A config with a secondary button requires a secondary callback, while the primary callback may
 * be null.
 */
using System;
using UnityEngine;
using TMPro;

class MessageBoxUI : SingletonBehaviour<MessageBoxUI>
{
    [SerializeField]
    private TextMeshProUGUI _titleText;
	[SerializeField]
	private TextMeshProUGUI _messageText;
	[SerializeField]
	private TextMeshProUGUI[] _primaryButtonTexts;
	[SerializeField]
	private TextMeshProUGUI[] _secondaryButtonTexts;
	[SerializeField]
	private GameObject _oneButtonLayout;
	[SerializeField]
	private GameObject _twoButtonLayout;
	[SerializeField]
	private Animator _animator;

	private Action _primaryButtonCallback;
	private Action _secondaryButtonCallback;

	protected override void Awake()
	{
		base.Awake();
	}

	public void Show(string messageBoxName, Action onPrimaryButtonPressed = null, Action onSecondaryButtonPressed = null, params object[] bodyArgs)
	{
        var config = MessageBoxConfigs.Instance.GetConfig(messageBoxName);
        // This check runs before any state changes, so a throwing call leaves the previous box's
        // callbacks and text in place.
        if (config.HasSecondaryButton && onSecondaryButtonPressed == null)
        {
            throw new InvalidOperationException("Message box " + messageBoxName + " has a secondary button but no callback was specified for it.");
		}

		_primaryButtonCallback = onPrimaryButtonPressed;
		_secondaryButtonCallback = onSecondaryButtonPressed;

		_titleText.text = config.TitleText;
		_messageText.text = config.GetBodyText(bodyArgs);
		// Every label in each array gets the same text, whichever layout ends up shown.
		foreach (var text in _primaryButtonTexts)
		{
			text.text = config.PrimaryButtonText;
		}
		foreach (var text in _secondaryButtonTexts)
		{
			text.text = config.SecondaryButtonText;
		}
		
		_oneButtonLayout.gameObject.SetActive(!config.HasSecondaryButton);
		_twoButtonLayout.gameObject.SetActive(config.HasSecondaryButton);

		_animator.SetBool("Visible", true);
	}

	public void PrimaryButtonPressed()
	{
		_animator.SetBool("Visible", false);

		if (_primaryButtonCallback != null)
		{
            // The callback is cleared before it runs, so a second press does nothing. A callback
            // that opens another box through Show keeps that box's new callbacks.
            Action copy = _primaryButtonCallback;
            _primaryButtonCallback = null;
            copy();
		}
	}

	public void SecondaryButtonPressed()
	{
		_animator.SetBool("Visible", false);

		if (_secondaryButtonCallback != null)
        {
            // Uses the same clear-before-call order as the primary button.
            Action copy = _secondaryButtonCallback;
            _secondaryButtonCallback = null;
            copy();
		}
	}
}
