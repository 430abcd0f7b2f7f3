/*
 * Drives the garage scene: it places the player's owned vehicles on a fixed row of spawn points,
 * aims the orbit camera at them, and switches between the garage and the event select, vehicle
 * selection, shop, AR, settings, toy promo and photo screens. The config-to-spawn-point lookup
 * filled by LoadVehicles and OnVehicleAdded is what GetSpawnPoint, FocusOnVehicle and the load
 * wait read, so vehicles must be loaded before those are used. Most screen switches hide the
 * garage, open the other screen and hand over Show, or a variant of it, as the callback that
 * brings the garage back. Entry goes through ShowIntroCamera, which either runs the tutorial intro
 * or plays the intro timeline and then enables the orbit camera and garage UI.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FluffyUnderware.Curvy;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.Playables;
using Utils;

internal class GarageController : SingletonBehaviour<GarageController> {

    [SerializeField] private GarageVehicleSpawnPoint[] _spawnPoints = null;
    [SerializeField] private GarageUI _garageUI = null;
    [SerializeField] private ShopController _shopController = null;
    [SerializeField] private EventSelectUI _eventSelectUI = null;
    [SerializeField] private VehicleSelectionUI _vehicleSelectUI = null;
    [SerializeField] private VehicleOrbitCamera _vehicleOrbitCamera = null;
    [SerializeField] private SettingsUI _settingsUI = null;
    [SerializeField] private ARModeSelectUI _arModeSelectUI = null;
    [SerializeField] private PlayableDirector _introCameraDirector = null;
    [SerializeField] private PhotoCaptureUI _photoCaptureUI = null;
    [SerializeField] private ToyPromoPopup _toyPromoPopup = null;
    [SerializeField] private Light _directionalLight = null;

    [Header("Audio")]
    [SerializeField] private AudioMixerSnapshot _garageAudioSnapshot = null;
    [SerializeField] private AudioMixerSnapshot _eventSelectAudioSnapshot = null;
    [SerializeField] private AudioMixerSnapshot _shopAudioSnapshot = null;

    private GameObject _tutorialIntro = null;

    /// <summary>
    /// Maps each vehicle placed in the garage to the spawn point holding it; it is filled by
    /// LoadVehicles and OnVehicleAdded and never cleared here.
    /// </summary>
    private readonly Dictionary<VehicleConfig, GarageVehicleSpawnPoint> _vehicleToVehicleSpawnPointLookup =
        new Dictionary<VehicleConfig, GarageVehicleSpawnPoint>();

    public VehicleOrbitCamera VehicleOrbitCamera
    {
        get { return _vehicleOrbitCamera; }
    }

    /// <summary>
    /// Numbers the spawn points from 1 in array order, so the third element gets slot 3, which
    /// Activate later reports in analytics; it also routes the orbit camera's activate and
    /// deactivate events into the garage UI's vehicle panel.
    /// </summary>
    protected override void Awake() {
        // The garage runs at 30 fps; the event select and AR paths raise this to 60, and Show sets
        // it back.
        Application.targetFrameRate = 30;
        base.Awake();
        int slotNumber = 0;
        foreach (var garageVehicleSpawnPoint in _spawnPoints)
        {
            slotNumber++;
            garageVehicleSpawnPoint.Setup(VehicleOrbitCamera, slotNumber, "garage");
        }

        _vehicleOrbitCamera.OnVehicleActivated += OnVehicleChanged;
        _vehicleOrbitCamera.OnVehicleDeactivated += HideVehicleLogo;
    }

    /// <summary>
    /// Waits a fixed 2 seconds, then polls the director each frame until it leaves the Playing
    /// state; only then does the orbit camera take over and the garage UI appear.
    /// </summary>
    private IEnumerator WaitForIntroCamerasToComplete() {
        yield return new WaitForSeconds(2f);
        while (_introCameraDirector.state == PlayState.Playing)
        {
            yield return null;
        }

        Debug.Log("Intro cameras complete: " + _introCameraDirector.state);
        EnableCamera();
        _garageUI.Show();
        // The toy promo is shown automatically at most once and never during the intro tutorial;
        // marking it seen before showing it keeps it from coming back on later entries.
        if (!SingletonBehaviour<GameController>.Instance.InIntroTutorial &&
            !SingletonBehaviour<TutorialManager>.Instance.HasTutorialBeenSeen("ToyPromo")) {
            SingletonBehaviour<TutorialManager>.Instance.MarkTutorialAsSeen("ToyPromo");
            ShowToyPromo(true);
        }
    }

    public void EnterCustomisationMode() {
        SingletonBehaviour<CustomisationUI>.Instance.Show(() => {
            _garageUI.Show();
        });
    }

    private void HideVehicleLogo(VehicleConfig obj) {
        _garageUI.ShowVehicleUI(null);
    }

    private void OnVehicleChanged(VehicleConfig vehicleConfig) {
        _garageUI.ShowVehicleUI(vehicleConfig);
    }

    /// <summary>
    /// Places each owned vehicle on the next spawn point in array order, so the array needs at
    /// least as many spawn points as owned vehicles, and the camera then starts on the first spawn
    /// point. The callback, if given, runs only once every placed vehicle reports loaded.
    /// </summary>
    public void LoadVehicles(System.Action onVehiclesLoaded) {
        int spawnIndex = 0;
        foreach (var vehicle in SingletonBehaviour<VehicleManager>.Instance.OwnedVehicleList)
        {
            if (SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(vehicle))
            {
                var garageSpawnPoint = _spawnPoints[spawnIndex++];
                garageSpawnPoint.SpawnVehicle(vehicle);
                // Dictionary.Add throws if the config is already present, unlike the indexer that
                // OnVehicleAdded uses.
                _vehicleToVehicleSpawnPointLookup.Add(vehicle, garageSpawnPoint);
            }
        }

        _vehicleOrbitCamera.LookAtSpawnpoint(_spawnPoints[0]);
        // Vehicles gained later reach the garage through OnVehicleAdded.
        SingletonBehaviour<VehicleManager>.Instance.OnVehicleAdded += OnVehicleAdded;
        _shopController.Setup();
        if (onVehiclesLoaded != null)
            StartCoroutine(WaitForVehiclesToAllBeLoaded(onVehiclesLoaded));
    }

    private IEnumerator WaitForVehiclesToAllBeLoaded(System.Action onVehiclesLoaded) {
        // With no vehicles placed, All is true on the empty set, so the callback runs at once.
        while (!_vehicleToVehicleSpawnPointLookup.Values.All(spawnPoint => spawnPoint.IsVehicleLoaded))
            yield return null;
        onVehiclesLoaded();
    }

    /// <summary>
    /// Refreshes the shop, then puts the new vehicle on the first spawn point with no config; if
    /// every spawn point is taken, the vehicle is neither placed nor added to the lookup.
    /// </summary>
    private void OnVehicleAdded(VehicleConfig vehicleConfig) {
        _shopController.Setup();
        foreach (var garageSpawnPoint in _spawnPoints)
        {
            if (garageSpawnPoint.CurrentVehicleConfig == null)
            {
                garageSpawnPoint.SpawnVehicle(vehicleConfig);
                _vehicleToVehicleSpawnPointLookup[vehicleConfig] = garageSpawnPoint;
                break;
            }
        }
    }

    /// <summary>
    /// Owned vehicles resolve through the garage lookup, which gives null if the vehicle was never
    /// placed; unowned ones resolve through the shop's spawn points.
    /// </summary>
    public GarageVehicleSpawnPoint GetSpawnPointForVehicleInGarageOrShop(VehicleConfig vehicleConfig) {
        if (SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(vehicleConfig))
        {
            return GetSpawnPoint(vehicleConfig);
        }

        return _shopController.GetVehicleSpawnPoint(vehicleConfig);
    }

    /// <summary>
    /// For an unowned vehicle, returns the shop spawn points of every other unowned config; for an
    /// owned vehicle the list is empty.
    /// </summary>
    public List<GarageVehicleSpawnPoint> GetOtherSpawnPoints(VehicleConfig vehicleConfig) {
        var spawnPoints = new List<GarageVehicleSpawnPoint>();
        if (!SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(vehicleConfig))
        {
            foreach (var config in ScriptableObjectSingleton<VehicleConfigs>.Instance.ConfigList)
            {
                if (config == vehicleConfig)
                {
                    continue;
                }

                if ( !SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(config) )
                {
                    spawnPoints.Add(_shopController.GetVehicleSpawnPoint(config));
                }
            }
        }

        return spawnPoints;
    }

    public void FocusOnVehicle(VehicleConfig vehicleConfig, bool instant = false) {
        _vehicleOrbitCamera.LookAtSpawnpoint(GetSpawnPoint(vehicleConfig), instant);
    }

    /// <summary>
    /// TryGetValue leaves spawnPoint null when the config is not in the lookup, so callers get null
    /// rather than an exception.
    /// </summary>
    public GarageVehicleSpawnPoint GetSpawnPoint(VehicleConfig vehicleConfig) {
        GarageVehicleSpawnPoint spawnPoint;
        _vehicleToVehicleSpawnPointLookup.TryGetValue(vehicleConfig, out spawnPoint);
        return spawnPoint;
    }

    public void Hide() {
        _vehicleOrbitCamera.StopMoving();
        _garageUI.Hide();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Differs from Hide only in hiding all of the garage UI at once instead of calling its normal
    /// Hide.
    /// </summary>
    public void HideInstantly() {
        _vehicleOrbitCamera.StopMoving();
        _garageUI.HideAllInstantly();
        gameObject.SetActive(false);
    }

    public void Show() {
        Application.targetFrameRate = 30;
        _vehicleOrbitCamera.StopMoving();
        gameObject.SetActive(true);
        _garageUI.Show();
        _garageAudioSnapshot.TransitionTo(0.5f);
    }

    /// <summary>
    /// Same as Show except that the garage UI stays hidden and the frame rate is left as it is;
    /// ShowShop uses this during the intro tutorial.
    /// </summary>
    public void ShowWithoutUI() {
        _vehicleOrbitCamera.StopMoving();
        gameObject.SetActive(true);
        _garageAudioSnapshot.TransitionTo(0.5f);
    }

    public void ToggleForRenderingVehiclesForVehicleSelectionUI(bool enabled) {
        gameObject.SetActive(enabled);
        _shopController.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Turns off the whole object above the intro director, then gives input and rendering to the
    /// orbit camera.
    /// </summary>
    public void EnableCamera() {
        _introCameraDirector.transform.parent.gameObject.SetActive(false);
        _vehicleOrbitCamera.EnableInput = true;
        _vehicleOrbitCamera.enabled = true;
        _vehicleOrbitCamera.Camera.enabled = true;
    }

    public void DisableCamera() {
        _vehicleOrbitCamera.enabled = false;
    }

    /// <summary>
    /// Snaps to the garage mix with a zero-length transition. In the intro tutorial a tutorial
    /// prefab is spawned and played instead of the timeline, so WaitForIntroCamerasToComplete, with
    /// its camera enabling and toy promo, does not run on that path.
    /// </summary>
    public void ShowIntroCamera() {
        _garageAudioSnapshot.TransitionTo(0f);
        if (SingletonBehaviour<GameController>.Instance.InIntroTutorial)
        {
            _tutorialIntro = Instantiate(ScriptableObjectSingleton<TutorialConfig>.Instance.GarageTutorialIntroPrefab);
            _tutorialIntro.GetComponent<GarageTutorial>().Play();
        }
        else
        {
            _introCameraDirector.Play();
            StartCoroutine(WaitForIntroCamerasToComplete());
        }
    }

    /// <summary>
    /// The garage is hidden 0.4 seconds after the event select screen starts to show, not at once,
    /// and Show is passed in as the callback for returning.
    /// </summary>
    public void SwitchToEventSelectScreen(bool instantly = false) {
        _eventSelectAudioSnapshot.TransitionTo(1.2f);
        Application.targetFrameRate = 60;
        StartCoroutine(HideAfterDelay());
        _eventSelectUI.Show(Show, instantly);
    }

    private IEnumerator HideAfterDelay() {
        yield return new WaitForSeconds(0.4f);
        Hide();
    }

    /// <summary>
    /// The garage is hidden before the vehicle selection UI opens; a chosen vehicle goes to
    /// OnVehicleSelected, and Show is the return callback.
    /// </summary>
    public void SwitchToVehicleSelectionUI(RaceEventConfig backgroundInfo) {
        Hide();
        _vehicleSelectUI.Show(Show, backgroundInfo, OnVehicleSelected);
    }

    public void ShowShop() {
        // The swap to the shop happens inside the fade callback. On leaving the shop, the full
        // garage with its UI comes back unless the intro tutorial is running, in which case only
        // the scene and audio return.
        SingletonBehaviour<Fader>.Instance.FadeInThenOut(() => {
            _shopAudioSnapshot.TransitionTo(1.2f);
            HideInstantly();
            _shopController.Show(() => {
                if (!SingletonBehaviour<GameController>.Instance.InIntroTutorial)
                {
                    Show();
                }
                else {
                    ShowWithoutUI();
                }
            });
        });
    }

    /// <summary>
    /// Inside the fade, the garage vehicle goes back to the pool and the light is turned off while
    /// the AR garage shows that config; when AR ends, the light is restored, the same config is
    /// respawned on the same spawn point, and the garage is shown again.
    /// </summary>
    public void ShowVehicleInARMode() {
        AnalyticsSystem.SendEvent("ar_garage_button_pressed", new[] { new KeyValuePair<string, object>("support_state", ARManager.ARSupportedState.ToString()) });

        SingletonBehaviour<Fader>.Instance.FadeInThenOut(() => {
            Application.targetFrameRate = 60;
            _directionalLight.gameObject.SetActive(false);
            HideInstantly();
            // Both are captured before UnloadVehicle clears the spawn point, so the closure can
            // respawn the same vehicle in the same place.
            var config = _vehicleOrbitCamera.ActiveVehicleConfig;
            var spawnpoint = _vehicleOrbitCamera.ActivateSpawnPoint;
            spawnpoint.UnloadVehicle();
            SingletonBehaviour<ARGarage>.Instance.Begin(config, () => {
                _directionalLight.gameObject.SetActive(true);
                spawnpoint.SpawnVehicle(config);
                Show();
            });
        });
    }

    /// <summary>
    /// Spawn point picking is turned off while settings are open and turned back on before the
    /// caller's onHide runs.
    /// </summary>
    public void ShowSettingsUI(System.Action onHide) {
        EnableSpawnPointActivation = false;
        _settingsUI.Show(() => {
            EnableSpawnPointActivation = true;
            onHide();
        });
    }

    /// <summary>
    /// Write-only; it sets Interactable on every spawn point, which shows or hides each one's
    /// picking activator.
    /// </summary>
    private bool EnableSpawnPointActivation {
        set {
            foreach (GarageVehicleSpawnPoint garageVehicleSpawnPoint in _spawnPoints)
            {
                garageVehicleSpawnPoint.Interactable = value;
            }
        }
    }

    private void OnVehicleSelected(VehicleConfig vehicleConfig, RaceEventConfig raceEventConfig) {
        // The AR mode choice is offered only when the device reports AR as Supported and the
        // event's track allows AR; otherwise the race starts at once in Normal mode.
        if (ARManager.ARSupportedState == ARManager.ARSupportState.Supported && raceEventConfig.Track.DoesTrackSupportAR) {
            _arModeSelectUI.Show(SingletonBehaviour<GameController>.Instance.StartRace, raceEventConfig, vehicleConfig);
        }
        else {
            SingletonBehaviour<GameController>.Instance.StartRace(raceEventConfig, vehicleConfig, GameController.RaceMode.Normal);    
        }
    }

    /// <summary>
    /// Spawn point picking and camera input are both locked while the popup is open and unlocked in
    /// its close callback.
    /// </summary>
    public void ShowToyPromo(bool automaticallyShown) {
        EnableSpawnPointActivation = false;
        _vehicleOrbitCamera.EnableInput = false;
        _toyPromoPopup.Show(() => {
            EnableSpawnPointActivation = true;
            _vehicleOrbitCamera.EnableInput = true;
        }, automaticallyShown);
    }

    public void ShareScreenshot() {
        // Does nothing when no vehicle is active; otherwise it hides the profile and garage UI so
        // the photo UI has the screen, and passes the garage UI's Show as the return callback.
        if (_vehicleOrbitCamera.ActiveVehicleConfig == null)
        {
            return;
        }

        SingletonBehaviour<ProfileUI>.Instance.Hide();
        _garageUI.HideAllInstantly();
        _photoCaptureUI.Show(_vehicleOrbitCamera.ActiveVehicleConfig, _garageUI.Show, PhotoCaptureUI.PhotoCaptureMode.GARAGE, 0f);
    }
}
