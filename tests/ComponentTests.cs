using System;
using System.Collections.Generic;
using System.IO;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Playables;
using UnityEngine.UI;
using Xunit;
using static Build;

// The components that the scenes and prefabs hold, run from Unity's messages where they are placed.
[Collection("Engine")]
public class ComponentTests : IDisposable
{
    /// <summary>
    /// Prefabs are registered once per class, before any Resources.Load in the tests can ask for
    /// them.
    /// </summary>
    static ComponentTests() => Prefabs.Register();

    public void Dispose()
    {
        // Roots are copied to an array first, because destroying them changes the engine's root
        // list.
        foreach (var root in Engine._roots.ToArray()) UnityEngine.Object.DestroyImmediate(root);
        Time.timeScale = 1;
    }

    /// <summary>
    /// Properties are set by reflection, which lets a test force values such as State or Camera
    /// that the game itself only changes internally.
    /// </summary>
    static void Prop(object target, string name, object value) => target.GetType().GetProperty(name).SetValue(target, value);

    static void Frames(float seconds)
    {
        // The frame count is rounded, not truncated. For example, 2.9 s gives 174 steps and 0.25 s
        // gives 15.
        for (int i = 0; i < Math.Round(seconds * 60); i++) Engine.Step();
    }

    static void Tap()
    {
        Input.SetMouse(Vector2.zero, true);
        Engine.Step();
        Input.SetMouse(Vector2.zero, false);
        Engine.Step();
    }

