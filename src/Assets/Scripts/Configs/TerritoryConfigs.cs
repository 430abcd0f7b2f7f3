/*
 * Holds every territory's config and picks the current one by the name stored as the text of an
 * assigned asset, read in OnEnable.
 */
using System.Linq;
using UnityEngine;
using Utils;

public class TerritoryConfigs : ScriptableObjectSingleton<TerritoryConfigs>
{
    [SerializeField] private TextAsset _currentTerritoryConfigFile;
    [SerializeField] private System.Collections.Generic.List<TerritoryConfig> _territoryConfigs;
    
    [System.NonSerialized] private TerritoryConfig _currentConfig;
    
    public string CurrentTerritoryName { get; private set; }

    public TerritoryConfig CurrentConfig
    {
        get
        {
            if (_currentConfig == null)
            { 
                // Resolved once and cached; First throws InvalidOperationException if no config
                // has that name.
                _currentConfig = _territoryConfigs.First(config => config._territoryName == CurrentTerritoryName);
            }

            return _currentConfig;
        }
    }

    void OnEnable()
    {
        CurrentTerritoryName = _currentTerritoryConfigFile.text;
    }
}
