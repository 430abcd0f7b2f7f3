/*
 * Manages one vehicle slot: it spawns a vehicle from the shared GarageVehiclePool under its parent
 * transform, returns that vehicle to the pool on unload, and exposes the slot's camera spline and
 * select camera. Its picking activator is shown only while the slot is interactable and not the
 * active vehicle, and the active vehicle's LOD groups are pinned to full detail. Setup must run
 * before Activate, which aims the orbit camera at this slot.
 */
using System;
using FluffyUnderware.Curvy;
using UnityEngine;

internal class GarageVehicleSpawnPoint : MonoBehaviour {

	[SerializeField] private CurvySpline _cameraSpline = null;
	[SerializeField] private Transform _vehicleParent = null;
	[SerializeField] private GarageVehicleSpawnPointActivator _garageVehicleSpawnPointActivator = null;
	[SerializeField] private Camera _vehicleSelectCamera = null;

	private VehicleOrbitCamera _orbitCamera = null;
	private GameObject _vehicleGameObject = null;
	private bool _isInteractable = true;
	private bool _isActiveVehicle = false;
	private int _slotNumber;
	private string _gameArea;

    public VehicleConfig CurrentVehicleConfig { get; private set; }

    /// <summary>
    /// True once a vehicle object has been spawned; GarageController's load wait polls this.
    /// </summary>
    public bool IsVehicleLoaded {
		get { return VehicleGameObject != null; }
	}

	public GarageVehicle Vehicle { get; private set; }

	public Camera VehicleSelectCamera
	{
		get { return _vehicleSelectCamera; }
	}

	public CurvySpline Spline
	{
		get { return _cameraSpline; }
	}

	public GameObject VehicleGameObject {
		get { return _vehicleGameObject; }
		private set { _vehicleGameObject = value; }
	}

	private void Awake() {
		_vehicleSelectCamera.gameObject.SetActive(false);
	}

	/// <summary>
	/// The vehicle is taken from the pool and set up synchronously, so IsVehicleLoaded is already
	/// true, and the optional callback runs, before this returns.
	/// </summary>
	public void SpawnVehicle(VehicleConfig vehicleConfig, System.Action onVehicleLoaded = null) {
		CurrentVehicleConfig = vehicleConfig;

		VehicleGameObject = SingletonBehaviour<GarageVehiclePool>.Instance.InstantiateVehicle(vehicleConfig, _vehicleParent);
		Vehicle = VehicleGameObject.GetComponent<GarageVehicle>();
		Vehicle.Setup(vehicleConfig);

		if (onVehicleLoaded != null)
			onVehicleLoaded();
	}

	/// <summary>
	/// Returns the vehicle to the pool by its config, then clears every reference so the slot reads
	/// as empty to GarageController.OnVehicleAdded.
	/// </summary>
	public void UnloadVehicle() {
		if (CurrentVehicleConfig != null)
		{
			SingletonBehaviour<GarageVehiclePool>.Instance.ReturnVehicleToPool(CurrentVehicleConfig);
		}

		Vehicle = null;
		CurrentVehicleConfig = null;
		VehicleGameObject = null;
	}

    public bool Interactable
	{
		set
		{
			_isInteractable = value;
			UpdateInteractableState();
		}
	}

	public bool IsActiveVehicle
	{
		set
		{
			_isActiveVehicle = value;
			UpdateInteractableState();
		}
	}

	private void UpdateInteractableState() {
		_garageVehicleSpawnPointActivator.gameObject.SetActive(_isInteractable && !_isActiveVehicle);
		
		foreach (var lodGroup in GetComponentsInChildren<LODGroup>()) {
			// Level 0 forces full detail on the active vehicle; -1 hands the LOD groups back to
			// automatic selection.
			lodGroup.ForceLOD(_isActiveVehicle ? 0 : -1);
		}
	}

    public void Activate()
	{
		_orbitCamera.LookAtSpawnpoint(this);
		// Only slots set up with the "garage" area send this analytics event, which reports the
		// slot number passed to Setup.
		if(_gameArea == "garage") {
			AnalyticsSystem.SendEvent("vehicle_selected_in_garage", new[] { new System.Collections.Generic.KeyValuePair<string, object>("vehicle", _slotNumber) });
		}
	}

	public void Setup(VehicleOrbitCamera orbitCamera, int slotnumber, string gameArea)
	{
		_slotNumber = slotnumber;
		_orbitCamera = orbitCamera;
		_gameArea = gameArea;
	}
}
