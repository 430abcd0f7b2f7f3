// The game's scenes as its scene files would hold them: "Startup" (with the objects that live across scenes),
// "Garage", "Main", one per track of TrackConfigs, and the developers' "AIOptimiser".
using System.Linq;
using EventSelect;
using TMPro;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using VehicleColorPicker;
using static Build;

/// <summary>
/// Each builder creates the scene's root objects directly, then wires them; the Startup objects are
/// kept out of later scenes' wiring by SceneRoots.
/// </summary>
static class Scenes
{
    public static void Register()
    {
        SceneManager.Register("Startup", Startup);
        SceneManager.Register("Garage", Garage);
        SceneManager.Register("Main", MainScene);
        // Every track asset name is registered with the same Track builder, so each track scene is
        // the same oval.
        foreach (var track in Get<TrackConfig[]>(TrackConfigs.Instance, "_trackConfigs"))
            SceneManager.Register(track.AssetName, Track);
        SceneManager.Register("AIOptimiser", AIOptimiserScene);
    }

    static GameObject Button(Transform parent, string name, Component target, string method)
    {
        // A null target leaves the button with no click handler, as used for templates that the
        // game wires up itself.
        var button = Go(name, parent, typeof(Image), typeof(Button));
        if (target != null) OnClick(button, target, method);
        return button;
    }

    static GameObject Toggle(Transform parent, string name, Component target, string method)
    {
        var toggle = Go(name, parent);
        // Connects a change of the toggle to the named method on the target; callers read the
        // Toggle component from the returned object.
        OnToggle(toggle, target, method);
        return toggle;
    }

    static GameObject Canvas(string name, Transform parent = null) => Go(name, parent, typeof(Canvas));

    // A fixed text on screen (I2's Localize component): the term's translation, in the language of the moment.
    static TextMeshProUGUI Label(Transform parent, string term)
    {
        // The text sits on its own child named "Label" under the parent.
        var label = Add<TextMeshProUGUI>(parent, "Label");
        label.gameObject.AddComponent<I2.Loc.Localize>().Term = term;
        return label;
    }

    // A part of a screen that the screen's animator shows and hides by the part's name (<Part>Visible).
    static Transform Part(Component screen, string name) => screen.transform.Find(name) ?? Go(name, screen.transform).transform;

    // An area that the game switches on and off, with the texts that show in it.
    static void Area(Component screen, string area, params string[] texts)
    {
        // The child takes the field name without its leading underscore: "_goalArea" with
        // "_goalLapTimeText" gives an object "goalArea" holding a text "goalLapTimeText", and both
        // fields are set on the screen.
        var areaObject = Go(area.TrimStart('_'), screen.transform);
        Set(screen, area, areaObject);
        foreach (var text in texts) Set(screen, text, Add<TextMeshProUGUI>(areaObject.transform, text.TrimStart('_')));
    }

    /// <summary>
    /// Leaves out roots marked to last across scenes, so a later scene's Wire works only on that
    /// scene's own objects.
    /// </summary>
    static GameObject[] SceneRoots() => Engine._roots.Where(root => !root._dontDestroyOnLoad).ToArray();

    static LanguageListUI LanguageList(Transform parent)
    {
        // A single language button serves as the prototype the list copies, and its click goes to
        // its own OnClick.
        var list = Add<LanguageListUI>(parent, "Languages");
        var button = Add<LanguageSelectorButton>(list.transform, "Language");
        OnClick(button.gameObject, button, "OnClick");
        Set(list, "_languageButtonPrototype", button.gameObject);
        return list;
    }

