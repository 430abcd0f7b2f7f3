/*
 * Runs the tutorial's opening sequence as a chain of timeline directors. Play hides the player
 * vehicle and camera, binds the AI track and spawns the show-off camera rig. A coroutine then
 * stages the preloaded vehicles and waits for the loading screen to hide. The intro timeline
 * plays, then the show-off cameras with a welcome message, whose callback plays the transition
 * timeline. EndIntro restores the player vehicle and camera, calls the caller's callback and
 * destroys all three directors; each step starts the next through a callback, so the order is
 * fixed.
 */
using System;
using System.Collections;
using UnityEngine;
using Cinemachine;
using UnityEngine.Playables;

class TutorialIntro : MonoBehaviour
{
    [SerializeField]
    private PlayableDirector _introSequenceDirector;
    [SerializeField]
    private PlayableDirector _transitionToPlayerVehicleDirector;
    [SerializeField]
    private PlayableDirector _vehicleShowOffCamerasDirectorPrefab;
    [SerializeField]
    private GameObject _highQualityPlayerVehicle;
    [SerializeField]
    private GameObject _tutorialText;
    [SerializeField]
    private CinemachineSettableExternalCamera _cmShowOffCameraReference;
    [SerializeField]
    private CinemachineSettableExternalCamera _cmVehicleCameraReference;

    [SerializeField, Header("Localisation Strings")]
    private I2.Loc.LocalizedString _welcomeMessageString;

    private GameObject _playerVehicle;
    private GameObject _playableVehiclesContainer;
    private Action _onComplete;
    private VehicleCamera _vehicleCamera;
    private PlayableDirector _vehicleShowOffCamerasDirector;

    /// <summary>
    /// The player vehicle and vehicle camera stay hidden from here until EndIntro, and onComplete
    /// is stored to be called there.
    /// </summary>
    public void Play(VehicleCamera vehicleCamera, GameObject playableVehiclesContainer, GameObject playerVehicle, Action onComplete)
    {
        AnalyticsSystem.SendEvent("tutorial_intro_started");
        _onComplete = onComplete;
        _vehicleCamera = vehicleCamera;

        _tutorialText.gameObject.SetActive(false);
        _vehicleCamera.gameObject.SetActive(false);

        gameObject.SetActive(true);
        _playableVehiclesContainer = playableVehiclesContainer;
        _playerVehicle = playerVehicle;
        _playerVehicle.gameObject.SetActive(false);

        _cmVehicleCameraReference.TargetCamera = vehicleCamera.GetComponent<Camera>();

        // Each timeline output whose stream is named "AI Vehicles" is bound to the given
        // container, so that track drives the caller's vehicles.
        foreach (PlayableBinding playableBinding in _introSequenceDirector.playableAsset.outputs)
        {
            if (playableBinding.streamName == "AI Vehicles")
            {
                _introSequenceDirector.SetGenericBinding(playableBinding.sourceObject, playableVehiclesContainer);
            }
        }

        // The show-off camera rig is spawned at the player vehicle's pose as a child of this
        // object, and its camera feeds the show-off Cinemachine reference. It stays inactive until
        // ShowIntroMessage.
        _vehicleShowOffCamerasDirector = Instantiate(_vehicleShowOffCamerasDirectorPrefab, playerVehicle.transform.position, playerVehicle.transform.rotation, transform);
        _cmShowOffCameraReference.TargetCamera = _vehicleShowOffCamerasDirector.GetComponentInChildren<Camera>();
        _vehicleShowOffCamerasDirector.gameObject.SetActive(false);

        _transitionToPlayerVehicleDirector.gameObject.SetActive(false);

        StartCoroutine(PreloadVehicles());
    }

    /// <summary>
    /// Moves every TutorialVehicleLoader under this object, inactive ones included, to 5 units in
    /// front of the intro camera and holds them there for one frame. It then puts them back and
    /// waits one more frame before asking the loading screen to hide.
    /// </summary>
    private IEnumerator PreloadVehicles()
    {
        var camera = _introSequenceDirector.GetComponentInChildren<Camera>();
        var tutorialVehicles = GetComponentsInChildren<TutorialVehicleLoader>(true);
        foreach (var tutorialVehicle in tutorialVehicles)
        {
            tutorialVehicle.PreloadTextures(camera);
        }

        yield return null;

        foreach (var tutorialVehicle in tutorialVehicles)
        {
            tutorialVehicle.EndPreloading();
        }

        yield return null;

        // The intro timeline starts only after the loading screen has passed its minimum display
        // time.
        LoadingScreen.Instance.HideThen(() =>
        {
            _introSequenceDirector.Play();
            StartCoroutine(WaitForDirectorToFinish(_introSequenceDirector, ShowIntroMessage));
        });
    }

    private void ShowIntroMessage()
    {
        // The high-quality vehicle moves under this object with its world pose kept, before the
        // intro director's object is deactivated below.
        _highQualityPlayerVehicle.transform.SetParent(transform, true);

        _introSequenceDirector.Pause();
        _playableVehiclesContainer.SetActive(true);
        _introSequenceDirector.gameObject.SetActive(false);
        _vehicleShowOffCamerasDirector.gameObject.SetActive(true);
        _vehicleShowOffCamerasDirector.Play();

        // The welcome message waits on the player, and its callback moves on to the camera
        // transition.
        InGameTutorialUI.Instance.Show(_welcomeMessageString.ToString(), TransitionToRaceCamera);
    }

    private void TransitionToRaceCamera()
    {
        _vehicleShowOffCamerasDirector.gameObject.SetActive(false);
        _tutorialText.gameObject.SetActive(true);
        _transitionToPlayerVehicleDirector.gameObject.SetActive(true);
        _transitionToPlayerVehicleDirector.Play();
        StartCoroutine(WaitForDirectorToFinish(_transitionToPlayerVehicleDirector, EndIntro));
    }

    private void EndIntro()
    {
        _highQualityPlayerVehicle.gameObject.SetActive(false);

        _playerVehicle.SetActive(true);
        _vehicleCamera.gameObject.SetActive(true);
        _tutorialText.gameObject.SetActive(true);
        _onComplete();

        // The caller's callback runs before the three director objects are destroyed.
        Destroy(_introSequenceDirector.gameObject);
        Destroy(_transitionToPlayerVehicleDirector.gameObject);
        Destroy(_vehicleShowOffCamerasDirector.gameObject);
    }

    private IEnumerator WaitForDirectorToFinish(PlayableDirector director, Action onComplete)
    {
        // Polls director time each frame. With a duration of 8.0 seconds, the callback fires on
        // the first frame where time reaches 7.9 or more.
        while (director.time < director.duration - 0.1f)
        {
            yield return null;
        }
        Debug.Log("Director complete: " + director.state + " " + director.time + " " + director.duration);
        onComplete();
    }
}
