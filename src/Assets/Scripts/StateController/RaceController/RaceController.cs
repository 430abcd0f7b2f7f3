/*
 * Runs a single race event from scene start to the results screen. Start picks the race mode,
 * event config and player vehicle config, then ActivateTrack prepares the track. Normal mode goes
 * straight on to StartEvent and SetUpRace, while AR mode waits for the AR setup UI and PlaceTrack.
 * The flow then runs StartRace, an optional time-trial goal pick, and StartRaceCountdown. After
 * that, Update moves State from WaitingToStart to Racing and calls RaceComplete once the player
 * finishes. The steps share _vehicles, PlayerVehicle, RaceRankings, TimeOfRaceStart and State, so
 * vehicles must be loaded before the countdown begins.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using FluffyUnderware.Curvy;
using UnityEngine;
using Assets.Scripts;
using UnityEngine.Audio;
using Debug = UnityEngine.Debug;
using Opencoding.CommandHandlerSystem;
using TMPro;

class RaceController : SingletonBehaviour<RaceController>
{
    /// <summary>
    /// These values are used only when GameController supplies no player vehicle config, and
    /// _testTutorial forces the tutorial only inside the editor.
    /// </summary>
    [Header("Debugging")]
    [SerializeField] string _testEventName;
    [SerializeField] RaceEventConfig _testEventConfig;
    [SerializeField] GameController.RaceMode _testRaceMode;
    [SerializeField] bool _testConfigRatherThanRealEvent = true;
    [SerializeField] bool _testTutorial;
    [SerializeField] string _testVehicle = "BMW_X6_M";

    [Header("UI")]
    [SerializeField] RacingARSetupUI _racingARSetupUI;
    [SerializeField] TimeTrialGoalSelectUI _timeTrialGoalSelectUI;
    [SerializeField] RaceUI _raceUI;
    [SerializeField] TimeTrialUI _timeTrialUI;
    [SerializeField] OffScreenVehicleIndicatorUI _offScreenVehicleIndicatorUI;
    [SerializeField] IntroCameraUI _introCameraUI;
    [SerializeField] CountdownUI _countdownUI;

    [Header("Other objects")]
    [SerializeField] TextMeshPro _nameTag;

    [Header("Prefabs")]
    [SerializeField] ARManager _arManagerPrefab;

    [Header("AR Settings")]
    [SerializeField] float _defaultARScale = 350;
    [SerializeField] float _scaleIncrements = 1.25f;
    ARManager _arManager;

    [Header("Audio")]
    [SerializeField] AudioMixerSnapshot _inGameSnapshot;
    [SerializeField] AudioMixerSnapshot _raceFinishedSnapshot;
    [SerializeField] AudioSource _raceIntroAudioSource;
    [SerializeField] AudioMixerGroup _aiVehicleMixerGroup;
    [SerializeField] AudioSource _raceCountdownAudioSource;
    [SerializeField] AudioClip _countdown321AudioClip;
    [SerializeField] AudioClip _countdownGoAudioClip;


    /// <summary>
    /// Update does work only in WaitingToStart and Racing; the other states make it do nothing each
    /// frame.
    /// </summary>
    public enum RaceState
    {
        Initializing,
        WaitingForFirstInput,
        WaitingToStart,
        Racing,
        Finished
    }

    public List<Vehicle> Vehicles { get { return _vehicles; } }
    public GameObject TrackGameObject { get; private set; }
    public Vehicle PlayerVehicle { get; private set; }
    public RaceRankings RaceRankings { get; private set; }
    /// <summary>
    /// Counts only the entries in _vehicles, so it is zero until LoadVehicles runs, includes the
    /// player, and never includes the ghost.
    /// </summary>
    public int NumberOfRacers { get { return _vehicles.Count; } }
    public int NumberOfLaps { get; private set; }
    public float TimeOfRaceStart { get; private set; }
    public TimeTrialGoal CurrentTimeTrialGoal { get; private set; }
    public RaceState State { get; private set; }
    public RaceEventConfig CurrentEventConfig { get; private set; }
    public Camera Camera { get; private set; }

    /// <summary>
    /// Holds the player and AI vehicles in spawn-point order. The time-trial ghost is kept apart in
    /// _ghostVehicle, so it is never ranked and its AI is never enabled.
    /// </summary>
    List<Vehicle> _vehicles = new List<Vehicle>();
    List<Vehicle> _ghostVehicles = new List<Vehicle>();
    VehicleGhost _ghostVehicle;
    VehicleConfig _currentPlayerVehicleConfig;
    TrackController _trackController;
    DebugCanvas _raceDebugCanvas = new DebugCanvas();
    GameController.RaceMode CurrentRaceMode { get; set; }
    /// <summary>
    /// Seconds between StartRaceCountdown and the start, also reused as the realtime delay before
    /// play resumes after a pause.
    /// </summary>
    float _countdownSeconds = 4;
    TutorialIntro _tutorialIntro;
    GameObject _vehicleRoot;
    VehicleSpawnPoint[] _spawnpoints;

    protected override void Awake()
    {
        base.Awake();

        Application.targetFrameRate = 60;

        // Makes methods marked with CommandHandler, such as CompleteRace, callable from the
        // console; OnDestroy unregisters them.
        CommandHandlers.RegisterCommandHandlers(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CommandHandlers.UnregisterCommandHandlers(this);
    }


    void Start()
    {
        GlobalStartup.Initialise();

        SingletonBehaviour<ProfileUI>.Instance.Setup();
        SingletonBehaviour<DrivingUI>.Instance.HideInstantly(); //wait until player selects race length (time trial only)
        Application.targetFrameRate = 60;

        //find out running mode and event selected
        CurrentRaceMode = SingletonBehaviour<GameController>.Instance.CurrentRaceMode;
        CurrentEventConfig = SingletonBehaviour<GameController>.Instance.CurrentEventConfig;

        // The tutorial replaces both the player vehicle and the event config, ignoring whatever
        // GameController selected.
        if (InIntroTutorial)
        {
            _currentPlayerVehicleConfig = Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance
                .GetVehicleConfig(Utils.ScriptableObjectSingleton<TutorialConfig>.Instance
                    .TutorialVehicleAssetName);
            CurrentEventConfig =
                Utils.ScriptableObjectSingleton<TutorialConfig>.Instance.RaceEventConfig;
        }

        else
        {
            // The first non-tutorial event sends its analytics event once, and marking the
            // tutorial as seen stops it repeating on later runs.
            if(!SingletonBehaviour<TutorialManager>.Instance.HasTutorialBeenSeen("firstEvent"))
            {
                AnalyticsSystem.SendEvent("after_tutorial_first_event_started", null);
                
                SingletonBehaviour<TutorialManager>.Instance.MarkTutorialAsSeen("firstEvent");
            }

            _currentPlayerVehicleConfig = SingletonBehaviour<GameController>.Instance.CurrentVehicleConfig;
            // A null vehicle config means the scene was started without GameController passing
            // parameters, so the test vehicle, event and race mode are all used instead.
            if (_currentPlayerVehicleConfig == null)
            {
                _currentPlayerVehicleConfig = Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(_testVehicle);
                //override for early testing without passing of parameters
                if (_testConfigRatherThanRealEvent)
                {
                    CurrentEventConfig = _testEventConfig;
                }
                else
                {
                    CurrentEventConfig = Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.GetConfig(_testEventName);
                }
                CurrentRaceMode = _testRaceMode;
            }
        }

        // The AR manager must exist before ActivateTrack, because StartARRace reads its camera and
        // hands it to the setup UI.
        if (CurrentRaceMode == GameController.RaceMode.AR)
        {
            _arManager = Instantiate(_arManagerPrefab);
        }

        _trackController = SingletonBehaviour<TrackController>.Instance;
        if(_trackController != null)
        {
            TrackGameObject = _trackController.gameObject;
        }
        else
        {
            // A missing TrackController stops the start here, before any UI or vehicle is set up.
            throw new InvalidOperationException("Don't run this scene to start the game, run a track scene");
        }

        SingletonBehaviour<VehicleCamera>.Instance.gameObject.SetActive(false);

        // The play count passed here is read before RaceComplete increments it, so it excludes the
        // current run.
        AnalyticsSystem.SendEvent("event_started",
                                  new[] { new KeyValuePair<string, object>("event_name", CurrentEventConfig.InternalName) },
                                  SingletonBehaviour<RaceResultsManager>.Instance.GetNumberOfTimesPlayed(CurrentEventConfig));

        //put the track in the scene
        ActivateTrack(() =>
        {
            StartEvent(false);
        });
    }

    void PauseButton()
    {
        // A time scale of zero freezes Time.time, which holds the start countdown and the race
        // timing until ResumeGameAfterPause restores it.
        Time.timeScale = 0;

        SingletonBehaviour<AudioManager>.Instance.MuteTemporarily(true);

        SingletonBehaviour<PauseUI>.Instance.Show(ResumeGameAfterPause);
    }

    void StartEvent(bool isRestarting)
    {
        // Lock the track for AR
        if (CurrentRaceMode == GameController.RaceMode.AR)
        {
            _arManager.IsObjectLockedInPosition = true;
        }

        //setup the race
        SetUpRace(isRestarting);
    }

    void OnTimeTrialGoalSelected(TimeTrialGoal goal)
    {
        CurrentTimeTrialGoal = goal;

        // A ghost is loaded only for time trials with a goal other than Free. It uses the first
        // sorted spawn point, which is also the player's spot when the event has one racer.
        if (CurrentEventConfig.EventType == EventType.TimeTrial && CurrentTimeTrialGoal != TimeTrialGoal.Free)
        {
            //load ghost car when target is desired
            LoadGhostVehicle(_spawnpoints[0], CurrentTimeTrialGoal);
        }

        StartRaceCountdown();
    }

    void ActivateTrack(Action onRaceTrackLoaded)
    {
        // The track is set up with this event's config before its GameObject is shown or placed.
        _trackController.Setup(CurrentEventConfig, CurrentRaceMode);

        SingletonBehaviour<TrackBackgroundUI>.Instance.Hide();

        NumberOfLaps = CurrentEventConfig.NumberOfLaps;

        // A race mode other than Normal or AR matches no case, so onRaceTrackLoaded is never
        // invoked and the race never starts.
        switch (CurrentRaceMode)
        {
            case GameController.RaceMode.Normal:
                StartNormalRace(onRaceTrackLoaded);
                break;

            case GameController.RaceMode.AR:
                StartARRace(onRaceTrackLoaded);
                break;
        }
    }

    void StartARRace(Action onRaceTrackLoaded)
    {
        SingletonBehaviour<LoadingScreen>.Instance.Hide();

        Camera = _arManager.ARCamera;
        // The track stays hidden until the AR manager places it; the setup UI later calls
        // onRaceTrackLoaded, or OnARCancelled if the user backs out.
        TrackGameObject.SetActive(false);

        _racingARSetupUI.SetUp(_arManager, _defaultARScale, _scaleIncrements, onRaceTrackLoaded, OnARCancelled);
        _racingARSetupUI.Show(false);

        // Start AR.
        _arManager.Begin(false);

        _arManager.StartPlacingObject(TrackGameObject, _defaultARScale);

        // AR uses quality level 0 and normal mode uses level 1, so the level depends on which path
        // ran last.
        QualitySettings.SetQualityLevel(0); // For performance.

        SingletonBehaviour<VehicleCamera>.Instance.gameObject.SetActive(false);
    }

    void StartNormalRace(Action onRaceTrackLoaded)
    {
        Camera = SingletonBehaviour<VehicleCamera>.Instance.GetComponent<Camera>();
        TrackGameObject.SetActive(true);

        //place the track and load the vehicle into a predefined scene
        _offScreenVehicleIndicatorUI.Hide();
        // Normal mode invokes the callback at once, so StartEvent and SetUpRace run inside Start
        // during the same frame.
        onRaceTrackLoaded.Invoke();

        QualitySettings.SetQualityLevel(1); // For normal mode
    }

    public void RestartRace()
    {
        // A restart during the tutorial removes the cutscene, so its callback cannot call
        // StartRace again.
        if (_tutorialIntro != null)
        {
            Destroy(_tutorialIntro.gameObject);
        }

        // Switching to Initializing makes Update skip ranking and AI updates while the old
        // vehicles are destroyed.
        State = RaceState.Initializing;

        HideRaceUI();
        UnloadVehicles();

        // A normal restart reloads vehicles through StartEvent(true), which skips the intro
        // cameras. An AR restart reshows the setup UI and loads vehicles directly, because the
        // track is already placed.
        if (CurrentRaceMode == GameController.RaceMode.Normal)
        {
            StartEvent(true);
        }
        else
        {
            _racingARSetupUI.Show(true);
            LoadVehicles();
        }
    }

    public void UnloadVehicles()
    {
        // Destroying the root also removes every vehicle parented under it in LoadVehicles. The
        // ghost is not parented there, so it is destroyed separately.
        Destroy(_vehicleRoot);
        _vehicles.Clear();

        if (_ghostVehicle != null)
        {
            Destroy(_ghostVehicle.gameObject);
            _ghostVehicle = null;
        }

        if (CurrentRaceMode == GameController.RaceMode.AR)
        {
            _offScreenVehicleIndicatorUI.Hide();
        }
    }

    void OnARCancelled()
    {
        // Cancelling AR discards the track, stops the AR session and leaves the race scene without
        // loading any vehicles.
        Destroy(TrackGameObject);
        _arManager.End();

        // Take us back to the game.
        SingletonBehaviour<GameController>.Instance.ReturnToGarage(CurrentEventConfig);
    }

    void Update()
    {
        // The debug canvas is rebuilt every frame and drawn in OnRenderObject.
        _raceDebugCanvas.Clear();

        if (State == RaceState.Initializing)
        {
            return;
        }

        switch (State)
        {
            case RaceState.WaitingToStart:
                if (Time.time >= TimeOfRaceStart)
                {
                    // Enable cars:
                    foreach (var vehicle in _vehicles)
                    {
                        // AI control stays off from LoadVehicles until this moment, so no car
                        // moves during the countdown.
                        vehicle.VehicleAI.enabled = true;
                        vehicle.IsRacing = true;
                    }
                    if (_ghostVehicle != null)
                    {
                        _ghostVehicle.GetComponent<Vehicle>().IsRacing = true;
                    }

                    _raceCountdownAudioSource.PlayOneShot(_countdownGoAudioClip);
                    State = RaceState.Racing;
                }
                else
                {
                    // One beep is played each time the remaining time crosses a whole second. For
                    // example, with 7.02 elapsed of a start at 10 and a deltaTime of 0.03, the
                    // remaining 2.98 rounds up to 3 while 3.01 rounds up to 4, so the clip plays.
                    float timeToCountdown = TimeOfRaceStart - Time.time;
                    if (Mathf.CeilToInt(timeToCountdown) != Mathf.CeilToInt(timeToCountdown + Time.deltaTime))
                    {
                        _raceCountdownAudioSource.PlayOneShot(_countdown321AudioClip);
                    }
                }
                break;

            case RaceState.Racing:
                // Rankings are refreshed before AI targets and the finish check, since both read
                // them; a solo race has no AI to steer.
                RaceRankings.Update();

                if(NumberOfRacers > 1)
                {
                    UpdateAITargets();
                }

                CheckForRaceComplete();
                break;
        }
    }

    void SetUpRace(bool isRestarting)
    {
        _inGameSnapshot.TransitionTo(0.3f);

        // The tutorial branch comes before the mode check, so the tutorial loads vehicles and
        // plays its cutscene in either mode, then calls StartRace when the cutscene ends.
        if (InIntroTutorial)
        {
            LoadVehicles();

            var tutorialIntroGameObject = Instantiate(Utils.ScriptableObjectSingleton<TutorialConfig>.Instance.FirstRaceTutorialCutscenePrefab);
            _tutorialIntro = tutorialIntroGameObject.GetComponent<TutorialIntro>();
            _tutorialIntro.Play(SingletonBehaviour<VehicleCamera>.Instance, _vehicleRoot, PlayerVehicle.gameObject, StartRace);

            AnalyticsSystem.SendEvent("tutorial_race_started", null);
        }
        else if (CurrentRaceMode == GameController.RaceMode.Normal)
        {
            LoadVehicles();

            SingletonBehaviour<LoadingScreen>.Instance.Hide();
            SingletonBehaviour<TrackBackgroundUI>.Instance.Hide();

            //play animation of track if not restarting
            if (!isRestarting)
            {
                _raceIntroAudioSource.Play();

                _introCameraUI.Show();

                // The intro cameras call StartRace when they finish; a restart skips them and
                // starts at once.
                _trackController.PlayIntroCameras(StartRace);
            }
            else
            {
                StartRace();
            }
        }
        else
        {
            // In AR mode vehicles are not loaded here, because PlaceTrack or RestartRace has
            // already loaded them.
            SingletonBehaviour<LoadingScreen>.Instance.Hide();
            SingletonBehaviour<TrackBackgroundUI>.Instance.Hide();

            StartRace();
        }
    }

    public bool InIntroTutorial
    {
        get
        {
            // True when GameController is in the intro tutorial, or in the editor when the debug
            // flag is set.
            return SingletonBehaviour<GameController>.Instance.InIntroTutorial || (Application.isEditor && _testTutorial);

        }
    }

    void CheckForRaceComplete()
    {
        // Only the player's finish ends the race, whatever the AI positions are. RaceComplete sets
        // State to Finished, so this check runs only once.
        if (PlayerVehicle.RaceState.HasFinished)
        {
            // Tutorial results are never sent to the leaderboard.
            RaceComplete(RaceRankings.GetRank(PlayerVehicle), !InIntroTutorial);

            _offScreenVehicleIndicatorUI.Hide();
        }
    }

    void RaceComplete(int position, bool reportTimeToLeaderboard = true)
    {
        if (InIntroTutorial)
        {
            AnalyticsSystem.SendEvent("tutorial_race_completed_with_position", null, position);
            AnalyticsSystem.SendEvent("tutorial_race_completed_with_time", null, PlayerVehicle.RaceState.RaceTime);
        }

        // This count is read before the increment below. The event_finished_with_position count is
        // read after it, so the two differ by one.
        AnalyticsSystem.SendEvent("event_finished_with_attempts",
            new[]
            {
                new KeyValuePair<string, object>("event_name", CurrentEventConfig.InternalName),
                new KeyValuePair<string, object>("position", position)
            },
            SingletonBehaviour<RaceResultsManager>.Instance.GetNumberOfTimesPlayed(CurrentEventConfig));

        HideRaceUI();
        _raceFinishedSnapshot.TransitionTo(0.3f);

        foreach (var vehicle in _vehicles)
        {
            vehicle.IsRacing = false;
        }

        // The best lap time is sent to the leaderboard, even for time trials that show total race
        // time. Without reporting, an empty promise still gives the results screen a value.
        Leaderboard.RankAndTimePromise promise = reportTimeToLeaderboard ? SingletonBehaviour<RaceResultsManager>.Instance.RegisterLapTime(CurrentEventConfig, PlayerVehicle.RaceState.BestLapTime) : new Leaderboard.RankAndTimePromise(CurrentEventConfig);
        SingletonBehaviour<RaceResultsManager>.Instance.IncrementNumberOfTimesPlayed(CurrentEventConfig);

        //show player race results screen with points quality of driving
        State = RaceState.Finished;

        switch (CurrentEventConfig.EventType)
        {
            case EventType.Race:
                AnalyticsSystem.SendEvent("event_finished_with_position",
                    new[]
                    {
                        new KeyValuePair<string, object>("event_name", CurrentEventConfig.InternalName),
                        new KeyValuePair<string, object>("position", position)
                    },
                    SingletonBehaviour<RaceResultsManager>.Instance.GetNumberOfTimesPlayed(CurrentEventConfig));

                AnalyticsSystem.SendEvent("event_finished_with_time",
                    new[]
                    {
                        new KeyValuePair<string, object>("event_name", CurrentEventConfig.InternalName),
                        new KeyValuePair<string, object>("position", position)
                    },
                    PlayerVehicle.RaceState.RaceTime);

                _raceUI.Hide();
                SingletonBehaviour<RaceFinishedUI>.Instance.Show(CurrentEventConfig, position, PlayerVehicle.RaceState.BestLapTime, promise);
                break;

            case EventType.TimeTrial:
                AnalyticsSystem.SendEvent("event_finished_with_time",
                    new[] { new KeyValuePair<string, object>("event_name", CurrentEventConfig.InternalName) },
                    PlayerVehicle.RaceState.RaceTime);

                _timeTrialUI.Hide();
                SingletonBehaviour<RaceFinishedUI>.Instance.Show(CurrentEventConfig, position, PlayerVehicle.RaceState.RaceTime, promise);
                break;

            default:
                // Any other event type throws after State has already been set to Finished and the
                // vehicles stopped.
                throw new ArgumentOutOfRangeException();
        }
        // With HumanControlsSpeed cleared, the player's VehicleAI no longer leaves speed to the
        // player once the race is over.
        PlayerVehicle.VehicleAI.HumanControlsSpeed = false;
    }


    void HideRaceUI()
    {
        // The pause action is removed only if it is the current back-button action, so another
        // screen's action is left in place.
        BackButtonUI.Instance.PopBackButtonOnlyIfCurrentAction(PauseButton);
        SingletonBehaviour<DrivingUI>.Instance.HideInstantly();
        _offScreenVehicleIndicatorUI.Hide();

        // Like RaceComplete, this throws for an event type that is neither Race nor TimeTrial.
        switch (CurrentEventConfig.EventType)
        {
            case EventType.Race:
                _raceUI.Hide();
                break;

            case EventType.TimeTrial:
                _timeTrialUI.Hide();
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }
    }

    [CommandHandler(Name = "CompleteRace")]
    void CompleteRaceConsoleCommand(int position = 1)
    {
        // Ends the race at once with the given position, 1 by default, and never reports to the
        // leaderboard.
        RaceComplete(position, false);
    }

    /// <summary>
    /// Computes a base target progress by blending how far the race should be, from elapsed time
    /// over IdealRaceTime, with the player's real progress. For example, 60 of 120 seconds gives
    /// 0.5; with the player at 0.4 and strength 0.25 the base is 0.475. Each AI then aims at that
    /// base plus its rank offset, minus a pack-wide offset.
    /// </summary>
    void UpdateAITargets()
    {
		CurvySpline spline = SingletonBehaviour<TrackController>.Instance.Spline;

        //compare absolute progresoin with time
        var progressionWRTTime = (Time.time - TimeOfRaceStart) / CurrentEventConfig.IdealRaceTime;
        var progressionWRTPlayer = PlayerVehicle.RaceState.NormalizedProgression;

        var targetProgressionWRTPlayer = Mathf.Lerp(progressionWRTTime, progressionWRTPlayer,
            CurrentEventConfig.HumanRubberBandingStrength);

		// The maximum offset is scaled by the base progress, so the AI spread starts at zero and
		// grows as the race goes on.
		float maxOffsetDistance = targetProgressionWRTPlayer * Utils.ScriptableObjectSingleton<AIAbilityConfig>.Instance
                                  .GetMaxRankOffset(NumberOfRacers - 1);
        // The negative sign moves the whole AI pack back by the largest rank offset.
        float offsetNormalized = -DistanceToNormalizedProgression(maxOffsetDistance, spline);

        var rankIndex = 0;
        // rankIndex counts only AI vehicles, so the leading AI always gets index 0 wherever the
        // player is ranked.
        foreach(var vehicle in RaceRankings.RankedVehicles)
		{
            if (vehicle.IsHumanPlayer)
                continue;
            
			float ai_distance_offset = Utils.ScriptableObjectSingleton<AIAbilityConfig>.Instance
			                                   .GetDistanceOffsetForRank(rankIndex++, NumberOfRacers - 1);
			float ai_progression_offset = DistanceToNormalizedProgression(ai_distance_offset, spline);

			float targetNormalizedProgression = targetProgressionWRTPlayer + ai_progression_offset + offsetNormalized;

			vehicle.VehicleAI.TargetNormalizedProgression = targetNormalizedProgression;
		}
	}

    void OnRenderObject()
    {
        using (var staterenderer = new StatefulDebugRenderer(true))
        {
            _raceDebugCanvas.Draw(staterenderer);
        }
    }

    /// <summary>
    /// Converts a track distance into a share of the whole race. For example, 50 units on a
    /// 1000-unit spline over 3 laps gives 0.05 / 3, about 0.0167.
    /// </summary>
    float DistanceToNormalizedProgression(float distance, CurvySpline spline)
    {
        return (distance / spline.Length) / NumberOfLaps;
    }

    void StartRace()
    {
        // In normal mode the vehicle camera stays off until this point, after the intro cameras
        // finish.
        if (CurrentRaceMode == GameController.RaceMode.Normal)
        {
            // Activate cue camera zoom out.
            SingletonBehaviour<VehicleCamera>.Instance.gameObject.SetActive(true);
        }

        //dont need to disable after animation as same camera recyled for driving
        _introCameraUI.Hide();

        // A time trial waits for the player to pick a goal; OnTimeTrialGoalSelected then starts
        // the countdown.
        if (CurrentEventConfig.EventType == EventType.TimeTrial)
        {
            _timeTrialGoalSelectUI.Show(CurrentEventConfig.TimeTrialGoalTimes, OnTimeTrialGoalSelected);
        }
        else
        {
            StartRaceCountdown();
        }
    }

    /// <summary>
    /// This is the AR path's vehicle load: it locks the placed track, then spawns the racers.
    /// </summary>
    public void PlaceTrack()
    {
        _arManager.IsObjectLockedInPosition = true;

        LoadVehicles();
    }

    void LoadVehicles()
    {
        _ghostVehicles.Clear();
        _vehicles.Clear();

        // Takes the lowest-Position spawn points, one per racer, and fails if the track has too
        // few.
        _spawnpoints = UnityEngine.Object
            .FindObjectsOfType<VehicleSpawnPoint>()
            .OrderBy(x => x.Position)
            .Take(CurrentEventConfig.NumberOfRacers)
            .ToArray();

        if(_spawnpoints.Length < CurrentEventConfig.NumberOfRacers)
        {
            throw new InvalidOperationException("Not enough spawn points on the track (need "
                + CurrentEventConfig.NumberOfRacers + ")");
        }

        // Names are picked by spawn index, so the name at the player's index is drawn but never
        // shown.
        var random_player_names = Utils.ScriptableObjectSingleton<PlayerNameConfig>.Instance
            .GetRandomPlayerNames(CurrentEventConfig.NumberOfRacers);

        if (CurrentRaceMode == GameController.RaceMode.AR)
        {
            _offScreenVehicleIndicatorUI.Show();
        }

        _vehicleRoot = new GameObject("Vehicles");

        // AI cars are drawn from every config except the player's, reused in turn when there are
        // more AI than configs. For example, with 3 configs and 5 AI, the indices 0 to 4 map to
        // configs 0, 1, 2, 0, 1.
        var shuffledVehicles = Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance
            .ConfigList.Where(vehicleConfig => vehicleConfig != _currentPlayerVehicleConfig)
            .Shuffle()
            .ToArray();

        for (int spawnpointIndex = 0; spawnpointIndex < _spawnpoints.Length; spawnpointIndex++)
        {

            VehicleSpawnPoint spawnpoint = _spawnpoints[spawnpointIndex];
            Vehicle vehicle;

            // In the tutorial the player takes the first spawn point and the AI cars use the fixed
            // tutorial vehicles and colours. Otherwise the player takes the last spawn point.
            if (InIntroTutorial)
            {
                if (spawnpointIndex == 0)
                {
                    vehicle = LoadPlayerVehicle(spawnpoint);
                }
                else
                {
                    var vehicleConfig = Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance
                        .GetVehicleConfig(Utils.ScriptableObjectSingleton<TutorialConfig>.Instance
                            .TutorialVehicles[spawnpointIndex - 1]);

                    var vehicleColor = Utils.ScriptableObjectSingleton<VehicleColourConfig>.Instance.GetColor(
                        Utils.ScriptableObjectSingleton<TutorialConfig>.Instance
                            .TutorialColours[spawnpointIndex - 1]);

                    vehicle = LoadAIVehicle(spawnpoint, random_player_names[spawnpointIndex], vehicleConfig, vehicleColor);
                }
            }
            else
            {
                if (spawnpointIndex == _spawnpoints.Length - 1)
                {
                    vehicle = LoadPlayerVehicle(spawnpoint);
                }
                else
                {
                    var vehicleConfig = shuffledVehicles[spawnpointIndex % shuffledVehicles.Length];
                    var vehicleColor = Utils.ScriptableObjectSingleton<VehicleColourConfig>.Instance
                        .GetRandomColorInSets(vehicleConfig.SupportedColorSets);

                    vehicle = LoadAIVehicle(spawnpoint, random_player_names[spawnpointIndex], vehicleConfig,
                        vehicleColor);
                }
            }

            vehicle.transform.SetParent(_vehicleRoot.transform, true);
            // Produces names such as "Vehicle 2 (human) BMW_X6_M" in the hierarchy.
            vehicle.name = "Vehicle " + spawnpointIndex + (!vehicle.IsHumanPlayer ? string.Empty : " (human)")
                + " " + vehicle.VehicleConfig.AssetName;

            vehicle.VehicleAI.enabled = false;
            _vehicles.Add(vehicle);
        }

        // Rankings are rebuilt from the new list on every load, so a restart never keeps old
        // vehicles.
        RaceRankings = new RaceRankings(_vehicles);
    }

    void StartRaceCountdown()
    {
        SingletonBehaviour<DrivingUI>.Instance.Setup(PlayerVehicle);

        // Pushes the pause action onto the back button; HideRaceUI removes it.
        BackButtonUI.Instance.PushBackButtonAction(this.GetType().ToString(), PauseButton, BackButtonUI.SpriteType.Pause, false);

        State = RaceState.WaitingToStart;
        // Update compares Time.time against this value to play the countdown beeps and release the
        // cars.
        TimeOfRaceStart = Time.time + _countdownSeconds;

        //setup UI
        if (CurrentEventConfig.EventType == EventType.Race)
        {
            _raceUI.Setup(PlayerVehicle);
        }
        else
        {
            _timeTrialUI.Setup(PlayerVehicle, CurrentTimeTrialGoal, CurrentEventConfig.TimeTrialGoalTimes);
        }

        // The start countdown passes game time with false; a resume after a pause passes a
        // realtime value with true.
        _countdownUI.Setup(TimeOfRaceStart, false);

        //unhide ui
        SingletonBehaviour<DrivingUI>.Instance.Show();

        //setup camera to follow player
        SingletonBehaviour<VehicleCamera>.Instance.SetTarget(PlayerVehicle);
    }

    void ResumeGameAfterPause()
    {
        // Resuming during the race adds a realtime countdown before the game unpauses. Resuming
        // during the start countdown unpauses at once, since that countdown already gives the
        // delay.
        if (SingletonBehaviour<RaceController>.Instance.State != RaceController.RaceState.WaitingToStart)
        {
            //start countdown timer again for player to enter place
            float timeOfResume = (Time.realtimeSinceStartup + _countdownSeconds);

            _countdownUI.Setup(timeOfResume, true);

            StartCoroutine(WaitToStartRaceAfterPause(_countdownSeconds));
        }
        else
        {
            SingletonBehaviour<AudioManager>.Instance.MuteTemporarily(false);
            Time.timeScale = 1;
        }
    }

    IEnumerator WaitToStartRaceAfterPause(float waitTime)
    {
        BackButtonUI.Instance.SetBackButtonVisibility(false);
        // A realtime wait is needed because WaitForSeconds would never end while Time.timeScale is
        // zero.
        yield return new WaitForSecondsRealtime(waitTime);
        Time.timeScale = 1;
        SingletonBehaviour<AudioManager>.Instance.MuteTemporarily(false);
        BackButtonUI.Instance.SetBackButtonVisibility(true);
    }

    Vehicle LoadAIVehicle(VehicleSpawnPoint spawnpoint, string name, VehicleConfig vehicleConfig, VehicleColor color)
    {
        Vehicle vehicle = LoadVehicle(spawnpoint, vehicleConfig);

        vehicle.Setup(false, name, color, vehicleConfig, NumberOfLaps);

        // The name tag is made a child of the AI vehicle so it moves with the car.
        TextMeshPro nameTag = Instantiate(_nameTag, vehicle.transform, false);
        nameTag.text = name;

        // Get all audio sources and change the output mixer group
        foreach (var source in vehicle.GetComponent<EVP.VehicleAudio>().GetComponentsInChildren<AudioSource>())
        {
            source.outputAudioMixerGroup = _aiVehicleMixerGroup;
        }

        return vehicle;
    }

    Vehicle LoadPlayerVehicle(VehicleSpawnPoint spawnpoint)
    {
        Vehicle vehicle = LoadVehicle(spawnpoint, _currentPlayerVehicleConfig);

        // PlayerVehicle is set before Setup so later steps can read it; the tutorial always uses
        // the vehicle's default colour.
        PlayerVehicle = vehicle;

        var color = InIntroTutorial ? _currentPlayerVehicleConfig.DefaultExteriorColor :
            SingletonBehaviour<VehicleManager>.Instance.GetPlayerExteriorVehicleColor(_currentPlayerVehicleConfig);

        vehicle.Setup(true, null, color, _currentPlayerVehicleConfig, NumberOfLaps);

        // The flag is set here and cleared again in RaceComplete.
        vehicle.GetComponent<VehicleAI>().HumanControlsSpeed = true;

        //ensure camera connects to player vehicle
        SingletonBehaviour<VehicleCamera>.Instance.SetTarget(vehicle);

        return vehicle;
    }

    void LoadGhostVehicle(VehicleSpawnPoint vehicleSpawnPoint, TimeTrialGoal timeTrialGoal)
    {
        VehicleRecording recording = LoadGhostRecording(timeTrialGoal);
        // With no recording found, no ghost is created and the time trial goes on without one.
        if (recording == null)
        {
            return;
        }

        var vehicle = LoadVehicle(vehicleSpawnPoint, Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(recording.VehicleName));
        vehicle.Setup(false, null, null, Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(recording.VehicleName), NumberOfLaps);

        // The ghost is not added to _vehicles, so it is neither ranked nor given AI targets;
        // Update only sets IsRacing on it.
        _ghostVehicle = vehicle.gameObject.AddComponent<VehicleGhost>();
        _ghostVehicle.LoadRecording(TrackGameObject.transform, recording);
    }

    VehicleRecording LoadGhostRecording(TimeTrialGoal timeTrialGoal)
    {
        string goalFileName = timeTrialGoal.GetInternalName();

        // A file in persistent data at GhostRecordings/<event>/<goal>.bytes takes priority.
        // Otherwise the same path without the extension is loaded from Resources.
        string fileName = Application.persistentDataPath + "/GhostRecordings/" + CurrentEventConfig.InternalName + "/" + goalFileName + ".bytes";

        VehicleRecording recording = null;
        if (File.Exists(fileName))
        {
            //use custom file from persistent data
            Debug.LogWarning("USING " + goalFileName + " GHOST FROM PERSISTENT DATA");
            recording = new VehicleRecording(fileName);
        }
        else
        {
            string resourcePath = "GhostRecordings/" + CurrentEventConfig.InternalName + "/" + goalFileName;
            TextAsset recordingTextAsset = Resources.Load<TextAsset>(resourcePath);
            if (recordingTextAsset != null)
            {
                recording = new VehicleRecording(recordingTextAsset.bytes);
            }
            else
            {
                Debug.LogError("Couldn't find ghost recording for " + goalFileName + ". Looked in " + resourcePath);
            }
        }
        return recording;
    }

    Vehicle LoadVehicle(VehicleSpawnPoint spawnpoint, VehicleConfig vehicleConfig)
    {
        // The InGame prefab is instantiated at the spawn point's position and rotation, and
        // activated so the instance runs even if the prefab asset is stored inactive.
        var vehicleObject = Instantiate(vehicleConfig.Load(VehicleConfig.PrefabType.InGame), spawnpoint.transform.position, spawnpoint.transform.rotation);
        vehicleObject.SetActive(true);
        var vehicle = vehicleObject.GetComponent<Vehicle>();

        return vehicle;
    }
}
