/*
 * Drives one garage vehicle button. SetupButton stores the config and press callback and reads
 * ownership once. UpdateState then runs on setup, on each IsActiveVehicle change and every frame:
 * it hides owned vehicles and sets the animator's IsActive and IsAffordable flags from
 * CurrencyManager and VehicleManager.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class GarageVehicleButton : MonoBehaviour
{
	private VehicleConfig _config;

	[SerializeField]
	private TextMeshProUGUI _vehicleSubNameText;
	[SerializeField]
	private Image _vehicleImage;

	private Animator _animator;

	private bool _isVehicleOwned;
	private bool _canAfford;

	private Action<VehicleConfig> _onButtonPressed;

	private bool _isActiveVehicle;
	public bool IsActiveVehicle
	{
		get { return _isActiveVehicle; }
		set
		{
			_isActiveVehicle = value;
			UpdateState();
		}
	}

	private void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	public void SetupButton(VehicleConfig config, Action<VehicleConfig> onButtonPressed)
	{
		_onButtonPressed = onButtonPressed;
		_config = config;
		_vehicleSubNameText.text = config.SubName;
		_isVehicleOwned = SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(_config);
		_vehicleImage.sprite = config.NameIcon;
		UpdateState();
	}

	/// <summary>
	/// Reads _config, so SetupButton must run before the first Update on an active button.
	/// </summary>
	private void UpdateState()
	{
		// Deactivating an owned vehicle's button stops Update, so it stays hidden until a later
		// SetupButton call finds the vehicle not owned.
		gameObject.SetActive(!_isVehicleOwned);

		if (isActiveAndEnabled)
		{
			_animator.SetBool("IsActive", IsActiveVehicle);
		}

		_canAfford = SingletonBehaviour<CurrencyManager>.Instance.CanAfford(_config.CurrencyCost);
		// && binds before ||, so a vehicle that is purchasable but unaffordable still yields true
		// when the app-unlock flag is set.
		bool nowShouldBeAffordable = _config.CanBePurchased && _canAfford || _config.CanBeUnlockedByInstallingShellApp;
		bool hasBeenViewedSinceItBecameAffordable = SingletonBehaviour<VehicleManager>.Instance.HasVehicleBeenViewedSinceItWasAffordable(_config);

		if (!nowShouldBeAffordable)
		{
			if (hasBeenViewedSinceItBecameAffordable)
			{
				SingletonBehaviour<VehicleManager>.Instance.MarkAsNotAffordable(_config);
			}
		}

		if (isActiveAndEnabled)
		{
			// Asks VehicleManager again instead of reusing the earlier result, so it picks up any
			// change from the MarkAsNotAffordable call.
			bool showAffordableIcon = nowShouldBeAffordable && !SingletonBehaviour<VehicleManager>.Instance.HasVehicleBeenViewedSinceItWasAffordable(_config);
			_animator.SetBool("IsAffordable", showAffordableIcon);
		}
	}

	private void Update()
	{
		UpdateState();
	}

	public void ButtonPressed()
	{
		_onButtonPressed(_config);
	}
}
