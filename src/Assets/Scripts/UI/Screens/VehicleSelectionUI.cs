/*
 * Lists the player's owned vehicles as buttons and previews the chosen one through its garage
 * spawn point's selection camera. When Race is pressed, it passes that vehicle and the stored race
 * event to the callback. Show turns on garage rendering for this screen and pushes the back
 * action. BackButtonPressed undoes both and then calls the back callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal class VehicleSelectionUI : MonoBehaviour
{
    [SerializeField] private Button _vehicleButtonTemplate;
    [SerializeField] private TextMeshProUGUI _selectedVehicleText;

    private readonly List<Button> _vehicleButtons = new List<Button>();
    private Action _onBack;
    private RaceEventConfig _raceEventConfig;
    private Action<VehicleConfig, RaceEventConfig> _onVehicleSelected;
    private VehicleConfig _selectedVehicle;
    private Camera _selectCamera;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Show(Action onBack, RaceEventConfig raceEventConfig, Action<VehicleConfig, RaceEventConfig> onVehicleSelected)
    {
        _onBack = onBack;
        _raceEventConfig = raceEventConfig;
        _onVehicleSelected = onVehicleSelected;
        gameObject.SetActive(true);
        SingletonBehaviour<GarageController>.Instance.ToggleForRenderingVehiclesForVehicleSelectionUI(true);

        // The template stays hidden and is used only as the clone source. Buttons from an earlier
        // Show are destroyed so that each owned vehicle appears once.
        _vehicleButtonTemplate.gameObject.SetActive(false);
        foreach (var button in _vehicleButtons)
        {
            Destroy(button.gameObject);
        }
        _vehicleButtons.Clear();

        var ownedVehicles = SingletonBehaviour<VehicleManager>.Instance.OwnedVehicleList;
        foreach (var vehicleConfig in ownedVehicles)
        {
            var button = Instantiate(_vehicleButtonTemplate, _vehicleButtonTemplate.transform.parent, false);
            button.name = "Vehicle " + vehicleConfig.AssetName;
            button.GetComponentInChildren<TextMeshProUGUI>(true).text = vehicleConfig.FullName;
            // The loop variable is fresh on each iteration, so each listener previews its own
            // vehicle.
            button.onClick.AddListener(() => PreviewVehicle(vehicleConfig));
            button.gameObject.SetActive(true);
            _vehicleButtons.Add(button);
        }

        var garageVehicle = SingletonBehaviour<GarageController>.Instance.VehicleOrbitCamera.ActiveVehicleConfig;
        // Keeps the vehicle already shown in the garage if it is owned, else uses the first owned
        // one, so Show expects at least one owned vehicle.
        PreviewVehicle(ownedVehicles.Contains(garageVehicle) ? garageVehicle : ownedVehicles[0]);

        BackButtonUI.Instance.PushBackButtonAction("VehicleSelectionUI", BackButtonPressed);
    }

    private void PreviewVehicle(VehicleConfig vehicleConfig)
    {
        _selectedVehicle = vehicleConfig;
        _selectedVehicleText.text = vehicleConfig.FullName;
        SetSelectCamera(SingletonBehaviour<GarageController>.Instance.GetSpawnPoint(vehicleConfig).VehicleSelectCamera);
    }

    private void SetSelectCamera(Camera selectCamera)
    {
        // Only one selection camera is active at a time: the previous one is switched off first,
        // and passing null just switches it off.
        if (_selectCamera != null)
        {
            _selectCamera.gameObject.SetActive(false);
        }

        _selectCamera = selectCamera;
        if (_selectCamera != null)
        {
            _selectCamera.gameObject.SetActive(true);
        }
    }

    public void RaceButtonPressed()
    {
        _onVehicleSelected(_selectedVehicle, _raceEventConfig);
    }

    private void BackButtonPressed()
    {
        SetSelectCamera(null);
        SingletonBehaviour<GarageController>.Instance.ToggleForRenderingVehiclesForVehicleSelectionUI(false);
        gameObject.SetActive(false);
        _onBack();
    }
}
