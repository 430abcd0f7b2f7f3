/*
 * Drives app startup. After analytics starts, it makes sure the main expansion (OBB) file is
 * present, fetching it from Google Play if it is missing and polling until its path resolves. It
 * then chooses the localisation language from a saved override, a selector, or the territory
 * default. From there it calls LoadNextScene, which initialises global systems and runs the
 * quality benchmark once. It then loads the Garage scene or starts the intro tutorial. The ARCore
 * permission and install coroutines end in LoadNextScene on each path, either directly or through
 * a message box button, and they store declined prompts in PlayerPrefs.
 */
using System.Collections;
using System.Collections.Generic;
using Cinemachine.Utility;
using GameAnalyticsSDK;
using GoogleARCore;
using I2.Loc;
using UnityEngine;
using Random = UnityEngine.Random;
using Utils;

class StartupController : MonoBehaviour
{
    [SerializeField]
    private TMPro.TextMeshProUGUI _progressText = null;
    [SerializeField]
    private LanguageSelectorUI _languageSelector = null;
    [SerializeField]
    private GameObject _statusWindow = null;
    [SerializeField]
    private ARCorePermissionRequesterUI _arCorePermissionRequester = null;
    [SerializeField]
    TextAsset _version = null;


    private void Start()
    {
        GameAnalytics.Initialize();
        Debug.unityLogger.logEnabled = false;
        Debug.Log("Version: " + _version.ToString());
        Debug.Log("Startup complete");
        // The status window stays hidden unless DownloadOBB reports something through ShowMessage.
        _statusWindow.SetActive(false);
        DownloadOBB();
    }

    private void SelectLanguage()
    {
        Debug.Log("Selecting language");
        LocalizationManager.UpdateSources();

        // Territories with only one language skip the selector and set the default language code
        // directly.
        if (ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.SupportsMultipleLanguages)
        {
            string language = PlayerPrefs.GetString("IXVIVANRacer/LanguageOverride");

            // A stored override wins. When there is none, the loading screen is hidden first so
            // the selector can be seen, and confirming a language continues startup after a 0.5
            // second delay.
            if (!string.IsNullOrEmpty(language))
            {
                LocalizationManager.CurrentLanguage = language;
                RequestCameraPermission();
            }
            else
            {
                SingletonBehaviour<LoadingScreen>.Instance.HideThen(() =>
                {
                    _languageSelector.Show(false, () => { RequestCameraPermission(0.5f); });
                });
            }
        }
        else
        {
            LocalizationManager.CurrentLanguageCode =
                ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentConfig.GetDefaultLanguage;
            RequestCameraPermission();
        }
    }

    /// <summary>
    /// No permission request happens here; the delay is only forwarded to LoadNextScene.
    /// </summary>
    public void RequestCameraPermission(float delay = 0f)
    {
        LoadNextScene(delay);
    }

    private void UpdateARCoreStatus()
    {
        StartCoroutine(UpdateARCoreState());
    }

    private IEnumerator UpdateARCoreState()
    {
        // In the editor, every device check is skipped.
        if (Application.isEditor)
        {
            LoadNextScene(0f);
            yield break;
        }

        if (!AndroidPermissionsManager.IsPermissionGranted("android.permission.CAMERA"))
        {
            // A stored denial suppresses the camera prompt on later launches, and a denial now
            // sets that flag.
            if (PlayerPrefs.GetInt("IXVIVANRacer/HasDeniedCameraPermission") == 1)
            {
                Debug.Log("Player has previously denied camera permission, skipping prompt");
                LoadNextScene(0f);
                yield break;
            }
            
            var permissionTask = AndroidPermissionsManager.RequestPermission("android.permission.CAMERA");
            yield return permissionTask.WaitForCompletion();
            var result = permissionTask.Result;
            if (!result.IsAllGranted)
            {
                PlayerPrefs.SetInt("IXVIVANRacer/HasDeniedCameraPermission", 1);
                Debug.Log("Camera permission not granted");
                LoadNextScene(0f);
                yield break;
            }
        }
        
        Debug.Log("Checking for ARCore Support...");
        var support = Session.CheckApkAvailability();
        // If the availability task is still incomplete after waiting, the status is treated as
        // unknown and startup continues.
        yield return support.WaitForCompletion();
        if (!support.IsComplete)
        {
            Debug.Log("Failed to get ARCore APK availability");
            LoadNextScene(0f);
            yield break;
        }
        else
        {
            Debug.Log("ARCore Support: "+support.Result);
        }
        // Only the not-installed and too-old states can prompt the player. Every other status,
        // including any result that falls to default, goes straight on.
        switch (support.Result)
        {
            default:
                LoadNextScene(0f);
                yield break;

            case ApkAvailabilityStatus.SupportedNotInstalled:
            case ApkAvailabilityStatus.SupportedApkTooOld:
                if (PlayerPrefs.GetInt("IXVIVANRacer/HasDeniedARCoreInstall") == 1)
                {
                    Debug.Log("Player has previously cancelled ARCore install, skipping prompt");
                    LoadNextScene(0f);
                    yield break;
                }
                
                // The first action starts the install. The cancel action records the refusal, so
                // the prompt is skipped on later launches.
                SingletonBehaviour<MessageBoxUI>.Instance.Show("ARCore Install", InstallARCore, () =>
                {
                    PlayerPrefs.SetInt("IXVIVANRacer/HasDeniedARCoreInstall", 1);
                    LoadNextScene(0f);
                });
                yield break;
            case ApkAvailabilityStatus.SupportedInstalled:
                LoadNextScene(0f);
                yield break;

            case ApkAvailabilityStatus.UnsupportedDeviceNotCapable:
                LoadNextScene(0f);
                yield break;
        }
    }