    static void Startup()
    {
        // SaveSystem sits on the Global root itself; each manager listed below gets its own child
        // named after its type.
        var global = Go("Global");
        global.AddComponent<SaveSystem>();
        foreach (var type in new[] { typeof(QualityManager), typeof(VehicleManager), typeof(LocalNotificationManager), typeof(MetadataManager),
                     typeof(CurrencyManager), typeof(RaceResultsManager), typeof(TutorialManager), typeof(GameController), typeof(AudioManager) })
            Go(type.Name, global.transform, type);
        Set(Add<Benchmark>(global.transform), "_treePrefab", Resources.Load<GameObject>("Prefabs/Tree"));

        var canvas = Canvas("Canvas", global.transform).transform;
        Go("EventSystem", canvas, typeof(UnityEngine.EventSystems.EventSystem), typeof(DragCorrector));
        // Disabled, so Commands.ScreenPosition, which uses the last enabled camera, never projects
        // through the UI camera.
        Go("UICamera", canvas, typeof(Camera), typeof(UICamera)).GetComponent<Camera>().enabled = false;
        var loading = Add<LoadingScreen>(canvas);
        Go("LoadingText", loading.transform, typeof(TextMeshProUGUI), typeof(LoadingText));
        var fader = Add<Fader>(canvas);
        var faderImage = fader.gameObject.AddComponent<Image>();
        // The fader starts as fully transparent black.
        faderImage.color = new Color(0, 0, 0, 0);
        Set(fader, "_faderImage", faderImage);
        Add<Vignette>(canvas);
        var profile = Add<ProfileUI>(canvas);
        Add<DooberController>(canvas);
        var messageBox = Add<MessageBoxUI>(canvas);
        var oneButton = Go("OneButton", messageBox.transform);
        var twoButtons = Go("TwoButtons", messageBox.transform);
        Set(messageBox, "_oneButtonLayout", oneButton);
        Set(messageBox, "_twoButtonLayout", twoButtons);
        // One primary text for each layout, in the order one button, then two buttons.
        Set(messageBox, "_primaryButtonTexts", new[] { oneButton, twoButtons }.Select(layout =>
            Add<TextMeshProUGUI>(Button(layout.transform, "Primary", messageBox, "PrimaryButtonPressed").transform, "Text")).ToArray());
        // Only the two-button layout has a secondary button, so this array has one entry.
        Set(messageBox, "_secondaryButtonTexts", new[] { Add<TextMeshProUGUI>(Button(twoButtons.transform, "Secondary", messageBox, "SecondaryButtonPressed").transform, "Text") });
        var back = Add<BackButtonUI>(canvas);
        Set(back, "_buttonImage", Button(back.transform, "BackButton", back, "BackButtonPressed").GetComponent<Image>());
        var tutorial = Add<InGameTutorialUI>(canvas);
        Button(tutorial.transform, "Tap", tutorial, "ScreenTapped");
        var tutorialButton = Button(tutorial.transform, "Button", tutorial, "ButtonPressed");
        Set(tutorial, "_button", tutorialButton);
        Set(tutorial, "_buttonText", Add<TextMeshProUGUI>(tutorialButton.transform, "Text"));
        var welcome = Add<WelcomeTutorialScreen>(canvas);
        welcome.gameObject.AddComponent<AnimationCallback>();
        Add<DisplayFPS>(canvas);

        var startupCanvas = Canvas("StartupCanvas");
        var startup = Add<StartupController>(startupCanvas.transform, "Startup");
        var status = Go("StatusWindow", startup.transform);
        Set(startup, "_statusWindow", status);
        Set(startup, "_progressText", Add<TextMeshProUGUI>(status.transform, "ProgressText"));
        Set(startup, "_version", Resources.Load<TextAsset>("Version"));
        var languageSelector = Add<LanguageSelectorUI>(startupCanvas.transform);
        Set(languageSelector, "_languageList", LanguageList(languageSelector.transform));
        Set(startup, "_languageSelector", languageSelector);

        // The animator fields below are read only after Wire has run over the scene roots.
        Wire(SceneRoots());
        StartsHidden(Get<Animator>(messageBox, "_animator"));
        // The profile screen uses a "Showing" parameter rather than the default, one of the two
        // names Commands.Shown checks.
        StartsHidden(Get<Animator>(profile, "_anim"), "Showing");
        foreach (var element in profile.GetComponentsInChildren<ProfileUIElement>(true))
        {
            Set(element, "_speed", 10000f);
            // The doober particles get an UnscaledTimeParticleSystem alongside them.
            Get<ParticleSystem>(element, "_doobersParticles").gameObject.AddComponent<UnscaledTimeParticleSystem>();
        }
        StartsHidden(Get<Animator>(languageSelector, "_animator"));
        var welcomeAnimator = Get<Animator>(welcome, "_animator");
        // Each of the four welcome triggers gets the same Event at 0.5 calling ActivateCallback,
        // which the AnimationCallback added to the welcome screen above receives.
        foreach (var trigger in new[] { "Show", "ShowBubble", "HideBubble", "Hide" }) Event(welcomeAnimator, trigger, 0.5f, "ActivateCallback");
    }

