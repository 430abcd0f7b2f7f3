/*
 * Performs one-time app setup: keeps the screen awake, lets touches act as the mouse, and gives
 * each manager its section of the SaveSystem save file, with the tutorial manager last.
 */
using UnityEngine;

public static class GlobalStartup
{
    private static bool _initialized;

    public static void Initialise()
    {
        // Later calls return at once; the flag is set only after every manager has initialised.
        if (_initialized)
        {
            return;
        }

        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        Input.simulateMouseWithTouches = true;

        SaveSystem saveSystem = SaveSystem.Instance;

        VehicleManager.Instance.Initialise(saveSystem.SaveFile._vehicleManagerSaveData);
        LocalNotificationManager.Instance.Initialize(saveSystem.SaveFile._localNotificationManagerSaveData);
        MetadataManager.Instance.Initialize(saveSystem.SaveFile._metadataManagerSaveData);
        CurrencyManager.Instance.Initialise(saveSystem.SaveFile._currencyManagerSaveData);
        RaceResultsManager.Instance.Initialize(saveSystem.SaveFile._raceResultsManagerSaveData);

        // do this last since it has some event hooks and we dont want things firing before we finish initialisation

        TutorialManager.Instance.Initialise(saveSystem.SaveFile._tutorialManagerSaveData);

        _initialized = true;
    }

}
