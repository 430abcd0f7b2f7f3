/*
 * Rebuilds a list of language buttons by cloning a hidden prototype once for each localization
 * language the current territory allows.
 */
using System;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

class LanguageListUI : MonoBehaviour
{
	[SerializeField]
	private GameObject _languageButtonPrototype;

	private readonly List<GameObject> _buttons = new List<GameObject>();

	public void Setup(Action onLanguageSelected)
	{
		// Clones from an earlier Setup are destroyed first, so repeated calls don't stack
		// duplicates.
		foreach (GameObject button in _buttons)
		{
			Destroy(button);
		}

		_buttons.Clear();

		_languageButtonPrototype.SetActive(false);

		string[] languages = LocalizationManager.GetAllLanguages();

		foreach (string language in languages)
		{
			string languageCode = LocalizationManager.GetLanguageCode(language);

			if (!Utils.ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.IsLanguageAvailable(languageCode))
			{
				continue;
			}

			GameObject newButton = Instantiate(_languageButtonPrototype);
			newButton.transform.SetParent(_languageButtonPrototype.transform.parent, false);
			newButton.SetActive(true);
			// fromSettings is true when this list sits under a SettingsUI, which picks the
			// analytics event name.
			newButton.GetComponent<LanguageSelectorButton>().Setup(language, GetComponentInParent<SettingsUI>() != null, onLanguageSelected);
			_buttons.Add(newButton);
		}
	}
}
