/*
 * Builds the in-game prompt that points players to a separate shell app, taking its title name,
 * image and app page from the current territory config. Either button reports the prompt as shown
 * to the local notification manager; only the primary one then opens the platform app page.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using Utils;

public class ShellAppNotification : INotification
{
    private MessageBoxConfigs.MessageBoxConfig _messageInfo;

    public ShellAppNotification()
    {
        _messageInfo = ScriptableObjectSingleton<MessageBoxConfigs>.Instance.GetConfig("ShellAppNotification");
    }

    public string VehicleAssetName => string.Empty;
    public DateTime Date { get; private set; }
    public string LocalNotificationBody { get; private set; }

    public string InGameTitle => _messageInfo.GetTitleText(
        ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig._shellAppName);

    public string InGameBody => _messageInfo.GetBodyText();

    public string InGamePrimaryButtonText => _messageInfo.PrimaryButtonText;
    public string InGameSecondaryButtonText => _messageInfo.SecondaryButtonText;
    public bool HasSecondaryButton => _messageInfo.HasSecondaryButton;
    /// <summary>
    /// Color32 channels convert to 0–1 floats, giving roughly (0.93, 0.16, 0.14, 1).
    /// </summary>
    public Color FontColor => new Color32(236, 41, 36, 255);

    public string ForegroundImageName
    {
        get
        {
            var platform = "android";

            // The platform prefix is fixed, so a promo image name of "promo" resolves to "Shell
            // App Promo/android_promo".
            return string.Format("Shell App Promo/{0}_{1}", platform,
                ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig._shellAppPromoImageName);
        }
    }

    public void InGamePrimaryButtonAction()
    {
        // Called before the app page opens, as in the secondary action, so both buttons mark the
        // prompt as shown.
        SingletonBehaviour<LocalNotificationManager>.Instance.ShellAppNotificationShown();

        Debug.Log("Exit to shell app...");
        ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.OpenPlatformSpecificAppPage(
            "shell_app_notification");
    }

    public void InGameSecondaryButtonAction()
    {
        SingletonBehaviour<LocalNotificationManager>.Instance.ShellAppNotificationShown();

        // do nothing.
    }
}
