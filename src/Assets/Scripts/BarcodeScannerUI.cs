/*
 * Scans EAN-13 barcodes from the device camera, matches the decoded number to a vehicle config,
 * plays a highlight animation over the barcode, and then passes the vehicle to the caller. Show
 * starts a worker thread (LookForBarcode), and Update feeds it camera frames through one shared
 * ThreadData slot guarded by _threadMutex. Update posts a frame when the slot is empty, and the
 * thread either stores a decode result or clears the slot so the next frame can be posted. When
 * Update finds a result whose text is a known UPC, it starts the scan sequence. That sequence's
 * animation callback either reports an already-owned vehicle or calls the callback given to Show.
 * Hide stops the camera and signals the thread to exit, and camera permission is requested only
 * once the scanning tutorial is done.
 */
using I2.Loc;
using Opencoding.CommandHandlerSystem;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using ZXing;
using ZXing.Common;

class BarcodeScannerUI : SingletonBehaviour<BarcodeScannerUI>
{
    [SerializeField]
    RawImage _webcamViewImage = null;

    [SerializeField]
    GameObject _barcodeHighlighter = null;

    [SerializeField]
    Animator _instructionsAnimator = null;

    [SerializeField]
    Animator _codeEntryAnimator = null;

    [SerializeField]
    GameObject _cameraPermissionMessage = null;

    [SerializeField]
    Texture2D _blankTexture = null;


    [SerializeField, Header("Localisation Strings")]
    LocalizedString _tutorialTitleText = null;
    [SerializeField]
    LocalizedString _tutorialBodyText = null;

    WebCamTexture _webCamTexture;

    float _timeWithoutCameraPermission;
    /// <summary>
    /// Set only by BarcodeScanTutorialComplete and not reset in this class; it gates the permission
    /// message and the instructions, and tells Hide whether the tutorial is still open.
    /// </summary>
    bool _completedBarcodeScanTutorial = false;
    /// <summary>
    /// Kept so Update can cancel the delayed code-entry prompt once a barcode is decoded.
    /// </summary>
    Coroutine _codeEntryShowCoroutine = null;
 
    /// <summary>
    /// Stored by Show and invoked by FinishScanSequence, which is reached from both camera scans
    /// and manual entry.
    /// </summary>
    System.Action<VehicleConfig> _onVehicleScanned;

    /// <summary>
    /// While true, Update returns at once, so no frames are posted and no results are read until
    /// the highlight animation's callback clears it.
    /// </summary>
    bool _inScanSequence = false;
   
    /// <summary>
    /// Filled in Start; if two configs share a UPC, the later one in ConfigList wins.
    /// </summary>
    Dictionary<string, VehicleConfig> _upcLookup = new Dictionary<string, VehicleConfig>();
    /// <summary>
    /// Used only from the scan thread.
    /// </summary>
    readonly IBarcodeReader _barcodeReader = new BarcodeReader();

    // Thread stuff.
    class ThreadData
    {
        public Color32[] _frameData;
        public int _width, _height;
        /// <summary>
        /// Null until the thread decodes an EAN-13 code; Update treats a non-null value as a
        /// finished job.
        /// </summary>
        public Result _result;
    }
    Thread _scanThread;
    object _threadMutex = new object();
    /// <summary>
    /// Set by Hide, then read and cleared by the scan thread on its next poll.
    /// </summary>
    bool _abortThread;
    /// <summary>
    /// One-job slot, always accessed under _threadMutex: null means Update may post a frame, a null
    /// _result means the thread owns the job, and a set _result means Update should consume it.
    /// </summary>
    ThreadData _currentThreadData;

    const string _cameraPermissionName = "android.permission.CAMERA";
    /// <summary>
    /// True while the permission dialog is pending, so Update does not count that time towards
    /// showing the permission message.
    /// </summary>
    bool _isRequestingPermission = false;
    
    protected override void Awake()
    {
        base.Awake();

        // TryHarder spends more decode time for better detection, and the format list limits ZXing
        // to EAN-13.
        _barcodeReader.Options.TryHarder = true;
        _barcodeReader.Options.PossibleFormats = new List<BarcodeFormat>() { BarcodeFormat.EAN_13 };

        // The scanner stays inactive until Show activates it.
        gameObject.SetActive(false);
        _barcodeHighlighter.SetActive(false);
        _cameraPermissionMessage.gameObject.SetActive(false);
    }

    void Start()
    {
        foreach (VehicleConfig config in VehicleConfigs.Instance.ConfigList)
            _upcLookup[config.UPC] = config;
    }

