/*
 * Opens and closes the vehicle customisation screen around the exterior colour picker. Show
 * subscribes to orbit camera vehicle events, so the picker is rebuilt and shown for each newly
 * activated vehicle and hidden when one is deactivated. Each picked colour is applied to the
 * vehicle as a preview and recorded through VehicleManager. Closing through the back button sends
 * analytics, unsubscribes, applies the final colour, then deactivates the screen and calls
 * onClose.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FluffyUnderware.DevTools.Extensions;
using UnityEngine;
using VehicleColorPicker;

public class CustomisationUI : SingletonBehaviour<CustomisationUI>
{
    [SerializeField] CurvedColorPickerUI _exteriorVehicleColorPickerUI;
    private Action _onClose;
    private GarageVehicle _currentVehicle;

    protected override void Awake()
    {
        base.Awake();
        
        // Starts hidden until Show activates it.
        gameObject.SetActive(false);
    }

    public void Show(Action onClose)
    {
        _onClose = onClose;
        // Activation must come before StartCoroutine below, because coroutines cannot start on an
        // inactive GameObject.
        gameObject.SetActive(true);
        BackButtonUI.Instance.PushBackButtonAction("Customisation", Back, BackButtonUI.SpriteType.Back, true);
        
        var orbitCamera = SingletonBehaviour<GarageController>.Instance.VehicleOrbitCamera;
        
        orbitCamera.OnVehicleActivated += OnVehicleChanged;
        orbitCamera.OnVehicleDeactivated += OnVehicleDeactivated;
        
        // Color picker - initial state on menu open
        _currentVehicle = orbitCamera.ActivateSpawnPoint.Vehicle;
        _exteriorVehicleColorPickerUI.Setup(_currentVehicle,OnColorSelected);
        StartCoroutine(ShowColorPickerAfterDelay());
    }

    void OnVehicleDeactivated(VehicleConfig obj)
    {
        _exteriorVehicleColorPickerUI.Hide();
    }

    void OnVehicleChanged(VehicleConfig vehicleConfig)
    {
        _currentVehicle = SingletonBehaviour<GarageController>.Instance.GetSpawnPoint(vehicleConfig).Vehicle;
        _exteriorVehicleColorPickerUI.Setup(_currentVehicle, OnColorSelected);
        _exteriorVehicleColorPickerUI.Show();
    }

    IEnumerator ShowColorPickerAfterDelay()
    {
        yield return new WaitForSeconds(0.2f);
        _exteriorVehicleColorPickerUI.Show();
    }


    void OnColorSelected(VehicleColor vehicleColor)
    {
        _currentVehicle.Colourer.SetColor(vehicleColor, false);
        SingletonBehaviour<VehicleManager>.Instance.SetVehicleColor(_currentVehicle.Config, vehicleColor);
    }
    
    private void Back()
    {
        Hide();
    }

    private void Hide()
    {
        // Ampersands become the word, so "Red & Black" is sent as "Red and Black".
        string color = _currentVehicle.Colourer.CurrentColor.Name.Replace("&", "and");

        AnalyticsSystem.SendEvent("vehicle_customised", new[]
        {
            new KeyValuePair<string, object>("vehicle_customised", _currentVehicle.Config.AssetName),
            new KeyValuePair<string, object>("colour_name", color)
        });

        AnalyticsSystem.SendEvent("customisation_colour_selected", new[]
        {
            new KeyValuePair<string, object>("colour_name", color)
        });

        var orbitCamera = SingletonBehaviour<GarageController>.Instance.VehicleOrbitCamera;
        // After this, vehicle changes no longer rebuild or re-show the picker.
        orbitCamera.OnVehicleActivated -= OnVehicleChanged;
        orbitCamera.OnVehicleDeactivated -= OnVehicleDeactivated;

        // Exit color picker
        _exteriorVehicleColorPickerUI.Deactivate();

        StartCoroutine(DeactivateAfterDelay());
    }

    private IEnumerator DeactivateAfterDelay()
    {
        // onClose runs only after the 0.3 second wait and the deactivation.
        yield return new WaitForSeconds(0.3f);
        gameObject.SetActive(false);
        _onClose.Invoke();
    }
}
