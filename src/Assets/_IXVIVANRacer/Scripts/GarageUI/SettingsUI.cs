/*
 * Settings panel with the build version text, a language list, audio toggles and territory links.
 * Show stores the close callback, turns off the garage camera and pushes Hide as the back button
 * action. Hide runs the callback, turns the camera back on and animates the panel out.
 */
using UnityEngine;
using UnityEngine.UI;

class SettingsUI : MonoBehaviour
{
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private TMPro.TextMeshProUGUI _versionNumberText;
	[SerializeField]
	private TextAsset _versionNumberTextAsset;
	[SerializeField]
	private LanguageListUI _languageList;
	[SerializeField]
	private Toggle _musicToggle;
	[SerializeField]
	private Toggle _soundEffectsToggle;

	private System.Action _onHide;

	private void Awake()
	{
		_versionNumberText.text = _versionNumberTextAsset.text;
	}

	public void Show(System.Action onHide)
	{
		_onHide = onHide;
		SingletonBehaviour<GarageController>.Instance.DisableCamera();
		// Rebuilt after each selection through LanagugeSelected, so the current-language marker
		// follows the new choice.
		_languageList.Setup(LanagugeSelected);
		BackButtonUI.Instance.PushBackButtonAction("SettingsUI", Hide, BackButtonUI.SpriteType.Back, true);
		gameObject.SetActive(true);
		_animator.SetBool("Visible", true);
		// Each time the panel opens, the toggles are set to the AudioManager's stored state.
		_musicToggle.isOn = SingletonBehaviour<AudioManager>.Instance.MusicEnabled;
		_soundEffectsToggle.isOn = SingletonBehaviour<AudioManager>.Instance.SoundEffectsEnabled;
	}

	private void Hide()
	{
		_onHide();
		SingletonBehaviour<GarageController>.Instance.EnableCamera();
		_animator.SetBool("Visible", false);
	}

	private void LanagugeSelected()
	{
		_languageList.Setup(LanagugeSelected);
	}

	public void ShowTermsOfService()
	{
		Application.OpenURL(Utils.ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.TermsOfServiceURL);
	}

	public void ShowPrivacyPolicy()
	{
		Application.OpenURL(Utils.ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.PrivacyPolicyURL);
	}

	public void MusicToggled(bool enabled)
	{
		SingletonBehaviour<AudioManager>.Instance.MusicEnabled = enabled;
	}

	public void SoundEffectsToggled(bool enabled)
	{
		SingletonBehaviour<AudioManager>.Instance.SoundEffectsEnabled = enabled;
	}
}