    private void RequestAndroidPermission()
    {
        // If permission is already granted the camera opens at once; otherwise the camera is set
        // up in the asynchronous callback.
        if (GoogleARCore.AndroidPermissionsManager.IsPermissionGranted(_cameraPermissionName))
        {
            Debug.Log("Camera permission has been granted");
            SetupWebCamTexture();
        }
        else
        {
            _isRequestingPermission = true;

            Debug.Log("Requesting camera permission");
            GoogleARCore.AndroidPermissionsManager.RequestPermission(_cameraPermissionName).ThenAction((result) =>
            {
                _isRequestingPermission = false;

                Debug.Log("Permission granted: " + result.IsAllGranted);
                // Runs whether or not permission was granted; on denial the permission message is
                // shown directly as well.
                SetupWebCamTexture();

                if (!result.IsAllGranted)
                    _cameraPermissionMessage.gameObject.SetActive(true);
            });
        }
    }

    void SetupWebCamTexture()
    {
        // Destroys the texture from an earlier Show so repeated openings don't leave extra camera
        // textures behind.
        if (_webCamTexture != null)
            Destroy(_webCamTexture);

        // The size and frame rate are requests; Update reads the real width and height every
        // frame.
        _webCamTexture = new WebCamTexture(1024, 768, 30);
        _webCamTexture.Play();
    }

    void OnBarcodeHighlightAnimationComplete(VehicleConfig vehicleConfig)
    {
        // For an owned vehicle, the dismiss callback restores scanning: back button, a fresh
        // delayed code-entry prompt, hidden highlighter, cleared _inScanSequence so Update
        // resumes, and the instructions shown again.
        if (VehicleManager.Instance.IsVehicleOwned(vehicleConfig))
        {
            AnalyticsSystem.SendEvent("product_scan_failed_already_scanned", new[] {
                new KeyValuePair<string, object>("vehicle", vehicleConfig.AssetName),
                new KeyValuePair<string, object>("scan_type", "scan") });

            MessageBoxUI.Instance.Show("Already Scanned Vehicle", () =>
            {
                BackButtonUI.Instance.SetBackButtonVisibility(true);
                _codeEntryShowCoroutine = StartCoroutine(ShowCodeEntryAfterDelay());
                _barcodeHighlighter.SetActive(false);
                _inScanSequence = false;
                _instructionsAnimator.SetTrigger("Show");
            },
            null, vehicleConfig.FullName);
        }
        else
        {
            _inScanSequence = false;
            Hide();
            FinishScanSequence(vehicleConfig);
        }
    }

    void FinishScanSequence(VehicleConfig config)
    {
        Hide();
        BackButtonUI.Instance.PopBackButtonAction(Hide);
        // Hide's back-button action, pushed in Show, is popped before the caller receives the
        // vehicle.
        _onVehicleScanned(config);
    }

    /// <summary>
    /// Resets the per-session state, shows the tutorial if it has not been seen (otherwise
    /// completes it immediately), and starts a new scan thread on every call.
    /// </summary>
    public void Show(System.Action<VehicleConfig> onVehicleScanned)
    {
        _webcamViewImage.gameObject.SetActive(false);
        _onVehicleScanned = onVehicleScanned;
        _inScanSequence = false;
        enabled = true;
        gameObject.SetActive(true);
        BackButtonUI.Instance.PushBackButtonAction("BarcodeScanner Hide", Hide, BackButtonUI.SpriteType.Back, true);
        ProfileUI.Instance.Hide();

        if (!TutorialManager.Instance.HasTutorialBeenSeen("Tutorial_Scanning"))
        {
            // The camera is only set up when the tutorial completes, so until then _webCamTexture
            // may be null and Update hides the instructions.
            TutorialUI.Instance.Show("Scanning", _tutorialTitleText.ToString(), _tutorialBodyText.ToString(), BarcodeScanTutorialComplete);
        }
        else
        {
            BarcodeScanTutorialComplete();
        }

        _scanThread = new Thread(LookForBarcode);
        _scanThread.Start();
    }

    IEnumerator ShowCodeEntryAfterDelay()
    {
        // The manual code-entry panel appears if nothing is scanned within 5 seconds.
        yield return new WaitForSeconds(5.0f);

        _codeEntryAnimator.SetBool("Visible", true);
    }

    void BarcodeScanTutorialComplete()
    {
        _codeEntryShowCoroutine = StartCoroutine(ShowCodeEntryAfterDelay());
        RequestAndroidPermission();
        _completedBarcodeScanTutorial = true;
    }

    public void Hide()
    {
        // If the scanner closes while the tutorial is still up, the tutorial's continue action is
        // called.
        if (!_completedBarcodeScanTutorial)
            TutorialUI.Instance.ContinueButton();

        BackButtonUI.Instance.SetBackButtonVisibility(true);
        ProfileUI.Instance.Show();
        
        // Deactivating the object stops Update, so no more frames are posted.
        gameObject.SetActive(false);

        if (_webCamTexture != null)
            _webCamTexture.Stop();

        // Shutdown barcode thread.
        if(_scanThread != null)
        {
            // The thread notices this within about one 15 ms sleep and exits.
            _abortThread = true;
        }
    }

