/*
 * Serializable stat definitions with a value range and an icon, indexed by name in a singleton
 * that is rebuilt on each OnEnable. A repeated name keeps the later entry, and an unknown name
 * throws KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using FluffyUnderware.DevTools.Extensions;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using Utils;

[Serializable]
public class VehicleStatConfig
{
    [SerializeField] string _name;
    [SerializeField] int _minValue;
    [SerializeField] int _maxValue;
    [SerializeField] Sprite _icon;
    
    public string Name => _name;
    public int MinValue => _minValue;
    public int MaxValue => _maxValue;
    public Sprite Icon => _icon;

    /// <summary>
    /// The stat name doubles as the localization term passed to ScriptLocalization.Get.
    /// </summary>
    public string DisplayName => ScriptLocalization.Get(_name);
}

class VehicleStatConfigs : ScriptableObjectSingleton<VehicleStatConfigs>
{
    [SerializeField]
    List<VehicleStatConfig> _vehicleStatConfigs;
    Dictionary<string, VehicleStatConfig> _configLookup;
    
    void OnEnable()
    {
        _configLookup = new Dictionary<string, VehicleStatConfig>();
        foreach (var statConfig in _vehicleStatConfigs)
        {
            _configLookup[statConfig.Name] = statConfig;
        }
    }

    public VehicleStatConfig GetVehicleStatConfig(string name)
    {
        return _configLookup[name];
    }
}