    // A place for a car: its camera spline (a loop around the car whose points look at it), a tap target and the camera
    // of the vehicle selection screen.
    static GarageVehicleSpawnPoint SpawnPoint(Transform parent, string name, Vector3 position)
    {
        var point = Add<GarageVehicleSpawnPoint>(parent, name);
        point.transform.localPosition = position;
        var vehicleParent = Go("Vehicle", point.transform).transform;
        var spline = Add<FluffyUnderware.Curvy.CurvySpline>(point.transform, "CameraSpline");
        spline.Closed = true;
        // Six control points 60° apart on a circle of radius 6 at height 1.5: i = 0 gives (0, 1.5,
        // -6) behind the car and i = 3 gives (0, 1.5, 6) in front; Closed joins the last back to
        // the first.
        for (int i = 0; i < 6; i++)
        {
            float angle = i * Mathf.PI / 3;
            // spline.Add returns the created control points, and here there is one.
            var controlPoint = spline.Add(new Vector3(6 * Mathf.Sin(angle), 1.5f, -6 * Mathf.Cos(angle)))[0];
            Set(controlPoint.gameObject.AddComponent<SplineLookAtMetadata>(), "_lookAt", vehicleParent);
        }
        var activator = Add<GarageVehicleSpawnPointActivator>(point.transform, "Activator");
        // On the Pickable layer with a sphere of radius 2, so a tap on the car's spot can hit the
        // activator.
        activator.gameObject.layer = LayerMask.NameToLayer("Pickable");
        activator.gameObject.AddComponent<SphereCollider>().radius = 2;
        Set(point, "_vehicleParent", vehicleParent);
        Set(point, "_cameraSpline", spline);
        Set(point, "_garageVehicleSpawnPointActivator", activator);
        var camera = Add<Camera>(point.transform, "SelectCamera");
        // The selection camera sits 2 up and 6 back, the same distance behind the car as the
        // spline's first point.
        camera.transform.localPosition = new Vector3(0, 2, -6);
        Set(point, "_vehicleSelectCamera", camera);
        return point;
    }

    static VehicleOrbitCamera OrbitCamera(Transform parent)
    {
        var orbitCamera = Go("OrbitCamera", parent, typeof(Camera), typeof(VehicleOrbitCamera)).GetComponent<VehicleOrbitCamera>();
        Set(orbitCamera, "_camera", orbitCamera.GetComponent<Camera>());
        Set(orbitCamera, "_maximumHorizontalSpeed", 0.01f);
        Set(orbitCamera, "_smoothing", 5f);
        Set(orbitCamera, "_transitionTimeBetweenVehicles", 1f);
        // Set returns the camera component, so the last field set also gives the result.
        return Set(orbitCamera, "_initialVerticalRotation", 10f);
    }

