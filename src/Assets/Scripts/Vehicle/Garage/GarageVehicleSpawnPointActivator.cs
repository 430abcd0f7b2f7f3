/*
 * Acts as the pick target for a spawn point: when tapped through IPickable it activates the parent
 * spawn point, but only if that spawn point currently holds a vehicle.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class GarageVehicleSpawnPointActivator : MonoBehaviour, IPickable {

	private GarageVehicleSpawnPoint _garageVehicleSpawnPoint = null;

	private void Awake()
	{
		_garageVehicleSpawnPoint = GetComponentInParent<GarageVehicleSpawnPoint>();
	}

	public void OnPicked() {
		if (_garageVehicleSpawnPoint.CurrentVehicleConfig != null)
		{
			_garageVehicleSpawnPoint.Activate();
		}
	}
}
