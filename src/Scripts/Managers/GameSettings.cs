/*
 * Caches the accelerometer preference in a static field. The static constructor loads it once from
 * PlayerPrefs, and each set writes it back.
 */
using UnityEngine;

static class GameSettings {

	static bool _useAccelerometerControls;

	public static bool UseAccelerometerControls {
		get { return _useAccelerometerControls; }
		set {
			_useAccelerometerControls = value;
			PlayerPrefs.SetInt("SpaceExplorers/UseAccelerometer", _useAccelerometerControls ? 1 : 0);
		}
	}

	static GameSettings() {
		// A missing key reads as 0, so the default is false.
		_useAccelerometerControls = PlayerPrefs.GetInt("SpaceExplorers/UseAccelerometer") == 1;
	}
}
