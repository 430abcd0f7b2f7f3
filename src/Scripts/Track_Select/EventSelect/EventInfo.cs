/*
 * Fills a track or event panel from a RaceEventConfig. Unlocked events show their name, images,
 * points, laps, racers, difficulty, best lap and, when asked, a leaderboard rank. Locked events
 * show only the points required, or a message when the track is not in the build. The animator
 * bool "IsUnlocked" drives the unlock visuals; the first time an unlocked event is shown it flips
 * after one second and is marked as seen. LateUpdate moves the background sideways in proportion
 * to the panel's distance from the canvas centre.
 */
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using I2.Loc;

namespace EventSelect {

	/// <summary>
	///   Displays pop-up information about the selected track.
	///   Used in both the EventSelectUI and the RaceResultsUI.
	/// </summary>
	class EventInfo : MonoBehaviour {

		public bool IsUnlocked { get; private set; }

		[SerializeField] Animator _animator;
		[SerializeField] TextMeshProUGUI _trackNameText;
		[SerializeField] Image _trackImage;
		[SerializeField] Image _trackMapImage;
		[SerializeField] TextMeshProUGUI _eventTypeText;
		[SerializeField] TextMeshProUGUI _racePointsText;
		[SerializeField] TextMeshProUGUI _eventTitleText;
		[SerializeField] TextMeshProUGUI _bestLapTimeText;
		[SerializeField] TextMeshProUGUI _rankText;
		[SerializeField] TextMeshProUGUI _trackInfoText;
		[SerializeField] TextMeshProUGUI _lapCountText;
		[SerializeField] TextMeshProUGUI _racerCountText;
		[SerializeField] TextMeshProUGUI _difficultyText;

		[Header("Values")]
		[SerializeField] float _parallaxStrength;

		[Header("Localisation Strings")]
		[SerializeField] LocalizedString _racePointsString;
		[SerializeField] LocalizedString _bestLapTimeString;
		[SerializeField] LocalizedString _trackInfoString;
		[SerializeField] LocalizedString _racePointsRequiredString;
		[SerializeField] LocalizedString _rankString;
		[SerializeField] LocalizedString _lapCountString;
		[SerializeField] LocalizedString _racerCountString;
		[SerializeField] LocalizedString _difficultyString;
		[SerializeField] LocalizedString _eventDescriptionAndNumberString;

		[SerializeField] RectTransform _backgroundImageTransform;

		RaceEventConfig _raceEventConfig;

		RectTransform _canvasRectTransform;

