/*
 * Shows a titled currency amount and can count it down to zero over _countdownDuration seconds,
 * then run a callback. The value text puts a TextMeshPro sprite tag for the currency icon in front
 * of the number.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;

class PrizeAreaUI : MonoBehaviour
{
	[SerializeField] private TextMeshProUGUI _titleText;
	[SerializeField] private TextMeshProUGUI _valueText;
	[SerializeField] private Animator _animator;
	[SerializeField] private float _countdownDuration = 0.5f;

	private int _currentShownValue;
	private int _value;
	private string _currencyIcon;

	/// <summary>
	/// World position half the text's preferred width along its local x axis.
	/// </summary>
	public Vector3 ValueTextWorldPosition => _valueText.transform.TransformPoint(new Vector3(_valueText.preferredWidth / 2, 0, 0));

	public void Show(string key, string currencyIcon, int value)
	{
		_currencyIcon = currencyIcon;
		_value = value;
		_titleText.text = key;
		_currentShownValue = value;
		_value = value;
		UpdateValueText();

		_animator.SetTrigger("Show");
	}

	private void UpdateValueText()
	{
		_valueText.text = "<sprite name=\"" + _currencyIcon + "\">" + _currentShownValue;
	}

	public void StartCountdown(Action onComplete)
	{
		StartCoroutine(Countdown(onComplete));
	}

	private IEnumerator Countdown(Action onComplete)
	{
		var t = 0.0f;
		while (t < 1.0f)
		{
			t += Time.deltaTime * 1.0f / _countdownDuration;
			// With value 100 and t = 0.3 this shows 70. Once t passes 1, Lerp clamps, so the last
			// frame shows 0.
			_currentShownValue = Mathf.FloorToInt(Mathf.Lerp(_value, 0.0f, t));
			UpdateValueText();
			yield return null;
		}

		_currentShownValue = 0;
		onComplete();
	}
}