    static void Garage()
    {
        Go("GarageStartup", null, typeof(GarageStartup));
        Go("GarageVehiclePool", null, typeof(GarageVehiclePool));
        var light = Go("DirectionalLight", null, typeof(Light));
        // Two materials on one room mesh: the optimiser is given the floor as its specular list
        // and the walls as its diffuse list.
        Material floor = new Material(Shader.Find("Standard")) { name = "Floor" }, walls = new Material(Shader.Find("Standard")) { name = "Walls" };
        Go("Room", null, typeof(MeshRenderer)).GetComponent<MeshRenderer>().sharedMaterials = new[] { floor, walls };
        var optimiser = Go("GarageMaterialOptimiser", null, typeof(GarageMaterialOptimiser)).GetComponent<GarageMaterialOptimiser>();
        Set(Set(optimiser, "_specularMaterials", new[] { floor }), "_diffuseMaterials", new[] { walls });
        Go("Decorations", null, typeof(DisableGameObjectOnLowEndDevices));
        var controller = Go("Garage", null, typeof(GarageController)).GetComponent<GarageController>();
        Set(controller, "_vehicleOrbitCamera", OrbitCamera(null));
        // Six garage spots 12 apart along x, at 0, 12, … 60; the shop's six use the same spacing
        // at z = 40.
        var spawnPoints = Enumerable.Range(0, 6).Select(i => SpawnPoint(controller.transform, "SpawnPoint" + (i + 1), new Vector3(i * 12, 0, 0))).ToArray();
        Set(controller, "_spawnPoints", spawnPoints);
        Set(controller, "_directionalLight", light.GetComponent<Light>());
        var introCameras = Go("IntroCameras", controller.transform);
        var introDirector = Add<PlayableDirector>(introCameras.transform, "IntroCameraDirector");
        introDirector.duration = 3;
        Set(controller, "_introCameraDirector", introDirector);
        var shop = Go("Shop", null, typeof(ShopController)).GetComponent<ShopController>();
        Set(shop, "_spawnPoints", Enumerable.Range(0, 6).Select(i => SpawnPoint(shop.transform, "ShopSpawnPoint" + (i + 1), new Vector3(i * 12, 0, 40))).ToArray());
        Set(shop, "_vehicleOrbitCamera", OrbitCamera(shop.transform));

        var canvas = Canvas("GarageCanvas").transform;
        var garageUI = Add<GarageUI>(canvas);
        var handler = Add<GarageInteractionHandler>(garageUI.transform, "Background");
        foreach (var rect in new[] { garageUI.transform, handler.transform }.Cast<RectTransform>())
            (rect.anchorMin, rect.anchorMax, rect.sizeDelta) = (Vector2.zero, Vector2.one, Vector2.zero);
        Set(garageUI, "_garageInteractionHandler", handler);
        foreach (var (part, name, method) in new[] { ("BottomBar", "Shop", "ShowShop"), ("BottomBar", "ArMode", "ShowVehicleInARMode"),
                     ("BottomBar", "Customise", "CustomiseVehicle"), ("BottomBar", "Race", "SwitchToEventSelectScreen"), ("PhotoModeButton", "PhotoMode", "ShareScreenshot"),
                     ("TopBar", "Settings", "ShowSettingsUI"), ("TopBar", "ToyPromo", "ShowToyPromo") })
        {
            var button = Button(Part(garageUI, part), name, garageUI, method);
            // The field name is built from the button name: "Shop" gives "_shopButton" and
            // "PhotoMode" gives "_photoModeButton".
            Set(garageUI, "_" + char.ToLower(name[0]) + name.Substring(1) + "Button", button.GetComponent<Button>());
            // Each bar button gets an Animator and the components that keep the button's animator
            // and image in step with its state.
            foreach (var type in new[] { typeof(Animator), typeof(ButtonAnimatorStateSync), typeof(ButtonImageStateSync) }) button.AddComponent(type);
            // The label's term is "GarageUI/" plus the button name, with a ButtonTextStateSync on
            // it.
            Label(button.transform, "GarageUI/" + name).gameObject.AddComponent<ButtonTextStateSync>();
        }
        Set(garageUI, "_vehicleLogoUI", Logo(garageUI.transform));

        var shopUI = Add<ShopUI>(canvas);
        Set(shop, "_shopUI", shopUI);
        Set(shopUI, "_garageInteractionHandler", Add<GarageInteractionHandler>(shopUI.transform, "Background"));
        var list = Add<GarageVehicleListUI>(shopUI.transform, "VehicleList");
        // The one vehicle button the list uses as its template, with its click going to its own
        // ButtonPressed.
        var vehicleButton = Go("Vehicle", list.transform, typeof(Image), typeof(Animator), typeof(GarageVehicleButton)).GetComponent<GarageVehicleButton>();
        OnClick(vehicleButton.gameObject, vehicleButton, "ButtonPressed");
        Set(list, "_vehicleButtonTemplate", vehicleButton);
        Set(shopUI, "_garageVehicleListUI", list);
        // Part returns an existing child by name, so these three calls share one VehicleUI object.
        var buy = Button(Part(shopUI, "VehicleUI"), "Buy", shopUI, "BuyButtonPressed");
        Set(shopUI, "_buyButton", buy.GetComponent<Button>());
        Set(shopUI, "_buyButtonText", Add<TextMeshProUGUI>(buy.transform, "Text"));
        Button(Part(shopUI, "VehicleUI"), "Scan", shopUI, "ScanButtonPressed");
        var stats = Add<VehicleStatsUI>(Part(shopUI, "VehicleUI"), "Stats");
        Set(stats, "_vehicleStatsRowPrototype", Add<VehicleStatsRow>(stats.transform, "Stat"));

        var eventSelect = Add<EventSelectUI>(canvas, "EventSelect");
        var eventList = Add<EventList>(eventSelect.transform, "Events");
        Set(eventList, "_infoPrefab", Resources.Load<GameObject>("Prefabs/EventInfo").GetComponent<EventInfo>());
        var container = Go("EventButton", eventList.transform, typeof(Image), typeof(Button));
        Add<EventInfoButton>(container.transform, "New");
        Set(eventList, "_buttonContainerTemplate", container);
        // The event button template is given the canvas rectangle as the container to test
        // against.
        Set(container.AddComponent<DisableChildrenIfOffscreen>(), "_container", (RectTransform)canvas);
        var eventInfoUI = Add<EventInfoUI>(eventSelect.transform, "EventInfo");
        var eventInfo = Add<EventInfo>(eventInfoUI.transform, "Info");
        Button(eventInfo.transform, "Race", eventInfo, "RaceButtonPressed");
        Set(eventInfoUI, "_eventInfo", eventInfo);

        var vehicleSelection = Add<VehicleSelectionUI>(canvas, "VehicleSelection");
        // The vehicle button template is left without a click handler.
        var vehicleTemplate = Button(vehicleSelection.transform, "Vehicle", null, null);
        Add<TextMeshProUGUI>(vehicleTemplate.transform, "Text");
        Set(vehicleSelection, "_vehicleButtonTemplate", vehicleTemplate.GetComponent<Button>());
        Button(vehicleSelection.transform, "Race", vehicleSelection, "RaceButtonPressed");
        var arModeSelect = Add<ARModeSelectUI>(canvas, "ARModeSelect");
        Button(arModeSelect.transform, "Normal", arModeSelect, "NormalModeButtonPressed");
        Button(arModeSelect.transform, "AR", arModeSelect, "ARModeButtonPressed");

        var settings = Add<SettingsUI>(canvas, "Settings");
        Set(settings, "_versionNumberTextAsset", Resources.Load<TextAsset>("Version"));
        Set(settings, "_languageList", LanguageList(settings.transform));
        Set(settings, "_musicToggle", Toggle(settings.transform, "Music", settings, "MusicToggled").GetComponent<Toggle>());
        Set(settings, "_soundEffectsToggle", Toggle(settings.transform, "SoundEffects", settings, "SoundEffectsToggled").GetComponent<Toggle>());
        Button(settings.transform, "TermsOfService", settings, "ShowTermsOfService");
        Button(settings.transform, "PrivacyPolicy", settings, "ShowPrivacyPolicy");
        foreach (var name in new[] { "Music", "SoundEffects", "TermsOfService", "PrivacyPolicy" })
            Label(settings.transform.Find(name), "Settings/" + name);

        var customisation = Add<CustomisationUI>(canvas, "Customisation");
        var picker = Add<CurvedColorPickerUI>(customisation.transform, "ColourPicker");
        ((RectTransform)picker.transform).anchoredPosition = new Vector2(0, -400);
        // The colour button is the template the picker copies.
        Set(picker, "_selectableColorButtonTemplate", ColourButton(picker.transform));
        Set(customisation, "_exteriorVehicleColorPickerUI", picker);

        var photo = Add<PhotoCaptureUI>(canvas, "PhotoCapture");
        var photoButtons = Go("Buttons", photo.transform);
        Button(photoButtons.transform, "Save", photo, "SaveImage");
        Button(photoButtons.transform, "Share", photo, "Share");
        Set(photo, "_buttons", photoButtons);
        Set(photo, "_vehicleLogoUI", Logo(photo.transform));
        var arGarage = Add<ARGarage>(canvas, "ARGarage");
        Set(arGarage, "_arManagerPrefab", Resources.Load<GameObject>("Prefabs/ARManager").GetComponent<ARManager>());
        Set(arGarage, "_placeButton", Button(arGarage.transform, "Place", arGarage, "PlaceVehicle").GetComponent<Button>());
        Button(arGarage.transform, "Scale", arGarage, "ToggleScale");
        Set(arGarage, "_tips", Tips(arGarage.transform));

        var toyPromo = Add<ToyPromoPopup>(canvas, "ToyPromo");
        Set(toyPromo, "_closeButton", Button(toyPromo.transform, "Close", toyPromo, "Hide").GetComponent<Button>());
        Button(toyPromo.transform, "Website", toyPromo, "GoToWebsiteButton");

        var scanner = Add<BarcodeScannerUI>(canvas, "BarcodeScanner");
        Set(scanner, "_webcamViewImage", Go("CameraView", scanner.transform, typeof(RawImage), typeof(AspectRatioFitter)).GetComponent<RawImage>());
        var highlighter = Go("BarcodeHighlighter", scanner.transform, typeof(Animator), typeof(AnimationCallback));
        // The barcode highlighter's Visible event at 1 calls ActivateCallback on its
        // AnimationCallback.
        Event(highlighter.GetComponent<Animator>(), "Visible", 1f, "ActivateCallback");
        Set(scanner, "_barcodeHighlighter", highlighter);
        var codeEntry = Go("CodeEntry", scanner.transform, typeof(Animator));
        Button(codeEntry.transform, "ManualEntry", scanner, "OpenManualEntry");
        Set(scanner, "_codeEntryAnimator", codeEntry.GetComponent<Animator>());
        var entry = Add<BarcodeEntryUI>(canvas, "BarcodeEntry");
        // Eleven number buttons: -1 is named "Delete" and 0 to 9 are named by their digit, each
        // with that value in _input.
        for (int digit = -1; digit <= 9; digit++)
            Set(Add<NumberInputButton>(entry.transform, digit < 0 ? "Delete" : digit.ToString()), "_input", digit);
        var tutorialUI = Add<TutorialUI>(canvas);
        Button(tutorialUI.transform, "Continue", tutorialUI, "ContinueButton");
        Add<TutorialHandUI>(canvas);

        var message = Go("CameraPermissionMessage", scanner.transform);
        Label(message.transform, "Camera Permission Message");
        Set(scanner, "_cameraPermissionMessage", message);

        Wire(SceneRoots());
        // These three screens, and the code entry, have their animators start hidden.
        foreach (var screen in new Component[] { settings, toyPromo, photo })
            StartsHidden(Get<Animator>(screen, "_animator"));
        StartsHidden(codeEntry.GetComponent<Animator>());
    }

