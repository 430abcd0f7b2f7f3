/*
 * Builds one clickable button per configured race event by cloning a hidden template container and
 * placing an info panel inside it, with each panel stored in a dictionary keyed by its config.
 * Setup must run before the next-frame layout pass started in OnEnable, because that pass centres
 * the scroll content on the last unlocked panel recorded during Setup. Clicks hand the config and
 * the panel's unlocked state to the callback given to Setup. The two lookup methods read positions
 * from the same dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace EventSelect {

	/// <summary>
	///   Manages a list of event info panels to allow the player to start a race.
	/// </summary>
	class EventList : MonoBehaviour {

		[SerializeField] EventInfo _infoPrefab;
		[SerializeField] RectTransform _contentTransform;
		[SerializeField] RectTransform _viewportTransform;

		[SerializeField] GameObject _buttonContainerTemplate;

		Action<RaceEventConfig, bool> _onEventSelected;
		EventInfo _lastEventUnlocked;

		/// <summary>
		/// Setup clears and refills this map, and the lookup methods throw for any config that
		/// Setup did not add.
		/// </summary>
		Dictionary<RaceEventConfig, EventInfo> _raceEventButtons = new Dictionary<RaceEventConfig, EventInfo>();

		public void Setup(Action<RaceEventConfig, bool> onEventSelected) {
			_buttonContainerTemplate.gameObject.SetActive(false);

			_onEventSelected = onEventSelected;

			// Destroys the container holding each earlier panel, so calling Setup again does not
			// stack duplicate buttons.
			foreach (var eventInfo in _raceEventButtons.Values) {
				Destroy(eventInfo.transform.parent.gameObject);
			}
			_raceEventButtons.Clear();
			_lastEventUnlocked = null;

			foreach (var config in Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.Configs) {
				var buttonContainer = Instantiate(_buttonContainerTemplate, _buttonContainerTemplate.transform.parent);
				var element = Instantiate(_infoPrefab, buttonContainer.transform);
				buttonContainer.name = "Button " + config.Name;
				buttonContainer.GetComponentInChildren<EventInfoButton>(true).Setup(config);

				_raceEventButtons[config] = element;
				element.Setup(config, false);

				// Later unlocked events overwrite earlier ones, so this ends as the last unlocked
				// event in config order.
				if (element.IsUnlocked) {
					_lastEventUnlocked = element;
				}

				buttonContainer.GetComponent<UnityEngine.UI.Button>().onClick.AddListener(() => {
					// IsUnlocked is read when the button is clicked, not when the listener is
					// added.
					_onEventSelected(config, element.IsUnlocked);
				});

				buttonContainer.gameObject.SetActive(true);
			}
		}

		void OnEnable() {
			// We have to do this next frame because the layout doesn't work until the frame is processed.
			StartCoroutine(UpdateWidthNextFrame());
		}

		IEnumerator UpdateWidthNextFrame() {
			yield return null;

			var layoutAreaRectTransform = _buttonContainerTemplate.transform.parent.GetComponent<RectTransform>();

			var currentSize = _contentTransform.sizeDelta;
			// Width is the layout area plus twice its x offset, e.g. 800 wide at x=50 gives 900,
			// so the margin is the same on both sides.
			currentSize.x = layoutAreaRectTransform.rect.width + 2f * layoutAreaRectTransform.anchoredPosition.x;
			_contentTransform.sizeDelta = currentSize;

			var lastEventRect = (RectTransform)_lastEventUnlocked.GetComponent<RectTransform>().parent;

			// Moves the content so the last unlocked panel's centre sits at the viewport centre,
			// e.g. a panel at x=1000, 200 wide, in a 600-wide viewport gives -1000+300-100=-800.
			_contentTransform.anchoredPosition = new Vector2(-lastEventRect.anchoredPosition.x + (_viewportTransform.rect.width / 2) - (lastEventRect.rect.width / 2), _contentTransform.anchoredPosition.y);
		}

		public float GetScreenPositionForEvent(RaceEventConfig raceEventConfig) {
			var corners = new Vector3[4];
			_raceEventButtons[raceEventConfig].GetComponent<RectTransform>().GetWorldCorners(corners);

			// Corner 0 is bottom-left and corner 2 is top-right in world space, so this is the
			// panel's horizontal midpoint.
			return corners[0].x + (corners[2].x - corners[0].x) / 2;
		}

		public RectTransform GetButtonRectTransform(RaceEventConfig raceEventConfig) {
			return _raceEventButtons[raceEventConfig].GetComponent<RectTransform>();
		}
	}
}
