/*
 * One language entry shows the language name and marks it when it is the current localization
 * language. On click it saves the language as the stored override, applies it and reports the
 * switch to analytics.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using TMPro;
using UnityEngine;

class LanguageSelectorButton : MonoBehaviour
{
	[SerializeField]
	private TextMeshProUGUI _buttonText;
	[SerializeField]
	private GameObject _currentLanguageIndicator;

	private string _language;
	private Action _onClick;
	private bool _fromSettings;

	public void Setup(string languageName, bool fromSettings, Action onClick)
	{
		_language = languageName;
		_fromSettings = fromSettings;
		_onClick = onClick;
		_buttonText.text = languageName;

		if (_currentLanguageIndicator != null)
		{
			_currentLanguageIndicator.SetActive(LocalizationManager.CurrentLanguage == _language);
		}
	}

	public void OnClick()
	{
		// Read before any change so analytics gets both the old and the new language. Choosing the
		// current language again saves the override and calls back without reassigning the
		// language.
		string previousLanguage = LocalizationManager.CurrentLanguage;

		if (LocalizationManager.CurrentLanguage == _language)
		{
			PlayerPrefs.SetString("IXVIVANRacer/LanguageOverride", _language);
			_onClick();
		}
		else
		{
			PlayerPrefs.SetString("IXVIVANRacer/LanguageOverride", _language);
			LocalizationManager.CurrentLanguage = _language;
			_onClick();
		}

		AnalyticsSystem.SendEvent(_fromSettings ? "language_selected_in_settings" : "language_selected_on_start", new[] { new KeyValuePair<string, object>("new_language", LocalizationManager.CurrentLanguage), new KeyValuePair<string, object>("previous_language", previousLanguage) });
	}
}