    public void OpenManualEntry()
    {
        // The camera pauses while the entry UI is open; a successful entry goes to
        // FinishScanSequence, and the second callback restarts the camera.
        _webCamTexture.Stop();

        BarcodeEntryUI.Instance.Show(FinishScanSequence, () => _webCamTexture.Play());
    }

    private void Update()
    {
        if (_inScanSequence)
            return;

        // No camera yet, because the tutorial or the permission request is still pending.
        if (_webCamTexture == null)
        {
            _instructionsAnimator.gameObject.SetActive(false);
            return;
        }

        // A width under 200 is treated as the camera not delivering frames; once that lasts more
        // than 1 second (for example 61 frames at 60 fps) the permission message shows.
        if (!_isRequestingPermission && _webCamTexture.width < 200)
        {
            _timeWithoutCameraPermission += Time.deltaTime;
        }
        else
        {
            _timeWithoutCameraPermission = 0.0f;
        }

        bool permissionRequired = _timeWithoutCameraPermission > 1.0f;
        _cameraPermissionMessage.SetActive(permissionRequired && _completedBarcodeScanTutorial);

        _instructionsAnimator.gameObject.SetActive(!permissionRequired && _completedBarcodeScanTutorial);

        // The WebcamTexture UV's are bottom-up, so we'll need to invert the Y.
        if (_webCamTexture.width > 200)
        {
            _webcamViewImage.gameObject.SetActive(true);
            _webcamViewImage.texture = _webCamTexture;
            // Uses the real frame size, for example 1024x768 gives 1.333.
            _webcamViewImage.GetComponent<AspectRatioFitter>().aspectRatio = ((float)_webCamTexture.width / _webCamTexture.height);
            // Both axes become -1 in LandscapeRight, which turns the view 180 degrees;
            // StartScanSequence applies the same multipliers to the highlight position.
            _webcamViewImage.rectTransform.localScale = new Vector3(PlatformXMultiplier, PlatformYMultipiler);
        }
        else
        {
            // A width of exactly 200 lands here and also resets the permission timer above, so it
            // shows neither the view nor the message.
            _webcamViewImage.gameObject.SetActive(false);
            _webcamViewImage.texture = _blankTexture;
        }

        // Only a frame the camera produced this frame is posted, so the thread never decodes the
        // same image twice.
        if (_webCamTexture.isPlaying && _webCamTexture.didUpdateThisFrame)
        {
            lock(_threadMutex)
            {
                // Wait for thread
                if (_currentThreadData == null)
                {
                    // GetPixels32 returns a new array, so the thread reads a snapshot that later
                    // camera frames don't change.
                    _currentThreadData = new ThreadData()
                    {
                        _frameData = _webCamTexture.GetPixels32(),
                        _width = _webCamTexture.width,
                        _height = _webCamTexture.height,
                    };
                }
                else if (_currentThreadData._result != null)
                {
                    StopCoroutine(_codeEntryShowCoroutine);

                    VehicleConfig vehicleConfig;
                    // An unknown barcode clears the slot so the next frame can be posted.
                    if (!_upcLookup.TryGetValue(_currentThreadData._result.Text, out vehicleConfig))
                    {
                        _currentThreadData = null;
                        return;
                    }

                    AnalyticsSystem.SendEvent("product_scanned", new[] {
                        new KeyValuePair<string, object>("vehicle", vehicleConfig.AssetName),
                        new KeyValuePair<string, object>("scan_type", "scan") });

                    if (GameController.Instance.InIntroTutorial)
                    {
                        AnalyticsSystem.SendEvent("tutorial_vehicle_acquired", new[] {
                            new KeyValuePair<string, object>("method", "scanned"),
                            new KeyValuePair<string, object>("vehicle", vehicleConfig.AssetName) });
                    }

                    _codeEntryAnimator.SetBool("Visible", false);
                    _instructionsAnimator.SetTrigger("Hide");
                    // The slot is cleared after the highlight is placed; with _inScanSequence set,
                    // nothing new is posted until the sequence ends.
                    StartScanSequence(vehicleConfig, _currentThreadData._result);
                    _currentThreadData = null;
                }
            }
        }
    }