		public void Setup(RaceEventConfig raceEventConfig, bool fullInfo) {
			// LateUpdate needs this cached canvas rect.
			_canvasRectTransform = GetComponentInParent<Canvas>().GetComponent<RectTransform>();

			// Resets the animator to its default state so the previous event's unlock state does
			// not carry over.
			_animator.Rebind();

			IsUnlocked = RaceResultsManager.Instance.IsEventUnlocked(raceEventConfig);

			_raceEventConfig = raceEventConfig;

			// Unity calls OnEnable only on activation, so a panel that is already active and
			// reused for another event is re-evaluated here. This must come after IsUnlocked and
			// _raceEventConfig are set.
			if (isActiveAndEnabled) {
				OnEnable();
			}

			if (IsUnlocked) {
				// The rank stays hidden until the leaderboard callback shows it.
				_rankText.gameObject.SetActive(false);
				_trackNameText.text = raceEventConfig.Track.Name;
				_trackImage.sprite = raceEventConfig.Track.LoadTrackImage();
				_trackMapImage.sprite = raceEventConfig.Track.LoadTrackMapImage(raceEventConfig.RaceDirection);
				// The localisation term is built from the event type and the race direction,
				// followed by " Event Type".
				_eventTypeText.text = LocalizationManager.GetTermTranslation($"{raceEventConfig.EventType} {raceEventConfig.RaceDirection} Event Type");
				var points = RaceResultsManager.Instance.GetPoints(raceEventConfig);
				var maximumRacePoints = RaceResultsManager.Instance.GetMaximumNumberOfRacePoints(raceEventConfig);
				_racePointsText.text = _racePointsString.ToString(points, maximumRacePoints);
				_lapCountText.text = _lapCountString.ToString(raceEventConfig.NumberOfLaps);
				_racerCountText.text = _racerCountString.ToString(raceEventConfig.NumberOfRacers);
				_difficultyText.text = _difficultyString.ToString(LocalizationManager.GetTermTranslation("Track Difficulty " + raceEventConfig.Difficulty));
				var bestLapTime = RaceResultsManager.Instance.GetBestLapTime(raceEventConfig);
				// A best lap time of zero or less means no time has been recorded, so the line is
				// hidden.
				if (bestLapTime > 0f) {
					_bestLapTimeText.gameObject.SetActive(true);
					_bestLapTimeText.text = _bestLapTimeString.ToString(bestLapTime.SecondsToMinutesSecondsMillisecondsString());
				} else {
					_bestLapTimeText.gameObject.SetActive(false);
				}
				_trackInfoText.text = _trackInfoString.ToString(LocalizationManager.GetTermTranslation($"Track Difficulty {raceEventConfig.Track.Difficulty}"), raceEventConfig.Track.NumberOfCorners);
				_eventTitleText.text = _eventDescriptionAndNumberString.ToString(raceEventConfig.EventNumber, raceEventConfig.Description);
				// The rank is requested only for the full view and only when a lap time exists; it
				// arrives later through OnRankAndTimeRecieved.
				if (fullInfo && bestLapTime > 0f) {
					Leaderboard.GetCurrentRank(raceEventConfig).WhenHasResult(OnRankAndTimeRecieved);
				}
			} else {
				// In the editor every track counts as available.
				bool trackAvailable = Application.isEditor || raceEventConfig.Track.IsTrackAvailableInBuild;
				if (trackAvailable) {
					_racePointsText.text = _racePointsRequiredString.ToString(raceEventConfig.NumberOfRacePointsRequiredToUnlock);
				} else {
					_racePointsText.text = "Track not playable in build";
				}
			}
		}

		void OnRankAndTimeRecieved(Leaderboard.RankAndTimePromise obj) {
			if (_rankText == null) {
				// Sometimes if the scene is changing this callback will still be called and the text element destroyed.
				return;
			}
			_rankText.text = _rankString.ToString(obj.Rank);
			_rankText.gameObject.SetActive(true);
		}

		void OnEnable() {
			// Without Setup, IsUnlocked is false, so this branch does not touch _raceEventConfig.
			if (!IsUnlocked) {
				_animator.SetBool("IsUnlocked", false);
			} else if (RaceResultsManager.Instance.HasSeenUnlock(_raceEventConfig)) {
				_animator.SetBool("IsUnlocked", true);
			} else {
				// Starting from false lets the animator play the change from locked to unlocked
				// after the delay.
				_animator.SetBool("IsUnlocked", false);
				StartCoroutine(UnlockAfterDelay());
			}
		}

		IEnumerator UnlockAfterDelay() {
			// If the GameObject is deactivated before the second passes, the coroutine stops. The
			// unlock is then not marked as seen, so it plays again next time.
			yield return new WaitForSeconds(1f);
			RaceResultsManager.Instance.MarkUnlockSeen(_raceEventConfig);
			_animator.SetBool("IsUnlocked", true);
		}

		public void RaceButtonPressed() {
			GarageController.Instance.SwitchToVehicleSelectionUI(_raceEventConfig);
		}

		void LateUpdate() {
			var rectTransform = GetComponent<RectTransform>();
			var worldRect = rectTransform.GetWorldRect();
			var canvasWorldRect = _canvasRectTransform.GetWorldRect();
			// This is the raw world-space x offset. For example, a panel centre at 300, a canvas
			// centre at 200 and a strength of 0.1 give an anchored x of 10.
			var diffFromCenterNormalised = (worldRect.center.x - canvasWorldRect.center.x);
			_backgroundImageTransform.anchoredPosition = new Vector2(diffFromCenterNormalised * _parallaxStrength, 0f);
		}
	}
}