    static VehicleLogoUI Logo(Transform parent)
    {
        var logo = Add<VehicleLogoUI>(parent, "VehicleLogo");
        Set(logo, "_vehicleLogo", Go("Logo", logo.transform, typeof(Image), typeof(AspectRatioFitter)).GetComponent<Image>());
        Set(logo, "_vehicleLogoCanvasGroup", logo.gameObject.AddComponent<CanvasGroup>());
        return logo;
    }

    static SelectableColorButton ColourButton(Transform parent)
    {
        // The colour button carries a CanvasGroup, and its click goes to its own SelectColor.
        var button = Go("Colour", parent, typeof(CanvasGroup), typeof(SelectableColorButton)).GetComponent<SelectableColorButton>();
        OnClick(button.gameObject, button, "SelectColor");
        return button;
    }

    static ARTipsFading Tips(Transform parent)
    {
        var tips = Add<ARTipsFading>(parent, "Tips");
        Set(tips, "_tips", Enumerable.Range(0, 4).Select(i =>
        {
            var tip = Go("Tip" + i, tips.transform, typeof(CanvasGroup), typeof(TextMeshProUGUI), typeof(I2.Loc.Localize));
            // Four tips with indices 0 to 3; the term for each uses the ARManager.ScanningState
            // name for that index.
            tip.GetComponent<I2.Loc.Localize>().Term = "AR Tips/" + (ARManager.ScanningState)i;
            return tip.GetComponent<CanvasGroup>();
        }).ToArray());
        return tips;
    }