    /// <summary>
    /// Polls every 15 ms on the worker thread and decodes outside the lock, so Update is never
    /// blocked by ZXing.
    /// </summary>
    void LookForBarcode()
    {
        while (true)
        {
            System.Threading.Thread.Sleep(15);

            // Shutdown.
            if(_abortThread)
            {
                // Clearing the flag lets the thread started by the next Show run normally.
                _abortThread = false;
                break;
            }

            Color32[] frameData = null;
            int width = 0, height = 0;
            lock (_threadMutex)
            {
                // Wait for job.
                if (_currentThreadData != null && _currentThreadData._result == null)
                {
                    // Only the references are taken under the lock; the job stays in the slot so
                    // Update won't overwrite it.
                    frameData = _currentThreadData._frameData;
                    width = _currentThreadData._width;
                    height = _currentThreadData._height;
                }
            }

            // Wait for job.
            if (frameData == null)
                continue;

            Result result = _barcodeReader.Decode(frameData, width, height);
            if (result != null && result.BarcodeFormat == BarcodeFormat.EAN_13)
            {
                lock(_threadMutex)
                {
                    // Checked because Update may have cleared the slot while decoding ran.
                    if (_currentThreadData != null)
                        _currentThreadData._result = result;
                }
            }
            else
            {
                lock(_threadMutex)
                {
                    // A failed decode frees the slot, so Update posts the next new frame.
                    _currentThreadData = null;
                }
            }
        }
    }

    void StartScanSequence(VehicleConfig vehicleConfig, Result result)
    {
        BackButtonUI.Instance.SetBackButtonVisibility(false);

        // compute the 2 corners of the result UV space
        Vector2 bl = new Vector2(result.ResultPoints[0].X, result.ResultPoints[0].Y);
        // The midpoint of result points 0 and 1 is used as the barcode centre in camera pixels;
        // for example, (100,300) and (500,300) give (300,300).
        Vector2 tr = new Vector2(result.ResultPoints[1].X, result.ResultPoints[1].Y);

        // we find the center
        Vector2 centerUVScreen = bl + (tr - bl) / 2f;

        // we map the center to the UI anchoring space, note the textures UVs are bottom up; a -1 multiplier flips it about the centre, as the view's scale does
        var correctedPosition = new Vector2(0.5f + (centerUVScreen.x / _webCamTexture.width - 0.5f) * PlatformXMultiplier, 0.5f - (centerUVScreen.y / _webCamTexture.height - 0.5f) * PlatformYMultipiler);

        float targetAspectRatio = (float)Screen.width / Screen.height;
        float sourceAspectRatio = (float)_webCamTexture.width / _webCamTexture.height;
        // aspect ratio fit in script... give me a break
        var center = new Vector2(0.5f, 0.5f);
        // Only the vertical offset from centre is scaled, by screen aspect over camera aspect; on
        // 1920x1080 against 1024x768 that is 1.778/1.333=1.333, so y 0.609 becomes 0.646.
        var afterAspect = center + Vector2.Scale(correctedPosition - center, new Vector2(1.0f,targetAspectRatio / sourceAspectRatio));

        StartScanSequence(vehicleConfig, afterAspect);
    }

    /// <summary>
    /// Puts anchorMin and anchorMax at the same normalized point, so the highlighter sits at that
    /// spot of its parent, and registers the callback that ends the sequence.
    /// </summary>
    public void StartScanSequence(VehicleConfig vehicleConfig, Vector2 correctedPosition)
    {
        _inScanSequence = true;
        _barcodeHighlighter.SetActive(true);
        _barcodeHighlighter.GetComponent<Animator>().SetBool("Visible", true);
        _barcodeHighlighter.GetComponent<AnimationCallback>().SetAnimationCallback(() => OnBarcodeHighlightAnimationComplete(vehicleConfig), true);

        RectTransform barcodeHighlighterTransform = _barcodeHighlighter.GetComponent<RectTransform>();
        barcodeHighlighterTransform.anchorMin = correctedPosition;
        barcodeHighlighterTransform.anchorMax = correctedPosition;
    }

    /// <summary>
    /// Returns -1 only when the device reports LandscapeRight, and 1 for every other orientation,
    /// including unknown or face-up.
    /// </summary>
    static float PlatformYMultipiler
    {
        get
        {
            float multiplier = 1.0f;
            //dynamic platf detection
            if (UnityEngine.Input.deviceOrientation == UnityEngine.DeviceOrientation.LandscapeRight)
            {
                multiplier = -1f;
            }
            else
            {
                multiplier = 1f;
            }
            return multiplier;
        }
        
    }

    /// <summary>
    /// Same rule as PlatformYMultipiler; together they mirror both axes.
    /// </summary>
    static float PlatformXMultiplier
    {
        get
        {
            float multiplier = 1.0f;
            //dynamic platf detection
            if (UnityEngine.Input.deviceOrientation == UnityEngine.DeviceOrientation.LandscapeRight)
            {
                multiplier = -1f;
            }
            else
            {
                multiplier = 1f;
            }
            return multiplier;
        }
    }
}
