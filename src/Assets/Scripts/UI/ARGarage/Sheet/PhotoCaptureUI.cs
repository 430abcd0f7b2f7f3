/*
 * Presents a sheet for a captured vehicle from which the player can save the current screen to the
 * photo library or share it. Show must run first, since it stores the vehicle, completion
 * callback, capture mode and AR scale that the other methods read. Both actions log an analytics
 * event, then run a coroutine that hides the on-screen buttons, writes the frame as a JPEG to the
 * temporary cache and hands its path on; saving then passes through a permission check that may
 * prompt the player or retry. The back button animates the sheet out, invokes the completion
 * callback and deactivates it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;

internal class PhotoCaptureUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _marketingText;

    [SerializeField]
    private GameObject _buttons;

    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private VehicleLogoUI _vehicleLogoUI;

    [Header("Localisation Strings")]
    [SerializeField]
    private I2.Loc.LocalizedString _marketingString;
    [SerializeField]
    private I2.Loc.LocalizedString _appNameString;

    private Action _onComplete;
    private PhotoCaptureMode _photoCaptureMode;
    private VehicleConfig _capturedVehicle;
    private float _arToWorldScale;

    private void Awake()
    {
        // Starts hidden; only Show activates the object.
        gameObject.SetActive(false);
    }

    public void Show(VehicleConfig vehicleConfig, Action onComplete, PhotoCaptureMode captureMode, float arToWorldScale)
    {
        _capturedVehicle = vehicleConfig;
        _onComplete = onComplete;
        _marketingText.text = _marketingString.ToString(vehicleConfig.FullName);
        gameObject.SetActive(true);

        // Registers BackButton under this key so the system back action closes the sheet.
        BackButtonUI.Instance.PushBackButtonAction("PhotoCaptureUI", BackButton);
        _animator.SetBool("Visible", true);

        _vehicleLogoUI.Setup(vehicleConfig);
        _photoCaptureMode = captureMode;
        _arToWorldScale = arToWorldScale;
    }

    public void SaveImage()
    {
        if (_photoCaptureMode == PhotoCaptureMode.AR)
        {
            // Scales below 1.01 are tagged real_life: a scale of 1.0 or 1.005 gives real_life,
            // while 1.5 gives scaled.
            AnalyticsSystem.SendEvent("argarage_image_saved", new KeyValuePair<string,object>("vehicle", _capturedVehicle.AssetName), new KeyValuePair<string, object>("scale", _arToWorldScale < 1.01f ? "real_life" : "scaled"));
        }
        else
        {
            AnalyticsSystem.SendEvent("image_saved", new KeyValuePair<string, object>("vehicle", _capturedVehicle.AssetName));
        }

        TakeScreenshotAndSaveToTemp((filePath) =>
        {
            var permissions = NativeGallery.CheckPermission();
            HandlePermissions(permissions, filePath);
        });
    }

    public void Share()
    {
        if (_photoCaptureMode == PhotoCaptureMode.AR)
        {
            AnalyticsSystem.SendEvent("argarage_image_shared", new KeyValuePair<string, object>("vehicle", _capturedVehicle.AssetName), new KeyValuePair<string, object>("scale", _arToWorldScale < 1.01f ? "real_life" : "scaled"));
        }
        else
        {
            AnalyticsSystem.SendEvent("image_shared", new KeyValuePair<string, object>("vehicle", _capturedVehicle.AssetName));
        }

        TakeScreenshotAndSaveToTemp((filePath) =>
        {
            new NativeShare().AddFile(filePath).Share();
        });
    }

    private void HandlePermissions(NativeGallery.Permission permissions, string temporaryFilenameForImage, int attempts = 0)
    {
        // The count rises only when a save reports a non-granted result: the first call passes 0,
        // a failed save recurses with 1, and a second failed save reaches 2 and shows the failure
        // message instead of retrying.
        if (attempts >= 2)
        {
            MessageBoxUI.Instance.Show("Failed to save photo to photo library");
            return;
        }

        switch (permissions)
        {
            case NativeGallery.Permission.ShouldAsk:
                // Confirming asks the OS for permission and re-enters this method with the answer,
                // with the attempt count starting again at 0.
                MessageBoxUI.Instance.Show("Photo library access required", () => RequestPhotoLibraryPermission(temporaryFilenameForImage), SaveComplete);
                break;
            case NativeGallery.Permission.Denied:
                if (NativeGallery.CanOpenSettings())
                {
                    MessageBoxUI.Instance.Show("Open settings to allow photo library access", OpenSettings, SaveComplete);
                }
                else
                {
                    MessageBoxUI.Instance.Show("No photo library access", SaveComplete);
                }
                break;
            case NativeGallery.Permission.Granted:
                // The gallery file is named from the localized app name plus the local time as
                // yyyyMMddHHmmss, so saves in different seconds get distinct names.
                var saveResult = NativeGallery.SaveImageToGallery(temporaryFilenameForImage, _appNameString.ToString(), _appNameString.ToString() + "_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".jpg");
                if (saveResult != NativeGallery.Permission.Granted)
                {
                    HandlePermissions(saveResult, temporaryFilenameForImage, attempts + 1);
                }
                else
                {
                    MessageBoxUI.Instance.Show("Photo saved", SaveComplete);
                }
                break;
            default:
                // Any permission value other than the three handled here is treated as a
                // programming error.
                throw new InvalidOperationException();
        }
    }

    private void OpenSettings()
    {
        NativeGallery.OpenSettings();
    }

    private void TakeScreenshotAndSaveToTemp(Action<string> onScreenshotComplete)
    {
        StartCoroutine(TakeScreenshotAndSaveToTempCoroutine(onScreenshotComplete));
    }

    public void BackButton()
    {
        _animator.SetBool("Visible", false);
        StartCoroutine(HideAfterDelay());
    }

    /// <summary>
    /// Clearing Visible first gives the animator 0.3 s before the object is deactivated; the
    /// completion callback runs just before deactivation.
    /// </summary>
    private IEnumerator HideAfterDelay()
    {
        yield return new WaitForSeconds(0.3f);

        _onComplete.Invoke();
        gameObject.SetActive(false);
    }

    private void SaveComplete()
    {
    }

    private void RequestPhotoLibraryPermission(string temporaryFilePath)
    {
        var result = NativeGallery.RequestPermission();
        HandlePermissions(result, temporaryFilePath);
    }

    private IEnumerator TakeScreenshotAndSaveToTempCoroutine(Action<string> onImageCaptured)
    {
        BackButtonUI.Instance.SetBackButtonVisibility(false);
        _buttons.gameObject.SetActive(false);

        // Waiting for the end of the frame lets the hidden buttons drop out of the rendered image
        // and makes ReadPixels read the finished frame buffer.
        yield return new WaitForEndOfFrame();

        var ss = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
        ss.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
        ss.Apply();

        // Every capture writes to the same temporary file, so the callback must use it before
        // another capture replaces its contents.
        var filePath = Path.Combine(Application.temporaryCachePath, "IXVIVAN M Racers.jpg");
        File.WriteAllBytes(filePath, ss.EncodeToJPG(90));
        // Textures are not freed by garbage collection, so the capture texture is destroyed once
        // encoded.
        Destroy(ss);

        BackButtonUI.Instance.SetBackButtonVisibility(true);
        _buttons.gameObject.SetActive(true);

        onImageCaptured.Invoke(filePath);
    }

    public enum PhotoCaptureMode
    {
        AR,
        GARAGE
    }
}
