/*
 * Tracks the player's garage: which vehicles are owned, each one's exterior colour name, and
 * per-vehicle flags for being viewed since it became affordable. All of this lives in a save-data
 * object that Initialise must receive before any query runs. Vehicles are matched by config asset
 * name, and every method that changes data calls SaveSystem.Save straight away. AddVehicle sends
 * analytics, appends an entry with the default colour and notifies OnVehicleAdded listeners, and a
 * console command wraps it to grant vehicles as a cheat.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opencoding.CommandHandlerSystem;
using UnityEngine;

[Serializable]
public class VehicleSaveData
{
    public string _vehicleName;
    public string _exteriorColor;
    public DateTime _lastScanTime;
}

[Serializable]
public class VehicleManagerSaveData
{
    public System.Collections.Generic.List<VehicleSaveData> _vehicleSaveData;
    /// <summary>
    /// Keyed by asset name; a missing key reads as false.
    /// </summary>
    public System.Collections.Generic.Dictionary<string, bool> _hasViewedSinceBeingAbleToAfford;

    public static VehicleManagerSaveData Default
    {
        get
        {
            var newData = new VehicleManagerSaveData();
            newData._vehicleSaveData = new System.Collections.Generic.List<VehicleSaveData>();
            newData._hasViewedSinceBeingAbleToAfford = new System.Collections.Generic.Dictionary<string, bool>();

            return newData;
        }
    }
}

class VehicleManager : SingletonBehaviour<VehicleManager>
{
    VehicleManagerSaveData _saveData;
    /// <summary>
    /// Starts as an empty delegate so Invoke works with no subscribers.
    /// </summary>
    public Action<VehicleConfig> OnVehicleAdded = (arg) => {  };

    protected override void Awake()
    {
        base.Awake();
        // Exposes the [CommandHandler] methods below, such as the AddVehicle command, to the
        // command console.
        CommandHandlers.RegisterCommandHandlers(this);
    }

    public void Initialise(VehicleManagerSaveData saveData)
    {
        _saveData = saveData;
    }

    public bool IsVehicleOwned(VehicleConfig config)
    {
        return _saveData._vehicleSaveData.Any(vsd => vsd._vehicleName == config.AssetName);
    }

    public VehicleColor GetPlayerExteriorVehicleColor(VehicleConfig config)
    {
        var vehicleSaveData = GetVehicleSaveData(config);
        if (vehicleSaveData == null)
        {
            // The message lists the names of all owned vehicles to help trace the mismatch.
            throw new InvalidOperationException("Couldn't find vehicle " + config + " in save data - have " + _saveData._vehicleSaveData.Select(x => x._vehicleName).ToCommaSeparatedString());
        }

        string playerExteriorVehicleColorName = vehicleSaveData._exteriorColor;
        
        var playerExteriorColor = VehicleColourConfig.Instance.GetColor(playerExteriorVehicleColorName);
        // A stored colour name that the colour config no longer resolves falls back to the
        // vehicle's default colour.
        if (playerExteriorColor == null)
        {
            return config.DefaultExteriorColor;
        }

        return playerExteriorColor;
    }

    VehicleSaveData GetVehicleSaveData(VehicleConfig config)
    {
        return _saveData._vehicleSaveData.FirstOrDefault(vsd => vsd._vehicleName == config.AssetName);
    }

    public VehicleConfig[] OwnedVehicleList
    {
        get
        {
            // The order follows the save list, which is the order vehicles were acquired.
            return _saveData._vehicleSaveData
                .Select(vehSaveData => VehicleConfigs.Instance.GetVehicleConfig(vehSaveData._vehicleName))
                .ToArray();
        }
    }

    public bool HasVehicleBeenViewedSinceItWasAffordable(VehicleConfig config)
    {
        bool hasViewed;
        // TryGetValue leaves false when the name has no entry.
        _saveData._hasViewedSinceBeingAbleToAfford.TryGetValue(config.AssetName, out hasViewed);
        return hasViewed;
    }

    public void MarkAsViewedSinceBeingAffordable(VehicleConfig config)
    {
        _saveData._hasViewedSinceBeingAbleToAfford[config.AssetName] = true;
        SingletonBehaviour<SaveSystem>.Instance.Save();
    }
    
    public void MarkAsNotAffordable(VehicleConfig config)
    {
        _saveData._hasViewedSinceBeingAbleToAfford[config.AssetName] = false;
        SingletonBehaviour<SaveSystem>.Instance.Save();
    }

    internal enum PurchaseMethod { Bought, Scanned, Cheat, ReengagmentNotification}

    public void AddVehicle(VehicleConfig config, PurchaseMethod purchaseMethod)
    {
        if (IsVehicleOwned(config))
        {
            throw new InvalidOperationException("Vehicle already owned: " + config);
        }
        
        // The count sent is the number owned before this vehicle is added.
        AnalyticsSystem.SendEvent("vehicle_acquired", new[] { new KeyValuePair<string, object>("method", purchaseMethod.ToString().ToLower()), new KeyValuePair<string, object>("vehicle", config.AssetName) }, OwnedVehicleList.Length);

        // Fires when this addition completes the set; for example, with 9 owned and 10 configs, 9
        // + 1 equals 10.
        if (OwnedVehicleList.Length + 1 == VehicleConfigs.Instance.ConfigList.Length)
        {
            AnalyticsSystem.SendEvent("all_vehicles_acquired", new[] { new KeyValuePair<string, object>("method", purchaseMethod.ToString().ToLower()), new KeyValuePair<string, object>("vehicle", config.AssetName) });
        }
        
        VehicleSaveData newVehicleData = new VehicleSaveData
        {
            _vehicleName = config.AssetName,
            _exteriorColor = config.DefaultExteriorColorName,
        };
        
        _saveData._vehicleSaveData.Add(newVehicleData);
        
        SingletonBehaviour<SaveSystem>.Instance.Save();
        OnVehicleAdded.Invoke(config);
    }
    
    [CommandHandler]
    void AddVehicle([Autocomplete(typeof(VehicleConfigs), "VehicleAutocomplete")] string name)
    {
        var config = VehicleConfigs.Instance.GetVehicleConfig(name);

        // Checking here logs an error instead of letting the public AddVehicle throw.
        if (IsVehicleOwned(config))
        {
            Debug.LogError("Vehicle " + name + " is already owned");
            return;
        }

        AddVehicle(config, PurchaseMethod.Cheat);
    }

    public void SetVehicleColor(VehicleConfig vehicleConfig, VehicleColor vehicleColor)
    {
        var saveData = GetVehicleSaveData(vehicleConfig);
        // The vehicle must already be owned; otherwise the lookup returns null.
        saveData._exteriorColor = vehicleColor.Name;
        SingletonBehaviour<SaveSystem>.Instance.Save();
    }
}
