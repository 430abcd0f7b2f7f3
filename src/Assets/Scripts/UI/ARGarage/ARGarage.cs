/*
 * Runs the AR garage screen. Begin spawns an ARManager and a pooled vehicle for it to place, and
 * Update drives the place button and tips from the scanning state. PlaceVehicle locks the vehicle
 * and hands over to photo capture. End fades, destroys the manager and returns the vehicle to the
 * pool. End stays on the back-button stack while this screen shows.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

internal class ARGarage : SingletonBehaviour<ARGarage>
{
    [SerializeField] private ARManager _arManagerPrefab;
    [SerializeField] private PhotoCaptureUI _photoCaptureUI;
    [SerializeField] private Button _placeButton;
    [SerializeField] private ARTipsFading _tips;
    [SerializeField] private float _toyARScale = 43f;

    private ARManager _arManager;
    private VehicleConfig _vehicleConfig;
    private Action _onEnd;

    protected override void Awake()
    {
        base.Awake();
        // Starts inactive so that Update, which reads _arManager, runs only after Begin has set
        // it.
        gameObject.SetActive(false);
    }

    public void Begin(VehicleConfig vehicleConfig, Action onEnd)
    {
        _vehicleConfig = vehicleConfig;
        _onEnd = onEnd;
        gameObject.SetActive(true);

        _arManager = Instantiate(_arManagerPrefab);
        _arManager.Begin(true);
        _arManager.StartPlacingObject(SingletonBehaviour<GarageVehiclePool>.Instance.InstantiateVehicle(vehicleConfig), 1f);

        BackButtonUI.Instance.PushBackButtonAction("ARGarage", End);
    }

    private void Update()
    {
        ARManager.ScanningState currentState = _arManager.CurrentState;
        _placeButton.interactable = currentState == ARManager.ScanningState.PlacingObject;
        // The tips get the state's ordinal: Initializing 0, Scanning 1, PlacingObject 2,
        // ObjectPlaced 3.
        _tips._moveTips((int)currentState);
    }

    public void ToggleScale()
    {
        // Flips between life size and toy size: 43 becomes 1 and 1 becomes 43. Comparing with 1.01
        // rather than 1 keeps float noise from picking the wrong side.
        _arManager.ArToWorldScale = _arManager.ArToWorldScale > 1.01f ? 1f : _toyARScale;
    }

    public void PlaceVehicle()
    {
        _arManager.IsObjectLockedInPosition = true;
        BackButtonUI.Instance.PopBackButtonAction(End);
        gameObject.SetActive(false);
        _photoCaptureUI.Show(_vehicleConfig, OnPhotoCaptureClosed, PhotoCaptureUI.PhotoCaptureMode.AR, _arManager.ArToWorldScale);
    }

    private void OnPhotoCaptureClosed()
    {
        _arManager.IsObjectLockedInPosition = false;
        gameObject.SetActive(true);
        BackButtonUI.Instance.PushBackButtonAction("ARGarage", End);
    }

    private void End()
    {
        SingletonBehaviour<Fader>.Instance.FadeInThenOut(() =>
        {
            gameObject.SetActive(false);
            _arManager.End();
            SingletonBehaviour<GarageVehiclePool>.Instance.ReturnVehicleToPool(_vehicleConfig);
            _onEnd();
        });
    }
}