    [Fact]
    public void TheTutorialRaceShowsNameTagsAndTheHintWhileTheyApplyAndTheAIOptimiserSceneRunsAlone()
    {
        // Each "screen" command prints a dump, and the dumps are separated by "--" lines. The
        // English button picks the language, the tap starts the tutorial race, and holding
        // Accelerate drives it to the finish.
        var screens = new Player().Run("wait 3", "screen", "down English", "up English", "wait 20", "down Tap", "up Tap", "wait 1", "screen", "wait 4",
            "down Accelerate", "wait 1", "screen", "wait 8", "screen", "wait 40", "screen").Split("--\n");
        Assert.Contains("LoadingScreen/LoadingText: Loading", screens[0]);
        Assert.DoesNotContain("NameTag", screens[1]);
        Assert.Contains("TutorialText/Text: Hold to accelerate", screens[1]);
        Assert.Contains("NameTag(Clone): ", screens[2]);
        Assert.DoesNotContain("Hold to accelerate", screens[3]);
        Assert.Contains("RaceFinishedUI", screens[4]);
        Assert.DoesNotContain("NameTag", screens[4]);

        // The AI optimiser scene is loaded on its own from a saved game and must come up without
        // the race canvas and without throwing.
        var alone = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }).Run("wait 8", "scene AIOptimiser", "wait 20", "screen");
        Assert.DoesNotContain("RaceCanvas", alone);
        Assert.DoesNotContain("Exception", alone);
    }

    // A race, not started, whose camera is at (0, 0, -10) looking along z, and the human's car from its prefab.
    static Vehicle Race(RaceController.RaceState state, Vector3 carAt)
    {
        // The controller is disabled so that its own updates don't move the race on. The test sets
        // State, Camera and PlayerVehicle itself.
        var race = new GameObject("Race").AddComponent<RaceController>();
        race.enabled = false;
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.transform.position = new Vector3(0, 0, -10);
        // The camera is rolled 10 degrees so the face-camera check below can tell a copied
        // rotation from the identity.
        camera.transform.rotation = Quaternion.Euler(0, 0, 10);
        Prop(race, "State", state);
        Prop(race, "Camera", camera);
        var car = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Vehicles/BMW_M4_Motorsport_InGame"), carAt, Quaternion.identity).GetComponent<Vehicle>();
        car.IsHumanPlayer = true;
        Prop(race, "PlayerVehicle", car);
        return car;
    }

    [Theory]
    [InlineData(1, false)] // WaitingForFirstInput, WaitingToStart, Racing, Finished
    [InlineData(2, true)]
    [InlineData(3, true)]
    [InlineData(4, false)]
    public void NameTagsAndTheHumanIndicatorShowOnlyOnTheGridAndWhileRacing(int state, bool shown)
    {
        // The car is 50 m in front of the camera.
        var car = Race((RaceController.RaceState)state, new Vector3(0, 0, 40));
        var tag = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("Prefabs/NameTag"), car.transform);
        var indicator = car.GetComponentInChildren<HumanPlayerWorldSpaceIndicator>();
        // Only these three messages are sent, each once, so the result reflects one update of each
        // component.
        foreach (var (component, message) in new (Component, string)[] { (tag.GetComponent<Nametag>(), "Update"), (tag.GetComponent<FaceCamera>(), "LateUpdate"), (indicator, "Update") })
            Engine.Send(component, message);
        Assert.Equal(shown, tag.GetComponent<TextMeshPro>().enabled);
        // When shown, the scale is 0.5 + 0.5 × 45 / 95, about 0.737. When hidden, it is 0.
        Assert.Equal(shown ? 0.5f + 0.5f * 45 / 95 : 0, indicator.transform.localScale.x, 3);
        // The absolute dot product near 1 treats q and −q as the same rotation, so the tag must
        // match the camera's roll.
        Assert.True(Math.Abs(Quaternion.Dot(Quaternion.Euler(0, 0, 10), tag.transform.rotation)) > 0.9999f);
    }

    // A two-lap race round a 100 m square whose start line is at tf 0; the human's car at (5, 0, 3) drives itself.
    static (Vehicle, FluffyUnderware.Curvy.CurvySpline) Track()
    {
        // The car's AI is disabled so that only the track logic moves it.
        var car = Race(RaceController.RaceState.Racing, new Vector3(5, 0, 3));
        car.VehicleAI.enabled = false;
        Prop(RaceController.Instance, "NumberOfLaps", 2);
        var spline = new GameObject("Spline").AddComponent<FluffyUnderware.Curvy.CurvySpline>();
        spline.Closed = true;
        // The spline is closed through these four corners.
        spline.Add(Vector3.zero, new Vector3(0, 0, 100), new Vector3(100, 0, 100), new Vector3(100, 0, 0));
        var track = new GameObject("Track").AddComponent<TrackController>();
        track.enabled = false;
        Prop(track, "Spline", spline);
        // The track controller stays disabled, and its spline and loaded flag are set by hand
        // instead of through loading.
        track.IsSplineLoaded = true;
        return (car, spline);
    }

    [Fact]
    public void ALapCountsOnceWhenTheCarBacksOverTheLineAndAStuckCarIsPutBackOnTheTrack()
    {
        var (car, spline) = Track();
        // Contains must accept a span that wraps round the seam from 1 back to 0.
        Assert.True(SplineUtils.Contains(0.9f, 0.8f, 0.2f));
        var state = new VehicleRaceState(2);
        // Each race position is fed in and then one frame is stepped, so the lap timing sees time
        // pass between positions.
        void Drive(params float[] path) { foreach (var tf in path) { state.Update(tf); Engine.Step(); } }
        // Going round once and over the line at 0.95 to 0.05 completes lap 1, which also sets the
        // best lap time.
        Drive(0.1f, 0.4f, 0.7f, 0.95f, 0.05f);
        var best = state.BestLapTime;
        // Crossing back to 0.9 and then forward again must neither add a lap nor replace the best
        // time.
        Drive(0.9f, 0.05f); // back over the line and on again
        Assert.Equal((2, best), (state.CurrentLap, state.BestLapTime));

        // The car starts 5 m off the spline. After 1.5 s, 90 steps, with controls enabled, it must
        // sit within 0.1 m of the spline point at its own spline position.
        car.ControlsEnabled = true;
        Frames(1.5f);
        Assert.True((spline.ToWorldPosition(spline.Interpolate(car.CurrentSplineT)) - car.transform.position).magnitude < 0.1f);
    }

    [Fact]
    public void TheAIPushesHardestOffTheNearestWallAndSlowsBehindACarThatHasJustCrossedTheLine()
    {
        var (car, spline) = Track();
        var body = car.GetComponent<Rigidbody>();
        var wall = new GameObject("Wall", typeof(BoxCollider)) { layer = LayerMask.NameToLayer("TrackWallsCollision") };
        var pushes = new List<float>();
        foreach (var gap in new[] { 0.2f, 1.5f })
        {
            // 3.35 m plus the gap puts the wall just ahead of the car. The two gaps, 0.2 m and 1.5
            // m, compare a near wall with a far one.
            wall.transform.position = car.transform.position + new Vector3(0, 0, 3.35f + gap);
            // Velocity is cleared each time, so the one physics step measures only the push from
            // this wall.
            body.velocity = Vector3.zero;
            Engine.Send(car.VehicleAI, "WallCollisionHandling", new Vector3(50, 0, 3));
            body.Step(1);
            pushes.Add(body.velocity.magnitude);
        }
        Assert.True(pushes[0] > pushes[1]);

        var ahead = UnityEngine.Object.Instantiate(car);
        // At 0.98 and 0.01, the car ahead is just past the start line, although its raw value is
        // lower.
        Prop(car, "CurrentSplineT", 0.98f);
        Prop(ahead, "CurrentSplineT", 0.01f);
        ahead.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 10);
        Set(car.VehicleAI, "_raceLineSpline", spline).Setup(VehicleConfigs.Instance.GetVehicleConfig("BMW_M4_Motorsport"));
        // CalculateDesiredSpeed is called by reflection. The enum for its second argument is
        // parsed from that parameter's own type, so the test never names that type.
        var desiredSpeed = car.VehicleAI.GetType().GetMethod("CalculateDesiredSpeed", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        // With the car ahead doing 10 m/s, the blocked car's desired speed must be 8.
        Assert.Equal(8f, (float)desiredSpeed.Invoke(car.VehicleAI, new object[] { 0f, Enum.Parse(desiredSpeed.GetParameters()[1].ParameterType, "BlockedByVehicle"), ahead }), 3);
    }

    [Theory]
    [InlineData(true, 1, 0.5f)]
    [InlineData(true, 0, 0)]
    [InlineData(false, 1, 0)]
    public void TheAccelerationParticlesFollowTheSpeedOnlyWhileTheHumanAccelerates(bool human, float throttle, float rate)
    {
        var car = Race(RaceController.RaceState.Racing, Vector3.zero);
        car.IsHumanPlayer = human;
        var controller = car.GetComponent<EVP.VehicleController>();
        // Moving at 25 with a top speed of 40 and full throttle, a human car emits at a rate
        // multiplier of 0.5. No throttle, or an AI car, gives 0.
        controller.maxSpeedForward = 40;
        controller.throttleInput = throttle;
        car.GetComponent<Rigidbody>().velocity = new Vector3(0, 0, 25);
        // The indicator may be inactive in the prefab, so inactive children are searched too.
        var acceleration = car.GetComponentInChildren<HumanPlayerAccelerationIndicator>(true);
        Engine.Send(acceleration, "Update");
        Assert.Equal(rate, Get<ParticleSystem>(acceleration, "_particles").emission.rateOverTimeMultiplier, 3);
    }

    [Theory]
    [InlineData(40, false, 1, 0.5f)]
    [InlineData(0, false, 0, 0.5f)]
    [InlineData(-30, true, 1, 0.05f)]
    public void TheOffScreenIndicatorPointsFromTheEdgeAndFadesWhenTheCarIsNearInView(float z, bool arrow, float alpha, float anchorY)
    {
        // The car is deactivated after it is placed, so the indicator reads only where the car
        // stands.
        Race(RaceController.RaceState.Racing, new Vector3(0, 0, z)).gameObject.SetActive(false);
        var ui = new GameObject("Indicator", typeof(RectTransform), typeof(CanvasGroup), typeof(OffScreenVehicleIndicatorUI)).GetComponent<OffScreenVehicleIndicatorUI>();
        var direction = new GameObject("Arrow");
        Set(ui, "_directionArrow", direction.transform);
        ui.Show();
        // Three seconds let the indicator's placement and fade settle before they are read.
        Frames(3);
        Assert.Equal(arrow, direction.activeSelf);
        Assert.Equal(alpha, ui.GetComponent<CanvasGroup>().alpha, 1);
        // For z = 40 the anchor stays at 0.5. For the car behind the camera at z = −30, the arrow
        // shows and the indicator is pinned near the lower edge at 0.05. Alpha is compared to one
        // decimal place.
        Assert.Equal(anchorY, ((RectTransform)ui.transform).anchorMin.y, 2);
    }

    [Theory]
    [InlineData(false, 0, false)]
    [InlineData(true, 29.9f, true)]
    [InlineData(true, 30, false)]
    public void TheGarageDropsDecorationsAndCostlyShadersOnlyBelowTheBenchmark(bool benchmarked, float score, bool lowEnd)
    {
        var quality = new GameObject("Quality").AddComponent<QualityManager>();
        // Without a benchmark, the garage is never low end. With one, 29.9 counts as low end but
        // exactly 30 does not.
        Prop(quality, "HasRunBenchmark", benchmarked);
        Prop(quality, "BenchmarkScore", score);
        var decorations = new GameObject("Decorations", typeof(DisableGameObjectOnLowEndDevices));
        Material floor = new Material(Shader.Find("Standard")), walls = new Material(Shader.Find("Standard"));
        // Set returns its target, so the two private material lists can be filled in one chained
        // expression.
        Set(Set(new GameObject("Optimiser").AddComponent<GarageMaterialOptimiser>(), "_specularMaterials", new[] { floor }), "_diffuseMaterials", new[] { walls });
        // One step lets the components' start-up code read the quality manager.
        Engine.Step();
        Assert.Equal(!lowEnd, decorations.activeSelf);
        Assert.Equal(lowEnd ? "Legacy Shaders/Specular" : "Standard", floor.shader.name);
        Assert.Equal(lowEnd ? "Mobile/Diffuse" : "Standard", walls.shader.name);
    }

    [Fact]
    public void AButtonsAnimatorImageAndTextFollowWhetherItIsInteractable()
    {
        var button = new GameObject("Button", typeof(RectTransform), typeof(Image), typeof(Button), typeof(Animator), typeof(ButtonAnimatorStateSync), typeof(ButtonImageStateSync));
        var label = Add<TextMeshProUGUI>(button.transform);
        label.gameObject.AddComponent<ButtonTextStateSync>();
        var control = button.GetComponent<Button>();
        // False is tried first, so both changes of state are checked: the step after each one must
        // update the animator, the image and the label.
        foreach (var interactable in new[] { false, true })
        {
            control.interactable = interactable;
            Engine.Step();
            var colour = interactable ? control.colors.normalColor : control.colors.disabledColor;
            Assert.Equal(interactable, button.GetComponent<Animator>().GetBool("Enabled"));
            Assert.Equal(colour, button.GetComponent<Image>().color);
            Assert.Equal(colour, label.color);
        }
    }

    [Fact]
    public void AnEventButtonHidesItsContentOnlyWhileBothItsCornersAreOffTheContainer()
    {
        var screen = (RectTransform)new GameObject("Screen", typeof(RectTransform)).transform;
        var button = Go("Button", screen, typeof(DisableChildrenIfOffscreen));
        Set(button.GetComponent<DisableChildrenIfOffscreen>(), "_container", screen);
        var content = Go("Info", button.transform);
        // At x = 1100 both corners are off the container and the content hides. At 1000 one corner
        // is still on it, so the content shows again.
        foreach (var (x, shown) in new[] { (0f, true), (1100f, false), (1000f, true) })
        {
            ((RectTransform)button.transform).anchoredPosition = new Vector2(x, 0);
            Engine.Step();
            Assert.Equal(shown, content.activeSelf);
        }
    }

    [Fact]
    public void TheFirstSkipTapShowsTheHintForThreeSecondsAndTheSecondStopsTheIntroCameras()
    {
        var track = new GameObject("Track").AddComponent<TrackController>();
        track.enabled = false;
        var director = new GameObject("IntroCameras").AddComponent<PlayableDirector>();
        // A playing director of 4 s stands in for the intro camera sequence that the second skip
        // must stop.
        director.duration = 4;
        director.Play();
        Set(track, "_currentIntroCameraDirector", director);
        var ui = new GameObject("IntroCameraUI").AddComponent<IntroCameraUI>();
        var hint = Set(ui, "_animator", ui.gameObject.AddComponent<Animator>()).GetComponent<Animator>();
        ui.Show();
        ui.SkipIntro();
        // The hint stays visible for three seconds: it is still on at 2.9 s and off by 3.1 s.
        Frames(2.9f);
        Assert.True(hint.GetBool("Visible"));
        Frames(0.2f);
        Assert.False(hint.GetBool("Visible"));
        // A second skip stops the intro even after the hint has timed out, and it hides the UI.
        ui.SkipIntro();
        Assert.False(ui.gameObject.activeSelf);
        Assert.NotEqual(PlayState.Playing, director.state);
        // Show resets the count of skips, so one skip after it leaves the UI open.
        ui.Show();
        ui.SkipIntro();
        Assert.True(ui.gameObject.activeSelf);
    }

    [Fact]
    public void LoadingDotsCycleTheFpsCounterGoesAndTheDragThresholdFitsTheScreen()
    {
        var loading = new GameObject("LoadingText");
        loading.SetActive(false);
        var text = loading.AddComponent<TextMeshProUGUI>();
        loading.AddComponent<LoadingText>();
        // The text is wired while the object is inactive, so LoadingText finds its text component
        // when it is first enabled.
        Wire(new[] { loading });
        loading.SetActive(true);
        var seen = new List<string>();
        Frames(0.5f);
        // Samples are taken at half-second marks, away from the change points. The dots grow by
        // one each second and go back to none after three.
        for (int second = 0; second < 5; second++, Frames(1)) seen.Add(text.text);
        Assert.Equal(new[] { "Loading", "Loading.", "Loading..", "Loading...", "Loading" }, seen);

        var fps = new GameObject("FPS").AddComponent<DisplayFPS>();
        var events = new GameObject("EventSystem", typeof(EventSystem), typeof(DragCorrector)).GetComponent<EventSystem>();
        Engine.Step();
        // Unity's overloaded equality makes a destroyed component compare equal to null.
        // Assert.Null would test only the reference.
        Assert.True(fps == null);
        Assert.Equal(12, events.pixelDragThreshold); // 6 pixels at 210 dpi on the phone's 420
    }

    [Fact]
    public void DoobersWaitWhilePausedThenFlyToTheirTargetAndCompleteOnce()
    {
        var controller = new GameObject("Canvas", typeof(RectTransform)).AddComponent<DooberController>();
        var particles = new GameObject("Coins", typeof(ParticleSystem), typeof(UnscaledTimeParticleSystem)).GetComponent<ParticleSystem>();
        int completed = 0;
        controller.SpawnDoobers(particles, new Vector2(100, 100), new Vector2(100, 900), Vector3.up, Vector3.down, () => completed++);
        var flying = controller.GetComponentInChildren<Doobers>().GetComponentInChildren<ParticleSystem>();
        // With time scale 0, the flight doesn't start, even with the unscaled-time component on
        // the particle system.
        Time.timeScale = 0;
        Frames(1);
        Assert.False(flying.isPlaying);
        Time.timeScale = 1;
        Frames(0.25f);
        Assert.True(flying.isPlaying);
        // A quarter of a second after resuming, the particles must be between the start height of
        // 100 and the target height of 900.
        Assert.InRange(flying.transform.position.y, 300, 700);
        Frames(1);
        Assert.Equal(1, completed);
        // Completion runs the callback exactly once and removes the Doobers object.
        Assert.Null(controller.GetComponentInChildren<Doobers>());
    }

    [Fact]
    public void TheProfileCountsItsShownAmountUpAndDownToANewValue()
    {
        var element = new GameObject("Coins", typeof(ProfileUIElement));
        Wire(new[] { element });
        var coins = new GameObject("Currency").AddComponent<CurrencyManager>();
        // The shown amount starts at 100 and moves to 105 and then to 95 within a second of each
        // change.
        coins.Initialise(new CurrencyManagerSaveData { _currencyAmount = 100 });
        element.GetComponent<ProfileUIElement>().Setup(coins);
        var text = element.GetComponentInChildren<TextMeshProUGUI>();
        coins.AddUnsavedCurrency(5);
        Frames(1);
        Assert.Equal("105", text.text);
        coins.AddUnsavedCurrency(-10);
        Frames(1);
        Assert.Equal("95", text.text);
    }

    [Fact]
    public void TheTutorialIntroSpinsWheelsFollowsCamerasAndHidesTheHintOnceForTheHuman()
    {
        var wheel = new GameObject("Wheel");
        // At 360 degrees a second, a quarter second turns the wheel 90 degrees about its x axis.
        Set(Set(wheel.AddComponent<TutorialVehicleWheelSpinner>(), "_wheels", new[] { wheel.transform }), "_wheelSpeed", 360f);
        var reference = new GameObject("Reference").AddComponent<CinemachineSettableExternalCamera>();
        reference.TargetCamera = new GameObject("Camera").AddComponent<Camera>();
        reference.LookAt = new GameObject("Car").transform;
        reference.LookAt.position = new Vector3(3, 0, 10);
        Frames(0.25f);
        Assert.True(Math.Abs(Quaternion.Dot(Quaternion.Euler(90, 0, 0), wheel.transform.localRotation)) > 0.9999f);
        // The reference look-at point must be (0, 0, 10), not the car's own (3, 0, 10).
        Assert.Equal(new Vector3(0, 0, 10), reference.State.ReferenceLookAt);
        reference.TargetCamera.transform.position = new Vector3(5, 1, 0);
        // One step is enough for the raw position to follow a moved target camera.
        Engine.Step();
        Assert.Equal(new Vector3(5, 1, 0), reference.State.RawPosition);

        var text = new GameObject("TutorialText").AddComponent<Animator>();
        text.SetBool("Visible", true);
        var zone = new GameObject("Zone").AddComponent<TutorialTextDisabler>();
        Set(zone, "_text", text);
        // An AI car leaves the hint up. The first human car hides it, and later human cars don't
        // hide it again, even though the hint is set visible after each case.
        foreach (var (human, visible) in new[] { (false, true), (true, false), (true, true) })
        {
            var car = new GameObject("Car");
            // The car is built inactive so that its human indicator is in place before its own
            // start-up messages run.
            car.SetActive(false);
            var vehicle = Set(car.AddComponent<Vehicle>(), "_humanIndicator", new GameObject("Indicator"));
            car.SetActive(true);
            vehicle.IsHumanPlayer = human;
            // The trigger gets a collider on a child of the car, so the zone must find the vehicle
            // from that child.
            Engine.Send(zone, "OnTriggerEnter", Go("Body", car.transform, typeof(SphereCollider)).GetComponent<Collider>());
            Assert.Equal(visible, text.GetBool("Visible"));
            text.SetBool("Visible", true);
        }
    }

    [Fact]
    public void AScannedBarcodeIsHighlightedWhereItShowsInEitherLandscape()
    {
        new GameObject("Back").AddComponent<BackButtonUI>();
        var highlighter = new GameObject("Highlighter", typeof(RectTransform), typeof(Animator), typeof(AnimationCallback));
        var scanner = new GameObject("Scanner");
        // The scanner is kept inactive while its private fields are set, so they are in place
        // before it starts.
        scanner.SetActive(false);
        var ui = Set(Set(scanner.AddComponent<BarcodeScannerUI>(), "_barcodeHighlighter", highlighter), "_webCamTexture", new WebCamTexture(1024, 768, 30));
        var barcode = new ZXing.Result("5012345000022", null, new[] { new ZXing.ResultPoint(2, 4), new ZXing.ResultPoint(6, 4) }, ZXing.BarcodeFormat.EAN_13);
        Vector2 HighlightedAt(DeviceOrientation orientation)
        {
            Input.deviceOrientation = orientation;
            // StartScanSequence is called by reflection with null as the first argument and the
            // scanned result as the second.
            typeof(BarcodeScannerUI).GetMethod("StartScanSequence", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(ui, new object[] { null, barcode });
            return ((RectTransform)highlighter.transform).anchorMin;
        }
        var left = HighlightedAt(DeviceOrientation.LandscapeLeft);
        var right = HighlightedAt(DeviceOrientation.LandscapeRight);
        // The orientation is set back to LandscapeLeft so later tests see it as before.
        Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
        Assert.Equal(0.25f, left.x, 3);
        // Turning from one landscape to the other mirrors the highlight on both axes, so x becomes
        // 1 − x and y becomes 1 − y.
        Assert.Equal(1 - left.x, right.x, 3);
        Assert.Equal(1 - left.y, right.y, 3);
    }

    [Fact]
    public void TheWelcomeScreenTypesEachSpeechAndTapsSkipMoveOnAndAtTheEndClose()
    {
        Application.DataPath = Directory.CreateTempSubdirectory("racer-").FullName;
        // Saving, tutorial state and audio are set up first. The audio object is inactive while
        // its two sources are set.
        new GameObject("Save").AddComponent<SaveSystem>();
        new GameObject("Tutorials").AddComponent<TutorialManager>().Initialise(TutorialManagerSaveData.Default);
        var audio = new GameObject("Audio");
        audio.SetActive(false);
        Set(Set(audio.AddComponent<AudioManager>(), "_musicAudioSource", audio.AddComponent<AudioSource>()), "_soundEffectsAudioSource", audio.AddComponent<AudioSource>());
        audio.SetActive(true);
        var screen = new GameObject("Welcome", typeof(RectTransform), typeof(Animator), typeof(AnimationCallback)).AddComponent<WelcomeTutorialScreen>();
        var text = Add<TextMeshProUGUI>(screen.transform);
        var tapToContinue = Go("TapToContinue", screen.transform);
        Set(Set(Set(screen, "_animator", screen.GetComponent<Animator>()), "_welcomeTextMesh", text), "_tapToContinueText", tapToContinue);
        // Each of the four animator triggers is given ActivateCallback with 0.5, so the screen's
        // animations report when they finish.
        foreach (var trigger in new[] { "Show", "ShowBubble", "HideBubble", "Hide" }) Event(screen.GetComponent<Animator>(), trigger, 0.5f, "ActivateCallback");
        int closed = 0;
        screen.Show(new List<I2.Loc.LocalizedString> { new() { mTerm = "Hold to accelerate" }, new() { mTerm = "Tap again to skip" } }, "Welcome", () => closed++);

        Frames(0.6f);
        // Part way through typing, the text still holds a colour closing tag, and the part not yet
        // typed sits inside it.
        Assert.Contains("</color>", text.text);
        Frames(1);
        Assert.Equal("Hold to accelerate", text.text);
        Assert.True(tapToContinue.activeSelf);
        // Once the first speech is fully typed, a tap moves on, and the tap-to-continue prompt
        // hides.
        Tap();
        Assert.False(tapToContinue.activeSelf);
        Frames(1.1f);
        // This tap comes while the second speech is being typed, so it completes the speech at
        // once.
        Tap();
        Assert.Equal("Tap again to skip", text.text);
        Frames(1);
        // A tap on the last speech closes the screen, runs the callback once and marks Welcome as
        // seen.
        Tap();
        Frames(1);
        Assert.Equal(1, closed);
        Assert.True(TutorialManager.Instance.HasTutorialBeenSeen("Welcome"));
        Assert.False(screen.gameObject.activeSelf);
    }
}
