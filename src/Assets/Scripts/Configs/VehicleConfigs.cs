using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Utils;

class VehicleConfigs : ScriptableObjectSingleton<VehicleConfigs>
{
    [SerializeField] VehicleConfig[] _vehicleConfigs;

    private Dictionary<string, VehicleConfig> _vehicleConfigLookup = new Dictionary<string, VehicleConfig>();

    public VehicleConfig[] ConfigList => _vehicleConfigs;

    void OnEnable()
    {
        foreach (var vehicleConfig in _vehicleConfigs)
        {
            _vehicleConfigLookup[vehicleConfig.AssetName] = vehicleConfig;
        }
    }

    public VehicleConfig GetVehicleConfig(string assetName)
    {
        VehicleConfig config;
        _vehicleConfigLookup.TryGetValue(assetName, out config);
        return config;
    }

    public static IEnumerable<string> VehicleAutocomplete()
    {
        return Instance.ConfigList.Select(config => config.AssetName);
    }
}
