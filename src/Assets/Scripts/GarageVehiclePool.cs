/*
 * Keeps one instantiated vehicle per VehicleConfig, built from the prefab type last loaded, and
 * lends them out. InstantiateVehicle moves an entry from the idle map to the in-use map and
 * parents it; ReturnVehicleToPool moves it back under the pool and hides it. LoadVehicles must run
 * before any lending. Reloading with a different prefab type destroys only idle vehicles.
 */
using System;
using System.Collections.Generic;
using EVP;
using System.Linq;
using UnityEngine;
using I2.Loc;


class GarageVehiclePool : SingletonBehaviour<GarageVehiclePool>
{
    private VehicleConfig.PrefabType _prefabType;

    public VehicleConfig.PrefabType CurrentPrefabType
    {
        get
        {
            return _prefabType;
        }
        set
        {
            _prefabType = value;
        }
    }

    /// <summary>
    /// InstantiateVehicle and ReturnVehicleToPool move a config's entry between this idle map and
    /// the in-use map below.
    /// </summary>
    private Dictionary<VehicleConfig, GameObject> _vehicles = new Dictionary<VehicleConfig, GameObject>();
    private Dictionary<VehicleConfig, GameObject> _vehiclesInUse = new Dictionary<VehicleConfig, GameObject>();

    protected override void Awake()
    {
        base.Awake();

        // The pool root goes inactive, so every vehicle parented under it is inactive in the
        // hierarchy.
        gameObject.SetActive(false);
    }

    public void LoadVehicles(VehicleConfig.PrefabType prefabType)
    {
        // The early return depends on the idle count, so when no vehicle is idle, loading runs
        // again even for the same prefab type.
        if (_vehicles.Count > 0)
        {
            if (CurrentPrefabType != prefabType)
            {
                foreach (var v in _vehicles)
                {
                    GameObject.Destroy(v.Value);
                }

                _vehicles.Clear();
            }
            else
            {
                Debug.Log($"Not loading vehicles again - already loaded {prefabType} vehiceles");
                return;
            }
        }

        foreach (var config in Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.ConfigList)
        {
            var prefab = config.Load(prefabType);

            var gameObject = GameObject.Instantiate(prefab, transform, false);
            gameObject.SetLayerRecursively(LayerMask.NameToLayer("Vehicle"));
            
            // Each prefab needs a direct child named Shadow; otherwise Find returns null and
            // SetActive throws.
            var shadow = gameObject.transform.Find("Shadow");
            shadow.gameObject.SetActive(true);

			var vehicle = gameObject.GetComponent<GarageVehicle>();
			// GarageVehicle is added only when the prefab lacks one, so a component already on the
			// prefab is kept.
			if (vehicle == null)
			{
				gameObject.AddComponent<GarageVehicle>();
			}

            _vehicles.Add(config, gameObject);
        }

        Debug.Log($"Loaded {prefabType} vehicles into pool");
        CurrentPrefabType = prefabType;
    }

    public GameObject InstantiateVehicle(VehicleConfig vehicleConfig, Transform parent = null)
    {
        // A config missing from the idle map is either lent out already or was never loaded; both
        // cases throw here.
        if(_vehicles.ContainsKey(vehicleConfig) == false)
        {
            throw new InvalidOperationException("Can't use vehicle as already in use");
        }

        var gameObject = _vehicles[vehicleConfig];

        // With a parent, the vehicle is reset to the parent's origin with no rotation and unit
        // scale. Without one, it moves to the scene root and keeps its world pose.
        if (parent != null)
        {
            gameObject.transform.SetParent(parent, false);
            gameObject.transform.localPosition = Vector3.zero;
            gameObject.transform.localRotation = Quaternion.identity;
            gameObject.transform.localScale = Vector3.one;
        }
        else
        {
            gameObject.transform.SetParent(null);

        }
        gameObject.SetActive(true);

        _vehicles.Remove(vehicleConfig);
        _vehiclesInUse.Add(vehicleConfig, gameObject);

        return gameObject;
    }

    public void ReturnVehicleToPool(VehicleConfig vehicleConfig)
    {
        if(_vehiclesInUse.ContainsKey(vehicleConfig) == false)
        {
            throw new InvalidOperationException($"Can't return vehicle {vehicleConfig} to pool as not in use");
        }

        var gameObject = _vehiclesInUse[vehicleConfig];
        _vehiclesInUse.Remove(vehicleConfig);
        _vehicles.Add(vehicleConfig, gameObject);
	    // Reparented under the inactive pool and also deactivated itself, so it stays hidden until
	    // InstantiateVehicle reactivates it.
	    gameObject.transform.SetParent(this.transform, false);
        gameObject.gameObject.SetActive(false);
    }

    public void ReturnAllVehiclesToPool()
    {
        // Keys are copied first because ReturnVehicleToPool removes from _vehiclesInUse, and
        // changing a dictionary while enumerating it throws.
        foreach(var vehicleConfig in _vehiclesInUse.Keys.ToArray())
        {
            ReturnVehicleToPool(vehicleConfig);
        }
    }
}
