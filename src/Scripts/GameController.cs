/*
 * Keeps the event, vehicle and race mode chosen for the current race and then loads the track
 * scene. It can also start the intro tutorial race from the tutorial config, or go back to the
 * garage: that path shows the loading screen, stops each race vehicle's audio and loads the
 * "Garage" scene 0.4 seconds later. The game is saved whenever the app is paused.
 */
using System.Collections;
using IAPStoreUI;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Controls critical parts of the game, such as starting a track or returning to the garage.
/// </summary>
class GameController : SingletonBehaviour<GameController> {
	public RaceEventConfig CurrentEventConfig { get; private set; }
	public VehicleConfig CurrentVehicleConfig { get; private set; }
	public RaceMode CurrentRaceMode { get; private set; }
	/// <summary>
	/// Reading returns only _isInIntroTutorial. Setting also copies the value into _testTutorial;
	/// StartIntroTutorial sets the field directly instead.
	/// </summary>
	public bool InIntroTutorial { get { return _isInIntroTutorial; } set { _isInIntroTutorial = value; _testTutorial = value; } }

	[SerializeField] bool _testTutorial;
	bool _isInIntroTutorial;

	public enum RaceMode {
		Normal = 0,
		AR = 1
	}

	public void StartRace(RaceEventConfig raceEventConfig, VehicleConfig vehicleConfig, RaceMode racemode) {
		CurrentEventConfig = raceEventConfig;
		CurrentRaceMode = racemode;
		CurrentVehicleConfig = vehicleConfig;

		Debug.Log("Showing loading screen");
		// During the intro tutorial the loading screen gets null instead of the event config.
		LoadingScreen.Instance.Show(!InIntroTutorial ? CurrentEventConfig : null);

		Debug.Log($"Loading track {raceEventConfig.Track.AssetName}");
		// The three Current properties are set before the scene load so that code in the track
		// scene can read them.
		SceneManager.LoadScene(raceEventConfig.Track.AssetName);
	}

	public void StartIntroTutorial() {
		Debug.Log("Start intro tutorial");

		_isInIntroTutorial = true;
		StartRace(Utils.ScriptableObjectSingleton<TutorialConfig>.Instance.RaceEventConfig, Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.GetVehicleConfig(Utils.ScriptableObjectSingleton<TutorialConfig>.Instance.TutorialVehicleAssetName), RaceMode.Normal);
	}

	public void ReturnToGarage(RaceEventConfig currentEventConfig) {
		LoadingScreen.Instance.Show(currentEventConfig);
		// The config is cleared only after it has been passed to the loading screen.
		CurrentEventConfig = null;

		// Stop the vehicle sounds
		foreach (var vehicle in RaceController.Instance.Vehicles) {
			// Every vehicle is expected to carry an FmodVehicleAudio component.
			vehicle.GetComponent<FmodVehicleAudio>().Stop();
		}

		StartCoroutine(LoadGarageAfterDelay());
	}

	IEnumerator LoadGarageAfterDelay() {
		yield return new WaitForSeconds(0.4f);
		SceneManager.LoadScene("Garage");
	}

	// Attempt to save the game if the app loses focus
	void OnApplicationPause(bool paused) {
		// Saving happens only when the app goes into the background, not when it resumes.
		if (paused) {
			SaveSystem.Instance.SaveNow();
		}
	}
}
