using System;
using System.Collections.Generic;
using System.Linq;
using Assets.SimpleAndroidNotifications;
using I2.Loc;
using UnityEngine;
using Utils;

[Serializable]
internal class LocalNotificationManagerSaveData
{
    public DateTime _timeToAwardFreeVehicle;
    public bool _hasAlreadyAwardedFreeVehicle;

    public DateTime _lastAppLaunchTime;

    public bool _hasShownMobileLabNotification;
    public bool _hasShownShellAppNotification;
    public bool _isFirstAppLaunch;

    /// <summary>
    /// Each read builds a new instance from the current UTC clock, so the free-vehicle time is
    /// fixed at five days after defaults are first created, not after each launch.
    /// </summary>
    public static LocalNotificationManagerSaveData Default => new LocalNotificationManagerSaveData
    {
        _timeToAwardFreeVehicle = DateTime.UtcNow + LocalNotificationManager.TimeBeforeReengagementNotification,
        _lastAppLaunchTime = DateTime.UtcNow,
        _hasAlreadyAwardedFreeVehicle = false,
        _hasShownMobileLabNotification = false,
        _hasShownShellAppNotification = false,
        _isFirstAppLaunch = true
    };
}

/// <summary>
///     Schedules local push notifications when the application is backgrounded
///     or closed, and processes outstanding notifications when the application
///     is launched from a background / closed state
/// </summary>
internal class LocalNotificationManager : SingletonBehaviour<LocalNotificationManager>
{
    [SerializeField]
    private LocalizedString _reengagementNotificationText;

    /// <summary>
    /// Five days (days, hours, minutes, seconds). Default reads this, so it must be set before the
    /// first default save data is built to take effect.
    /// </summary>
    public static TimeSpan TimeBeforeReengagementNotification = new TimeSpan(5, 0, 0, 0);

    private LocalNotificationManagerSaveData _saveData;

    public event Action<INotification> OnShouldShowNotification = delegate { };

    // we do this cras because we can't rely on OnApplicationPaused being fired before we close the app (it's known to be quite unreliable)
    // so we register our local notifications on vehicle added. 
    public void RequestNotificationPermissions()
    {
        RegisterLocalNotifications();
    }

    public void Initialize(LocalNotificationManagerSaveData saveData)
    {
        _saveData = saveData;

        // Every vehicle added cancels and reschedules the full set of notifications, so the
        // pending notifications stay in step with what the player owns.
        SingletonBehaviour<VehicleManager>.Instance.OnVehicleAdded += delegate { RegisterLocalNotifications(); };
    }

    public void ReengagmentRewardNotificationShown()
    {
        _saveData._hasAlreadyAwardedFreeVehicle = true;

        SingletonBehaviour<SaveSystem>.Instance.Save();
    }

    public void MobileLabNotificationShown()
    {
        _saveData._hasShownMobileLabNotification = true;

        SingletonBehaviour<SaveSystem>.Instance.Save();
    }

    public void ShellAppNotificationShown()
    {
        _saveData._hasShownShellAppNotification = true;

        SingletonBehaviour<SaveSystem>.Instance.Save();
    }

    /// <summary>
    ///     This function is called when the user re-opens their app from
    ///     the background.
    /// </summary>
    public List<INotification> GetNotificationsToShow()
    {
        return new List<INotification>();
    }

    /// <summary>
    ///     This function is called whenever the player vacates the app, i.e.
    ///     By switching to a different app. This will be used to schedule
    ///     local push notifications that will activate specific actions
    ///     when the user re-opens the App (i.e. Gift a free vehicle, notify
    ///     the player of a new vehicle release, etc.)
    /// </summary>
    public List<INotification> GetNotificationsToSet()
    {
        // Called before Initialize, nothing is scheduled.
        if (_saveData == null)
            return new List<INotification>();

        var notifications = new List<INotification>();

        if (!_saveData._hasAlreadyAwardedFreeVehicle)
        {
            // If every vehicle is owned or none can be bought, no reward notification is added,
            // but the award flag stays false, so a later call can still add one.
            var vehicleToAward = GetNextVehicleToUnlock();
            if (vehicleToAward != null)
                notifications.Add(new ReengagmentRewardNotification(vehicleToAward.AssetName,
                    _saveData._timeToAwardFreeVehicle));
        }

        // Toy release notifications are added whatever the reward state is.
        notifications.AddRange(ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.ToyReleaseNotifications);

        return notifications;
    }

    private static VehicleConfig GetNextVehicleToUnlock()
    {
        var allVehicles = ScriptableObjectSingleton<VehicleConfigs>.Instance.ConfigList;

        // The first match in config list order is used. Returns null when there is none.
        var notOwnedPurchaseable = allVehicles.FirstOrDefault(config =>
            !SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(config) && config.CanBePurchased);
        Debug.Log("Next vehicle to unlock: " + (notOwnedPurchaseable == null ? string.Empty : notOwnedPurchaseable.Name));
        return notOwnedPurchaseable;
    }

    private void ClearAllExistingNotifications()
    {
        Debug.Log("Cancelling all local notifications");
        NotificationManager.CancelAll();
    }

    private void RegisterLocalNotifications()
    {
        // Cancelling first means repeated registrations replace the earlier ones instead of
        // stacking duplicates.
        ClearAllExistingNotifications();

        var notifications = GetNotificationsToSet();

        foreach (var notification in notifications)
        {
            // Both sides are in UTC, so the device's time zone does not shift the delay. For
            // example, a date 2 days ahead gives about 48 hours.
            var timeSpan = notification.Date.ToUniversalTime() - DateTime.UtcNow;

            // Past dates are skipped rather than fired at once.
            if (timeSpan.TotalMilliseconds < 0) continue; //dates in the past

            Debug.LogFormat("Scheduling local notification '{0}' to fire at {1} (in {2} hours)",
                notification.LocalNotificationBody, notification.Date.ToString("o"), timeSpan.TotalHours);
            SendNotification(timeSpan, "Space Explorers", notification.LocalNotificationBody, Color.white, true, true,
                false);
        }
    }

    private static void SendNotification(TimeSpan delay, string title, string message, Color32 bgColor,
        bool sound = true, bool vibrate = true, bool lights = true, string bigIcon = "")
    {
        NotificationManager.SendWithAppIcon(delay, title, message, bgColor, NotificationIcon.Star);
    }
}
