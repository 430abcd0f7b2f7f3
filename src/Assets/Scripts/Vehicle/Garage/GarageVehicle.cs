/*
 * Prepares a garage vehicle model: it records the config and colours the model with the player's
 * chosen exterior colour if the vehicle is owned, or with the config's default colour if it is
 * not.
 */
using UnityEngine;

internal class GarageVehicle : MonoBehaviour {
	
	public VehicleColourer Colourer { get; private set; }
	public VehicleConfig Config { get; private set; }
	
	public void Setup(VehicleConfig vehicleConfig) {
	    Config = vehicleConfig;
		// Reuses a VehicleColourer already on the object and adds one only if none is there, so
		// setting up the same object again adds no extra components.
		Colourer = gameObject.GetComponent<VehicleColourer>();
		if (Colourer == null)
		{
			Colourer = gameObject.AddComponent<VehicleColourer>();
		}

		if (SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(vehicleConfig))
		{
		    Colourer.Setup(vehicleConfig, SingletonBehaviour<VehicleManager>.Instance.GetPlayerExteriorVehicleColor(vehicleConfig), false);
		}
		else
		{
		    Colourer.Setup(vehicleConfig, vehicleConfig.DefaultExteriorColor, false);
		}
	}
}