    static Speedometer Speedometer(Transform parent)
    {
        var speedometer = Add<Speedometer>(parent);
        // The text the speedometer copies for each pip.
        Set(speedometer, "_pipTextTemplate", Add<TextMeshProUGUI>(speedometer.transform, "PipText"));
        return speedometer;
    }

    static void MainScene()
    {
        var race = Go("RaceController", null, typeof(RaceController)).GetComponent<RaceController>();
        // Both prefabs come through Resources.Load, from the functions Prefabs.Register put there.
        Set(race, "_nameTag", Resources.Load<GameObject>("Prefabs/NameTag").GetComponent<TextMeshPro>());
        Set(race, "_arManagerPrefab", Resources.Load<GameObject>("Prefabs/ARManager").GetComponent<ARManager>());
        Go("VehicleCamera", null, typeof(Camera), typeof(VehicleCamera));

        var canvas = Canvas("RaceCanvas").transform;
        Add<TrackBackgroundUI>(canvas);
        var driving = Add<DrivingUI>(canvas);
        // The accelerate button on the driving screen, with its _direction set to 1 and its
        // _option to 2.
        Set(Set(Add<InputButton>(driving.transform, "Accelerate"), "_direction", 1f), "_option", 2);
        var raceUI = Add<RaceUI>(canvas);
        Set(raceUI, "_speedometer", Speedometer(raceUI.transform));
        foreach (var area in new[] { "position", "lap" })
            Area(raceUI, "_" + area + "Area", "_" + area + "Text");
        var timeTrialUI = Add<TimeTrialUI>(canvas);
        Area(timeTrialUI, "_goalArea", "_goalLapTimeText", "_goalNameText");
        Set(timeTrialUI, "_speedometer", Speedometer(timeTrialUI.transform));
        var goalSelect = Add<TimeTrialGoalSelectUI>(canvas);
        var goalButton = Add<TimeTrialGoalButton>(goalSelect.transform, "Goal");
        OnClick(goalButton.gameObject, goalButton, "ButtonPressed");
        Set(goalSelect, "_goalButtonTemplate", goalButton);
        var introCamera = Add<IntroCameraUI>(canvas);
        Button(introCamera.transform, "Skip", introCamera, "SkipIntro");
        Label(Go("TapAgain", introCamera.transform, typeof(Animator)).transform, "Tap again to skip");
        // The intro camera's _animator is the TapAgain child's animator, found by the name given
        // just above.
        Set(introCamera, "_animator", introCamera.transform.Find("TapAgain").GetComponent<Animator>());
        Go("OffScreenVehicleIndicator", canvas, typeof(CanvasGroup), typeof(OffScreenVehicleIndicatorUI));
        Add<CountdownUI>(canvas);
        var arSetup = Add<RacingARSetupUI>(canvas);
        var place = Go("PlaceButtons", arSetup.transform, typeof(CanvasGroup));
        // The field names keep their capital letters as they stand.
        Set(arSetup, "_PlaceButtons", place.GetComponent<CanvasGroup>());
        Set(arSetup, "_smallerButton", Button(Part(arSetup, "Buttons"), "Smaller", arSetup, "IncreaseScale").GetComponent<Button>());
        Set(arSetup, "_largerButton", Button(Part(arSetup, "Buttons"), "Larger", arSetup, "DecreaseScale").GetComponent<Button>());
        Button(place.transform, "Place", arSetup, "PlaceTrack");
        var placed = Go("PlacedButtons", arSetup.transform, typeof(CanvasGroup));
        Set(arSetup, "_PlacedButtons", placed.GetComponent<CanvasGroup>());
        Set(arSetup, "_startRaceButton", Button(placed.transform, "StartRace", arSetup, "StartRace").GetComponent<Button>());
        Button(placed.transform, "Rescan", arSetup, "Rescan");
        Set(arSetup, "_tips", Tips(Part(arSetup, "Instructions")));

        var pause = Add<PauseUI>(canvas);
        // This field receives the button's GameObject, not its Button component.
        Set(pause, "_returnToGarageButton", Button(pause.transform, "Exit", pause, "ExitToGarage"));
        Button(pause.transform, "Restart", pause, "RestartRace");
        Set(pause, "_musicToggle", Toggle(pause.transform, "Music", pause, "MusicToggled").GetComponent<Toggle>());
        Set(pause, "_soundEffectsToggle", Toggle(pause.transform, "SoundEffects", pause, "SoundEffectsToggled").GetComponent<Toggle>());
        foreach (var name in new[] { "Music", "SoundEffects" })
            Label(pause.transform.Find(name), "Settings/" + name);

        var finished = Add<RaceFinishedUI>(canvas);
        Area(finished, "_positionArea", "_positionText");
        Area(finished, "_timeTrialGoalAchievedArea", "_timeTrialGoalAchievedTime", "_timeTrialGoalAchievedName");
        Set(finished, "_restartRaceButton", Button(finished.transform, "Restart", finished, "RestartRaceButton"));
        Button(finished.transform, "Quit", finished, "QuitButton");
        var results = Add<RaceResultsUI>(finished.transform, "Results");
        Set(results, "_raceResultsRow", Add<RaceResultsRow>(results.transform, "Row"));

        var recorder = Add<VehicleRecorderUI>(canvas, "Recorder");
        foreach (var goal in new[] { "gold", "silver", "bronze" })
        {
            // Toggles named Gold, Silver and Bronze; only Gold starts on.
            var toggle = Go(char.ToUpper(goal[0]) + goal.Substring(1), recorder.transform, typeof(Toggle)).GetComponent<Toggle>();
            toggle.isOn = goal == "gold";
            Set(recorder, "_" + goal + "Toggle", toggle);
        }
        Button(recorder.transform, "Record", recorder, "StartRecording");
        Button(recorder.transform, "Save", recorder, "SaveRecording");
        Button(recorder.transform, "Close", recorder, "Hide");

        Wire(SceneRoots(), "VehicleCamera._target");
        // The world rank screen is reached through the finished screen's _worldRankUI field.
        foreach (var screen in new Component[] { pause, Get<WorldRankUI>(finished, "_worldRankUI"), introCamera })
            StartsHidden(Get<Animator>(screen, "_animator"));
        StartsHidden(Get<Animator>(driving, "_anim"));
        var finishedAnimator = Get<Animator>(finished, "_animator");
        // The finished screen's animator gets an Event with no trigger at 1, calling
        // ANIM_StartSequence.
        Event(finishedAnimator, null, 1f, "ANIM_StartSequence");
        // Unscaled time makes the pause screen animate regardless of Time.timeScale.
        pause.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
    }

