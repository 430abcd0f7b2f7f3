using System;
using System.Collections.Generic;
using FluffyUnderware.DevTools.Extensions;
using I2.Loc;
using UnityEngine;
using System.Linq;

[Serializable]
public class TerritoryConfig
{
    [SerializeField] public string _territoryName;

    [SerializeField] private string[] _collectURLs;
    [SerializeField] private string[] _termsOfServiceURLs;
    [SerializeField] private string[] _privacyPolicyURLs;

    [SerializeField] public string _shellDriveAppURLiOS;
    [SerializeField] public string _shellDriveAppURLAndroid;
    
    [SerializeField] public string[] _availableLanguages;

    [SerializeField] public string _shellAppName;
    [SerializeField] public string _shellAppPromoImageName;

    [SerializeField] private ToyReleaseNotification[] _toyReleaseNotifications;

    public ToyReleaseNotification[] ToyReleaseNotifications
    {
        get { return _toyReleaseNotifications == null ? new ToyReleaseNotification[0] : _toyReleaseNotifications; }
    }

    public bool IsLanguageAvailable(string languageCode)
    {
        return _availableLanguages.Contains(languageCode);
    }

    public bool SupportsMultipleLanguages
    {
        get { return _availableLanguages.Length > 1; }
    }

    public string GetDefaultLanguage
    {
        get { return _availableLanguages[0]; }
    }
    
    public string CollectURL
    {
        get { return _collectURLs[_availableLanguages.IndexOf(LocalizationManager.CurrentLanguageCode)]; }
    }

    public string TermsOfServiceURL
    {
        get { return _termsOfServiceURLs[_availableLanguages.IndexOf(LocalizationManager.CurrentLanguageCode)]; }
    }

    public string PrivacyPolicyURL
    {
        get { return _privacyPolicyURLs[_availableLanguages.IndexOf(LocalizationManager.CurrentLanguageCode)]; }
    }

    /// <summary>
    /// This opens the store page of the Shell Drive App.
    /// </summary>
    /// <param name="source">the source field to add for analytics</param>
    public void OpenPlatformSpecificAppPage(string source)
    {
        AnalyticsSystem.SendEvent("shell_app_opened", new []
        {
            new KeyValuePair<string, object>("source", source)
        });
        Application.OpenURL(GetPlatformSpecificAppPage()); 
    }

    public string GetPlatformSpecificAppPage()
    {
#if UNITY_IOS
        return _shellDriveAppURLiOS;
#else
        return _shellDriveAppURLAndroid;
#endif
    }
}
