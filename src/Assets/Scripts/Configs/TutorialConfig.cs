/*
 * Exposes inspector-set tutorial data through read-only properties: a race event config, a vehicle
 * asset name, lists of vehicle and colour names, two prefabs and a starting currency amount.
 * Callers receive the stored arrays themselves, not copies.
 */
using UnityEngine;
using Utils;

class TutorialConfig : ScriptableObjectSingleton<TutorialConfig>
{
    [SerializeField] RaceEventConfig _tutorialRaceConfig;
    [SerializeField] string _tutorialVehicleAssetName;
    [SerializeField] GameObject _firstRaceTutorialCutscenePrefab;
    [SerializeField] string[] _tutorialVehicles;
    [SerializeField] string[] _tutorialColours;
    [SerializeField] GameObject _garageTutorialIntroPrefab;
    [SerializeField] int _initialCurrencyReward;

    public RaceEventConfig RaceEventConfig => _tutorialRaceConfig;
    public string TutorialVehicleAssetName => _tutorialVehicleAssetName;
    public GameObject FirstRaceTutorialCutscenePrefab => _firstRaceTutorialCutscenePrefab;
    public GameObject GarageTutorialIntroPrefab => _garageTutorialIntroPrefab;
    public string[] TutorialVehicles => _tutorialVehicles;
    public string[] TutorialColours => _tutorialColours;
    public int InitialCurrencyReward => _initialCurrencyReward;
}