    // A track: a closed oval spline each way round, whose control points carry the racing data and one start line; the
    // starting grid behind it; the intro cameras.
    static void Track()
    {
        var track = Go("Track", null, typeof(TrackController)).GetComponent<TrackController>();
        // 24 points 15° apart on an ellipse 60 wide in x and 35 in z: i = 0 is (0, 0, 35), i = 6
        // is (60, 0, 0) and i = 12 is (0, 0, -35).
        var points = Enumerable.Range(0, 24).Select(i => new Vector3(60 * Mathf.Sin(i * Mathf.PI / 12), 0, 35 * Mathf.Cos(i * Mathf.PI / 12))).ToArray();
        foreach (var (field, directorField, name, path) in new[] { ("_forwardElements", "_introCameraDirectorForward", "Forwards", points),
                     ("_backwardsElements", "_introCameraDirectorBackward", "Backwards", points.Reverse().ToArray()) })
        {
            var elements = Go(name, track.transform);
            Go("Light", elements.transform, typeof(Light));
            var spline = Add<FluffyUnderware.Curvy.CurvySpline>(elements.transform, "Spline");
            spline.gameObject.AddComponent<TrackSpline>();
            spline.Closed = true;
            var controlPoints = spline.Add(path);
            for (int i = 0; i < controlPoints.Length; i++)
            {
                var metadata = controlPoints[i].gameObject.AddComponent<RacingSplinePointMetadata>();
                metadata.SetLeftAndRight(6, 6);
                // Control point 3 carries the start line, in each direction's own order.
                metadata.DataValue._isStartLine = i == 3;
            }
            // Refreshed before Length, GetTangentFast and Interpolate are used, so they work on
            // the spline with the points just added.
            spline.Refresh();
            // The start line as a fraction of the spline: 3 / 24 = 0.125.
            float startLine = 3f / controlPoints.Length;
            for (int slot = 0; slot < 8; slot++)
            {
                // Slots go in pairs, 5, 9, 13 and 17 units behind the start line, turned into a
                // fraction by dividing by the length; on an oval of about 300 units the last pair
                // lands near 0.125 - 17 / 300 ≈ 0.07.
                float tf = startLine - (5 + 4 * (slot / 2)) / spline.Length;
                var spawn = Add<VehicleSpawnPoint>(elements.transform, "SpawnPoint" + slot);
                Set(spawn, "_position", slot);
                var forward = spline.GetTangentFast(tf);
                // Even slots move 2 one way across the track and odd slots 2 the other way, making
                // two columns 4 apart.
                spawn.transform.position = spline.Interpolate(tf) + Vector3.Cross(forward, Vector3.down).normalized * (slot % 2 == 0 ? -2 : 2);
                // Each car faces along the track's direction at its slot.
                spawn.transform.rotation = Quaternion.LookRotation(forward, Vector3.up);
            }
            var director = Add<PlayableDirector>(elements.transform, "IntroCameras");
            Add<Camera>(director.transform);
            director.duration = 4;
            Set(track, field, elements);
            Set(track, directorField, director);
        }
        // The oval itself spans 120 in x and 70 in z.
        Set(track, "_trackWidth", 140f);
        Set(track, "_trackHeight", 90f);
        Set(track, "_vehicleCameraOffsetForwards", new Vector3(0, 10, -12));
        Set(track, "_vehicleCameraOffsetBackwards", new Vector3(0, 10, -12));
        Wire(SceneRoots());
    }

    // A developer's scene: a track on its own (no race), where the AI optimiser drives one AI car round the first event.
    static void AIOptimiserScene()
    {
        var optimiser = Go("AIOptimiser", null, typeof(AIOptimiser)).GetComponent<AIOptimiser>();
        // The optimiser uses the first event config and the first vehicle config.
        Set(optimiser, "_raceEventConfig", RaceEventConfigs.Instance.Configs[0]);
        Set(optimiser, "_vehicleName", VehicleConfigs.Instance.ConfigList[0].AssetName);
        // Track builds the track and runs Wire over the scene roots, which now include the
        // optimiser made above.
        Track();
    }
}
