/*
 * Asks whether to run the race normally or in AR, then passes the stored event and vehicle with
 * the chosen mode to the caller's start callback.
 */
using System;
using UnityEngine;

internal class ARModeSelectUI : MonoBehaviour
{
    private Action<RaceEventConfig, VehicleConfig, GameController.RaceMode> _startRace;
    private RaceEventConfig _raceEventConfig;
    private VehicleConfig _vehicleConfig;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Show(Action<RaceEventConfig, VehicleConfig, GameController.RaceMode> startRace, RaceEventConfig raceEventConfig, VehicleConfig vehicleConfig)
    {
        _startRace = startRace;
        _raceEventConfig = raceEventConfig;
        _vehicleConfig = vehicleConfig;
        gameObject.SetActive(true);
        // A back press runs Hide instead, and the stack pops it on press.
        BackButtonUI.Instance.PushBackButtonAction("ARModeSelectUI", Hide);
    }

    public void NormalModeButtonPressed()
    {
        StartRace(GameController.RaceMode.Normal);
    }

    public void ARModeButtonPressed()
    {
        StartRace(GameController.RaceMode.AR);
    }

    private void StartRace(GameController.RaceMode raceMode)
    {
        // Hide was pushed as the back action, so it is popped first; this way the stack no longer
        // holds a hidden screen.
        BackButtonUI.Instance.PopBackButtonAction(Hide);
        Hide();
        _startRace(_raceEventConfig, _vehicleConfig, raceMode);
    }

    private void Hide()
    {
        gameObject.SetActive(false);
    }
}
