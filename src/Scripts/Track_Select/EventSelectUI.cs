/*
 * Shows the event selection screen. Show stores the close callback, animates the screen in,
 * rebuilds the event list, writes the unlocked and total event counts, and registers BackButton as
 * the back action. BackButton animates the screen out, runs the callback and deactivates the
 * object one second later. Clicking an unlocked event opens the info popup for that event's
 * button, and clicking a locked one does nothing.
 */
using System.Collections;
using System.Linq;
using EventSelect;
using I2.Loc;
using TMPro;
using UnityEngine;

/// <summary>
/// Displays the list of events that the player can select and the event info UI.
/// </summary>
class EventSelectUI : MonoBehaviour {
	[SerializeField] EventList _eventList;
	[SerializeField] EventInfoUI _eventInfoUI;
	[SerializeField] Animator _animator;

	[SerializeField] TextMeshProUGUI _unlockedEventCountText;

	[SerializeField] AudioClip _backSound;

	[Header("Localisation Strings")]
	[SerializeField] LocalizedString _unlockedEventCountString;

	System.Action _onClose;

	void Awake() {
		// The screen starts hidden until Show activates it.
		gameObject.SetActive(false);
	}

	public void Show(System.Action onClose, bool instantly) {
		SingletonBehaviour<TutorialManager>.Instance.MarkTutorialAsSeen("Event Select");

		_onClose = onClose;
		// Cancels a pending deactivation from an earlier BackButton, so reopening within a second
		// is not hidden.
		StopAllCoroutines();
		gameObject.SetActive(true);
		_animator.SetBool("Visible", true);
		_animator.SetBool("Instantly", instantly);

		// Every Show rebuilds all event buttons from the current configs.
		_eventList.Setup(OnEventSelected);

		// The localized string receives two arguments: the number of unlocked events and the total
		// number of events.
		_unlockedEventCountText.text = _unlockedEventCountString.ToString(Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.Configs.Where(c => RaceResultsManager.Instance.IsEventUnlocked(c)).Count(), Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.Configs.Length);

		BackButtonUI.Instance.PushBackButtonAction("EventSelectUI", BackButton, spriteType: BackButtonUI.SpriteType.Back);
	}

	public void BackButton() {
		_animator.SetBool("Visible", false);
		_onClose();
		AudioManager.Instance.PlayButtonPressSound(_backSound);
		StartCoroutine(WaitThenCallCallback());
	}

	IEnumerator WaitThenCallCallback() {
		// The object stays active for one second after Visible is cleared, while the animator
		// handles the change.
		yield return new WaitForSeconds(1);
		gameObject.SetActive(false);
	}

	void OnEventSelected(RaceEventConfig raceEventConfig, bool isUnlocked) {
		if (isUnlocked) {
			AudioManager.Instance.PlayButtonPressSound();
			ShowEventConfig(raceEventConfig, false);
		}
	}

	public void ShowEventConfig(RaceEventConfig raceEventConfig, bool instantly) {
		_eventInfoUI.Show(raceEventConfig, _eventList.GetButtonRectTransform(raceEventConfig), instantly);
	}

	void OnEventPopupClosed() {	}
}
