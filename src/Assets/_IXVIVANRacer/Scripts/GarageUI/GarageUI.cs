/*
 * Drives the garage screen's buttons and photo mode, passing each press to the GarageController
 * singleton and raising an event for shop presses. Setup subscribes to VehicleManager and hands
 * the orbit camera to the interaction handler, so both singletons must exist first. Show and Hide
 * set animator bools for the bars and the photo mode button. Hide deactivates the object a second
 * later, and Show cancels that pending step.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class GarageUI : SingletonBehaviour<GarageUI>
{
	/// <summary>
	/// None matches no button, so passing it with enabled false makes every button
	/// non-interactable.
	/// </summary>
	internal enum Buttons
	{
		None,
		Settings,
		Shop,
		ARMode,
		Customise,
		Race,
		PhotoMode
	}


	[SerializeField]
	private VehicleLogoUI _vehicleLogoUI;
	[SerializeField]
	private Button _shopButton;
	[SerializeField]
	private Button _arModeButton;
	[SerializeField]
	private Button _customiseButton;
	[SerializeField]
	private Button _raceButton;
	[SerializeField]
	private Button _photoModeButton;
	[SerializeField]
	private Button _settingsButton;
	[SerializeField]
	private Button _toyPromoButton;
	[SerializeField]
	private Animator _animator;
	[SerializeField]
	private GarageInteractionHandler _garageInteractionHandler;

	public event Action OnShopButtonPressed = delegate {  };

	/// <summary>
	/// Set while customising so TogglePhotoMode ignores background clicks; only Show clears it.
	/// </summary>
	private bool _photoModeDisabled;
	private bool _photoMode;

	public bool IsArModeButtonVisible
	{
		get { return _arModeButton.gameObject.activeSelf; }
	}

	protected override void Awake()
	{
		gameObject.SetActive(false);
		base.Awake();
		_garageInteractionHandler.OnBackgroundClicked += TogglePhotoMode;
	}

	public void Setup()
	{
		// Sets the starting shop state once, then the subscription refreshes it on each added
		// vehicle.
		UpdateShopButtonState(null);
		SingletonBehaviour<VehicleManager>.Instance.OnVehicleAdded += UpdateShopButtonState;
		_arModeButton.gameObject.SetActive(ARManager.ARSupportedState == ARManager.ARSupportState.Supported || ARManager.ARSupportedState == ARManager.ARSupportState.SupportedButNotInstalled);
		_garageInteractionHandler.Setup(SingletonBehaviour<GarageController>.Instance.VehicleOrbitCamera.Camera);
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();

		// Checked for null so teardown still works when the VehicleManager singleton no longer
		// exists.
		if (SingletonBehaviour<VehicleManager>.Instance != null)
		{
			SingletonBehaviour<VehicleManager>.Instance.OnVehicleAdded -= UpdateShopButtonState;
		}
	}

	private void UpdateShopButtonState(VehicleConfig vehicleConfig)
	{
		// Shown while any configured vehicle is unowned; with every vehicle owned, or an empty
		// list, Any returns false and the button hides.
		_shopButton.gameObject.SetActive(Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.ConfigList.Any(config => !SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(config)));
	}

	public void SetInteractiveStateOnAllButtonsExcept(Buttons buttonToEnabled, bool enabled)
	{
		// A button is interactable when enabled is true or it is the excepted one. (Race, false)
		// leaves only Race usable and (anything, true) enables all six; the toy promo button is
		// not changed.
		_shopButton.interactable = enabled || buttonToEnabled == Buttons.Shop;
		_arModeButton.interactable = enabled || buttonToEnabled == Buttons.ARMode;
		_customiseButton.interactable = enabled || buttonToEnabled == Buttons.Customise;
		_raceButton.interactable = enabled || buttonToEnabled == Buttons.Race;
		_photoModeButton.interactable = enabled || buttonToEnabled == Buttons.PhotoMode;
		_settingsButton.interactable = enabled || buttonToEnabled == Buttons.Settings;
	}

	public GameObject GetButtonGameObject(Buttons button)
	{
		switch (button)
		{
		case Buttons.None:
			return null;
		case Buttons.Settings:
			return _settingsButton.gameObject;
		case Buttons.Shop:
			return _shopButton.gameObject;
		case Buttons.ARMode:
			return _arModeButton.gameObject;
		case Buttons.Customise:
			return _customiseButton.gameObject;
		case Buttons.Race:
			return _raceButton.gameObject;
		case Buttons.PhotoMode:
			return _photoModeButton.gameObject;
		default:
			throw new ArgumentOutOfRangeException("button", button, null);
		}
	}

	public void SwitchToEventSelectScreen()
	{
		SingletonBehaviour<TutorialHandUI>.Instance.Hide();
		SingletonBehaviour<GarageController>.Instance.SwitchToEventSelectScreen(false);
	}

	public void CustomiseVehicle()
	{
		SingletonBehaviour<TutorialHandUI>.Instance.Hide();
		// Blocks photo mode toggling while customising.
		_photoModeDisabled = true;
		_animator.SetBool("BottomBarVisible", false);
		_animator.SetBool("PhotoModeButtonVisible", false);
		SingletonBehaviour<GarageController>.Instance.EnterCustomisationMode();
	}

	public void ShowVehicleInARMode()
	{
		SingletonBehaviour<GarageController>.Instance.ShowVehicleInARMode();
	}

	public void ShowShop()
	{
		OnShopButtonPressed();
		SingletonBehaviour<GarageController>.Instance.ShowShop();
	}

	public void ShareScreenshot()
	{
		SingletonBehaviour<GarageController>.Instance.ShareScreenshot();
	}

	public void Hide()
	{
		SingletonBehaviour<TutorialHandUI>.Instance.Hide();
		_animator.SetBool("BottomBarVisible", false);
		_animator.SetBool("TopBarVisible", false);
		_garageInteractionHandler.gameObject.SetActive(false);
		_animator.SetBool("PhotoModeButtonVisible", false);

		// A coroutine cannot start on an inactive object, so an already hidden screen only gets
		// the animator changes.
		if (isActiveAndEnabled)
		{
			StartCoroutine(DisableAfterDelay());
		}
	}

	private IEnumerator DisableAfterDelay() {
		yield return new WaitForSeconds(1.0f);
		gameObject.SetActive(false);
	}

	private void HideForPhotoMode()
	{
		// Unlike Hide, leaves the photo mode button and interaction handler active so another
		// background click can restore the bars.
		SingletonBehaviour<TutorialHandUI>.Instance.Hide();
		SingletonBehaviour<ProfileUI>.Instance.Hide();
		_animator.SetBool("BottomBarVisible", false);
		_animator.SetBool("TopBarVisible", false);
	}

	public void HideAllInstantly()
	{
		SingletonBehaviour<TutorialHandUI>.Instance.Hide();
		gameObject.SetActive(false);
	}

	public void ShowToyPromo()
	{
		SingletonBehaviour<GarageController>.Instance.ShowToyPromo(false);
	}

	public void Show()
	{
		// Cancels a DisableAfterDelay still pending from a recent Hide, which would otherwise
		// deactivate the screen just shown.
		StopAllCoroutines();

		// Points the tutorial hand at Race only outside the intro tutorial and until the event
		// select tutorial has been seen.
		if (!SingletonBehaviour<GameController>.Instance.InIntroTutorial && !SingletonBehaviour<TutorialManager>.Instance.HasTutorialBeenSeen("Event Select"))
		{
			SingletonBehaviour<TutorialHandUI>.Instance.ShowHand(TutorialHandUI.HandPosition.Race);
		}

		_photoModeDisabled = false;
		gameObject.SetActive(true);
		_animator.SetBool("BottomBarVisible", true);
		_animator.SetBool("TopBarVisible", true);
		_animator.SetBool("PhotoModeButtonVisible", true);
		_toyPromoButton.gameObject.SetActive(!SingletonBehaviour<GameController>.Instance.InIntroTutorial);
		_garageInteractionHandler.gameObject.SetActive(true);
		SingletonBehaviour<ProfileUI>.Instance.Show();
	}

	public void ShowVehicleUI(VehicleConfig vehicleConfig)
	{
		_vehicleLogoUI.Setup(vehicleConfig);
	}

	public void ShowSettingsUI()
	{
		// Show is handed over as the callback to run when settings are done.
		Hide();
		SingletonBehaviour<GarageController>.Instance.ShowSettingsUI(Show);
	}

	private void Update()
	{
		// Checked each frame: the settings button stays hidden whenever the back button is
		// visible.
		_settingsButton.gameObject.SetActive(!BackButtonUI.Instance.IsVisible);
	}

	public void TogglePhotoMode()
	{
		// Ignored while customising or in the intro tutorial; otherwise each call flips between
		// photo mode's hidden bars and the full Show state.
		if (_photoModeDisabled || SingletonBehaviour<GameController>.Instance.InIntroTutorial)
		{
			return;
		}

		if (!_photoMode)
		{
			HideForPhotoMode();
			_photoMode = true;
		}
		else
		{
			Show();
			_photoMode = false;
		}
	}
}
