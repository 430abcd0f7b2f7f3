/*
 * Describes a reward notification tied to one vehicle asset. The constructor stores the asset name
 * and time and fetches its message box config once, while the text properties look up the
 * vehicle's display name on each read to fill the localized device text and the in-game body.
 * Accepting it sends an analytics event, grants that vehicle, and tells the local notification
 * manager it was shown.
 */
using System;
using I2.Loc;
using UnityEngine;

public class ReengagmentRewardNotification : INotification
{
    private MessageBoxConfigs.MessageBoxConfig _messageInfo;

    public ReengagmentRewardNotification(string vehicleAssetName, DateTime date)
    {
        VehicleAssetName = vehicleAssetName;
        Date = date;

        // Fetched once per instance; every in-game text and button property below reads from this
        // cached config.
        _messageInfo =
            Utils.ScriptableObjectSingleton<MessageBoxConfigs>.Instance.GetConfig("ReengagmentRewardNotification");
    }

    public string VehicleAssetName { get; private set; }
    public DateTime Date { get; private set; }
    public string LocalNotificationBody
    {
        get
        {
            return string.Format(ScriptLocalization.Reengagement_Notification,
                Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(VehicleAssetName).Name);
        }
    }


    public string InGameTitle => _messageInfo.TitleText;

    public string InGameBody =>
        _messageInfo.GetBodyText(Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(VehicleAssetName).Name);

    public string InGamePrimaryButtonText => _messageInfo.PrimaryButtonText;
    public string InGameSecondaryButtonText => _messageInfo.SecondaryButtonText;
    public bool HasSecondaryButton => _messageInfo.HasSecondaryButton;

    /// <summary>
    /// Reading this throws, so callers must not ask this notification for a foreground image.
    /// </summary>
    public string ForegroundImageName => throw new InvalidOperationException();
    public Color FontColor => Color.white;

    public void InGamePrimaryButtonAction()
    {
        AnalyticsSystem.SendEvent("reengaged");

        SingletonBehaviour<VehicleManager>.Instance.AddVehicle(
            Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(VehicleAssetName),
            VehicleManager.PurchaseMethod.ReengagmentNotification);
        SingletonBehaviour<LocalNotificationManager>.Instance.ReengagmentRewardNotificationShown();
    }

    public void InGameSecondaryButtonAction()
    {
        throw new InvalidOperationException();
    }
}
