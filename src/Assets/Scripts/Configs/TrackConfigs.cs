/*
 * Indexes track configs by asset name in OnEnable. A repeated name keeps the later entry, and
 * GetConfig throws KeyNotFoundException for an unknown name.
 */
using System.Collections.Generic;
using UnityEngine;
using Utils;

internal class TrackConfigs : ScriptableObjectSingleton<TrackConfigs>
{
    [SerializeField] TrackConfig[] _trackConfigs;
    
    private Dictionary<string, TrackConfig> _trackConfigLookup = new Dictionary<string, TrackConfig>();

    void OnEnable()
    {
        foreach (var trackConfig in _trackConfigs)
        {
            _trackConfigLookup[trackConfig.AssetName] = trackConfig;
        }
    }

    public TrackConfig GetConfig(string assetName)
    {
        return _trackConfigLookup[assetName];
    }
}
