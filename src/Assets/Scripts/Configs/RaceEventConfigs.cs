/*
 * Holds a serialized list of race event configs plus payout dividers for lower places. Enabling
 * the asset indexes the events by internal name and numbers them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

class RaceEventConfigs : Utils.ScriptableObjectSingleton<RaceEventConfigs>
{
    [SerializeField]
    RaceEventConfig[] _raceEventConfigs = null;

    [SerializeField]
    int _CurrencyDivider2ndPlace = 2;
    public int CurrencyDivider2ndPlace => _CurrencyDivider2ndPlace;

    [SerializeField]
    int _CurrencyDivider3rdPlace = 4;
    public int CurrencyDivider3rdPlace => _CurrencyDivider3rdPlace;

    [SerializeField]
    int _CurrencyDividerAnyOtherPlace = 8;
    public int CurrencyDividerAnyOtherPlace => _CurrencyDividerAnyOtherPlace;

    Dictionary<string, RaceEventConfig> _raceEventConfigLookup = new Dictionary<string, RaceEventConfig>();

    void OnEnable()
    {
        int eventNumber = 1;
        foreach (var config in _raceEventConfigs)
        {
            _raceEventConfigLookup[config.InternalName] = config;
            // Event numbers start at 1 and follow array order, so the third entry gets 3.
            config.EventNumber = eventNumber++;
        }
    }

    public RaceEventConfig GetConfig(string internalName)
    {
        RaceEventConfig config;
        // TryGetValue leaves config null for an unknown name, so callers get null instead of an
        // exception.
        _raceEventConfigLookup.TryGetValue(internalName, out config);
        return config;
    }

    public static IEnumerable<string> Autocomplete()
    {
        // Lists every configured internal name, read through the singleton Instance.
        return RaceEventConfigs.Instance.Configs.Select(config => config.InternalName);
    }

    public RaceEventConfig[] Configs => _raceEventConfigs;
}
