/*
 * Shows the full event info panel, growing it out of the tapped event button until it fills the
 * container, and shrinks it back on Back. Show activates the panel, fills the info, starts the
 * anchor animation, sets animator flags and pushes a back action. BackButton reverses the anchors
 * and deactivates the panel when done.
 */
using System.Collections;
using TMPro;
using UnityEngine;

class EventInfoUI : MonoBehaviour
{
	[SerializeField] EventSelect.EventInfo _eventInfo;
	[SerializeField] RectTransform _containerTransform;
	[SerializeField] Animator _animator;
	[Space]
	[SerializeField] AnimationCurve _easingCurveForTransition = AnimationCurve.EaseInOut(0, 0, 1, 1);
	RectTransform _buttonForTransition;

	void Awake()
	{
		gameObject.SetActive(false);
	}

	public void Show(RaceEventConfig raceEventConfig, RectTransform buttonForTransition, 
		bool instantly)
	{
		_buttonForTransition = buttonForTransition;
		
		gameObject.SetActive(true);
		
		_eventInfo.Setup(raceEventConfig, true);
		// Instant display uses a duration of 0, which skips the loop and snaps to the end.
		StartCoroutine(AnimateIntoOrOutOfButton(1, instantly ? 0 : 0.35f));
		_animator.SetBool("ShowFullInfo", true);
		_animator.SetBool("Instantly", instantly);
		// This forces one animator step so the new flags take effect before the first frame
		// renders.
		_animator.Update(0.016f);
		
		BackButtonUI.Instance.PushBackButtonAction(nameof(EventInfoUI), BackButton, 
			BackButtonUI.SpriteType.Back, true);
	}

	void BackButton()
	{
		_animator.SetBool("ShowFullInfo", false);
		StartCoroutine(AnimateIntoOrOutOfButton(-1, 0.35f, () => gameObject.SetActive(false)));
	}

	IEnumerator AnimateIntoOrOutOfButton(int direction, float duration, System.Action onComplete = null)
	{
		var infoRect = _eventInfo.GetComponent<RectTransform>();
		
		var worldCorners = new Vector3[4];
		_buttonForTransition.GetWorldCorners(worldCorners);

		var containerWorldCorners = new Vector3[4];
		_containerTransform.GetWorldCorners(containerWorldCorners);
		// The container size is measured in world units so it matches the button's world corners.
		var width = containerWorldCorners[2].x - containerWorldCorners[0].x;
		var height = containerWorldCorners[2].y - containerWorldCorners[0].y;

		var originalMin = GetAnchorPosition(worldCorners[0], width, height);
		var originalMax = GetAnchorPosition(worldCorners[2], width, height);

		if (duration > 0)
		{
			var t = 0f;
			// t advances by deltaTime/duration. A duration of 0.35 s takes about 21 frames at 60
			// fps.
			while (t <= 1.0f)
			{
				var apparentT = _easingCurveForTransition.Evaluate(direction == 1 ? t : 1 - t);
				infoRect.anchorMin = Vector2.LerpUnclamped(originalMin, Vector2.zero, apparentT);
				infoRect.anchorMax = Vector2.LerpUnclamped(originalMax, Vector2.one, apparentT);

				t += Time.deltaTime * 1f/duration;
				// The final step does not yield, so the exact snap below lands in the same frame.
				if (t < 1.0f)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}

		// This snaps to full container anchors when opening and to the button's anchors when
		// closing.
		infoRect.anchorMin = Vector2.Lerp(originalMin, Vector2.zero, direction == 1 ? 1 : 0);
		infoRect.anchorMax = Vector2.Lerp(originalMax, Vector2.one, direction == 1 ? 1 : 0);
		
		if (onComplete != null)
		{
			onComplete();
		}
	}

	Vector2 GetAnchorPosition(Vector3 screenPosition, float containerWidth, float containerHeight)
	{
		// Treats the world origin as the container centre. A corner at x = -2.5 in a container 10
		// wide maps to anchor 0.25.
		return new Vector2(screenPosition.x / containerWidth + 0.5f, screenPosition.y / containerHeight + 0.5f);
	}
}
