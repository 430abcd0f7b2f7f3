/*
 * Holds a serializable vehicle name and release timestamp and turns them into notification text: a
 * localized device message naming the vehicle, and an in-game message box from the shared config.
 * The release time is stored as a string and parsed again on every read of Date.
 */
using System;
using System.Globalization;
using I2.Loc;
using UnityEngine;

[Serializable]
public class ToyReleaseNotification : INotification
{
    [SerializeField]
    private string _vehicleName;
    [SerializeField]
    private string _releaseDate;

    private MessageBoxConfigs.MessageBoxConfig _messageInfo;

    public ToyReleaseNotification(string vehicleName)
    {
        _vehicleName = vehicleName;
        _messageInfo = Utils.ScriptableObjectSingleton<MessageBoxConfigs>.Instance.GetConfig("ToyReleaseNotification");
    }

    public string VehicleAssetName => _vehicleName;
    /// <summary>
    /// Parsed with the invariant culture; the z part is a signed hour offset. A null or mismatched
    /// string throws rather than giving a default date.
    /// </summary>
    public DateTime Date => DateTime.ParseExact(_releaseDate, "yyyy-MM-dd HH:mm:ss z", CultureInfo.InvariantCulture);

    public string LocalNotificationBody =>
        string.Format(ScriptLocalization.Vehicle_available_to_purchase,
            Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(VehicleAssetName).Name);


    public string InGameTitle => _messageInfo.TitleText;

    public string InGameBody =>
        _messageInfo.GetBodyText(Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(VehicleAssetName).Name);

    public string InGamePrimaryButtonText => _messageInfo.PrimaryButtonText;
    public string InGameSecondaryButtonText => _messageInfo.SecondaryButtonText;
    public bool HasSecondaryButton => _messageInfo.HasSecondaryButton;

    public string ForegroundImageName => throw new InvalidOperationException();
    public Color FontColor => Color.white;

    public void InGamePrimaryButtonAction()
    {
    }

    public void InGameSecondaryButtonAction()
    {
        throw new InvalidOperationException();
    }
}