    private void InstallARCore()
    {
        StartCoroutine(InstallARCoreCoroutine());
    }

    private IEnumerator InstallARCoreCoroutine()
    {
        var installTask = Session.RequestApkInstallation(true);
        yield return installTask.WaitForCompletion();
        
        Debug.Log("ARCore install result: " + installTask.Result);
        switch (installTask.Result)
        {
            default:
                SingletonBehaviour<MessageBoxUI>.Instance.Show("ARCore Error", () => LoadNextScene(0f));
                yield break;

            // A Requested result leads to a second call with false. Success then loads on
            // directly, and any other result first shows an error box.
            case ApkInstallationStatus.Requested:
                var installTask2 = Session.RequestApkInstallation(false);
                yield return installTask2.WaitForCompletion();
                
                Debug.Log("ARCore 'requested' install result: " + installTask2.Result);
                if (installTask2.Result == ApkInstallationStatus.Success)
                {
                    LoadNextScene(0f);
                }
                else
                {
                    SingletonBehaviour<MessageBoxUI>.Instance.Show("ARCore Error", () => LoadNextScene(0f));
                }
                yield break;
            // Success breaks out to the LoadNextScene after the switch.
            case ApkInstallationStatus.Success:
                break;
            case ApkInstallationStatus.ErrorDeviceNotCompatible:
            case ApkInstallationStatus.ErrorAndroidVersionNotSupported:
                SingletonBehaviour<MessageBoxUI>.Instance.Show("ARCore Not Supported", () => LoadNextScene(0f));
                yield break;
            // A user decline continues silently and, unlike the earlier cancel, stores no flag.
            case ApkInstallationStatus.ErrorUserDeclined:
                LoadNextScene(0f);
                yield break;
        }

        LoadNextScene(0f);
    }

    /// <summary>
    /// Each call runs GlobalStartup.Initialise and starts its own coroutine.
    /// </summary>
    void LoadNextScene(float delay = 0f)
    {
        Debug.Log("Loading next scene");
        GlobalStartup.Initialise();

        // When the benchmark has not run, the delay is spent before the benchmark and the scene
        // load that follows uses none.
        if (!SingletonBehaviour<QualityManager>.Instance.HasRunBenchmark)
        {
            StartCoroutine(RunBenchmarkAfterDelay(delay));
        }
        else
        {
            StartCoroutine(LoadSceneAfterDelay(delay));
        }
    }

    private IEnumerator RunBenchmarkAfterDelay(float delay)
    {
        // The loading screen is shown before the wait, so it covers the benchmark.
        SingletonBehaviour<LoadingScreen>.Instance.Show();
        yield return new WaitForSeconds(delay);
        
        Debug.Log("Running benchmark");
        SingletonBehaviour<Benchmark>.Instance.RunBenchmark(() =>
        {
            Debug.Log("Benchmark complete");
            StartCoroutine(LoadSceneAfterDelay());
        });
    }

    private static IEnumerator LoadSceneAfterDelay(float delay = 0f)
    {
        yield return new WaitForSeconds(delay);

        // Only the Garage branch shows the loading screen here. Otherwise, control passes to
        // GameController's intro tutorial.
        if (SingletonBehaviour<TutorialManager>.Instance.HasTutorialBeenSeen("Startup"))
        {
            SingletonBehaviour<LoadingScreen>.Instance.Show();
            UnityEngine.SceneManagement.SceneManager.LoadScene("Garage");
        }
        else
        {
            SingletonBehaviour<GameController>.Instance.StartIntroTutorial();
        }
    }
    
    void DownloadOBB()
    {
        string expPath = GooglePlayDownloader.GetExpansionFilePath ();
        // A null path stops startup here with a message, because LoadLevel is never started.
        if (expPath == null)
        {
            Debug.Log("No external storage!");
            ShowMessage("No external storage.");
        }
        else
        {
            Debug.Log("Expansion file path: " + expPath);
            // The fetch starts only when the main OBB is missing, but LoadLevel is started in both
            // cases and waits for the path.
            if (GooglePlayDownloader.GetMainOBBPath (expPath) == null) {
                Debug.Log("Fetching OBB");
                ShowMessage("Downloading expansion file from Google Play... This may take a while.");
                GooglePlayDownloader.FetchOBB ();
            }
            StartCoroutine(LoadLevel(expPath));
        }
    }

    protected IEnumerator LoadLevel(string StoragePath)
    {
        string mainPath;

        // Polls every half second with no limit. The do-while always waits once, even when the
        // file is already present.
        do {
            Debug.Log("Waiting mainPath...");
            yield return new WaitForSeconds(0.5f);
            mainPath = GooglePlayDownloader.GetMainOBBPath (StoragePath);
        } while (mainPath == null);

        Debug.Log("Got OBB path "+mainPath+" Loading Garage");
        
        SelectLanguage();
    }
    
    /// <summary>
    /// Nothing in this class hides the window again once it is shown.
    /// </summary>
    void ShowMessage(string text) {
        _statusWindow.SetActive(true);
        _progressText.text = text;
    }
};
