/*
 * Describes one notification about a vehicle: a date and body for a local notification, and the
 * title, buttons, image and font colour for showing it in game.
 */
using System;
using UnityEngine;

public interface INotification
{
    string VehicleAssetName { get; }
    DateTime Date { get; }
    string LocalNotificationBody { get; }

    string InGameTitle { get; }
    string InGameBody { get; }
    string InGamePrimaryButtonText { get; }
    string InGameSecondaryButtonText { get; }
    bool HasSecondaryButton { get; }
    string ForegroundImageName { get; }
    Color FontColor { get; }

    void InGamePrimaryButtonAction();
    void InGameSecondaryButtonAction();
}
