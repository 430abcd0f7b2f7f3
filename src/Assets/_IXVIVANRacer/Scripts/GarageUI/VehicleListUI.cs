/*
 * Builds one button per vehicle config from a hidden template and flags at most one of them as the
 * active vehicle. Presses go to the callback given to Setup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class GarageVehicleListUI : MonoBehaviour
{
	[SerializeField]
	private GarageVehicleButton _vehicleButtonTemplate;

	private Action<VehicleConfig> _onVehicleSelected;
	private readonly Dictionary<VehicleConfig, GarageVehicleButton> _vehicleButtons = new Dictionary<VehicleConfig, GarageVehicleButton>();
	private VehicleConfig _currentVehicleConfig;

	private void ButtonPressed(VehicleConfig vehicleConfig)
	{
		_onVehicleSelected(vehicleConfig);
	}

	public void SelectVehicleConfig(VehicleConfig vehicleConfig)
	{
		// Selecting the current config again does nothing, and null clears the flag on every
		// tracked button. A non-null config must come from the last Setup, or the dictionary
		// lookup throws.
		if (_currentVehicleConfig == vehicleConfig)
		{
			return;
		}

		if (_currentVehicleConfig != null)
		{
			_vehicleButtons[_currentVehicleConfig].IsActiveVehicle = false;
		}

		_currentVehicleConfig = vehicleConfig;

		if (_currentVehicleConfig != null)
		{
			_vehicleButtons[_currentVehicleConfig].IsActiveVehicle = true;
		}
	}

	public void Setup(VehicleConfig[] vehicleConfigs, Action<VehicleConfig> onVehicleSelected)
	{
		_vehicleButtonTemplate.gameObject.SetActive(false);
		_currentVehicleConfig = null;

		_onVehicleSelected = onVehicleSelected;

		foreach (KeyValuePair<VehicleConfig, GarageVehicleButton> kvp in _vehicleButtons)
		{
			Destroy(kvp.Value.gameObject);
		}

		_vehicleButtons.Clear();

		// A config repeated in the array overwrites its dictionary entry, so only its last clone
		// is tracked and later destroyed.
		foreach (VehicleConfig vehicleConfig in vehicleConfigs)
		{
			GameObject newButton = Instantiate(_vehicleButtonTemplate.gameObject);
			newButton.gameObject.SetActive(true);
			newButton.transform.SetParent(_vehicleButtonTemplate.transform.parent, false);

			GarageVehicleButton vehicleButton = newButton.GetComponent<GarageVehicleButton>();
			vehicleButton.SetupButton(vehicleConfig, ButtonPressed);
			_vehicleButtons[vehicleConfig] = vehicleButton;
		}

		gameObject.SetActive(true);
	}
}
