/*
 * Shows a "new" marker through the animator bool "Visible" for events that are unlocked but never
 * played, applied each time the object is enabled.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class EventInfoButton : MonoBehaviour {
	[SerializeField] Animator _animator;

	bool _isNew;

	public void Setup(RaceEventConfig raceEventConfig) {
		_isNew = RaceResultsManager.Instance.IsEventUnlocked(raceEventConfig) && RaceResultsManager.Instance.GetNumberOfTimesPlayed(raceEventConfig) == 0;
	}

	void OnEnable() {
		_animator.SetBool("Visible", _isNew);
	}
}
