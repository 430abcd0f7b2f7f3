/*
 * Each frame, places a UI marker over the player's vehicle in viewport space. When the vehicle is
 * behind the camera or too far from the centre, the marker is pinned to a circle near the screen
 * edge and an arrow shows. The object starts inactive, and Show and Hide switch it on and off.
 */
using UnityEngine;
using UnityEngine.UI;

class OffScreenVehicleIndicatorUI : MonoBehaviour
{
	[SerializeField] private Transform _directionArrow;
	[SerializeField] private float _minimumDistance = 20.0f;
	[SerializeField] private float _distanceToEdgeOfScreen = 0.45f;

	private RectTransform _rectTransform;
	private CanvasGroup _canvasGroup;
	private float _targetAlpha;

	private void Awake()
	{
		_canvasGroup = GetComponent<CanvasGroup>();
		_rectTransform = GetComponent<RectTransform>();
		gameObject.SetActive(false);
	}

	private void Update()
	{
		var camera = SingletonBehaviour<RaceController>.Instance.Camera;
		if (camera == null)
		{
			_canvasGroup.alpha = 0.0f;
			return;
		}

		var vehicleOfInterest = SingletonBehaviour<RaceController>.Instance.PlayerVehicle.transform;
		var position = camera.WorldToViewportPoint(vehicleOfInterest.position);
		var distance = Mathf.Abs(position.z);

		// Behind the camera the projection is mirrored, so x is flipped and y is forced to the
		// bottom edge.
		if (position.z < 0.0f)
		{
			position.y = 0.0f;
			position.x = 1.0f - position.x;
		}

		var offset = new Vector2(position.x - 0.5f, position.y - 0.5f);
		if (position.z < 0.0f || (offset.sqrMagnitude > _distanceToEdgeOfScreen * _distanceToEdgeOfScreen))
		{
			// Scales the unit direction to radius _distanceToEdgeOfScreen around the centre:
			// offset (0.5, 0) with 0.45 gives anchor (0.95, 0.5).
			position = (offset.normalized / 2.0f) * (2.0f * _distanceToEdgeOfScreen) + new Vector2(0.5f, 0.5f);
			_directionArrow.transform.rotation = Quaternion.LookRotation(Vector3.forward, -offset.normalized);
			_directionArrow.gameObject.SetActive(true);
			_targetAlpha = 1.0f;
		}
		else
		{
			// An on-screen vehicle closer than _minimumDistance fades out.
			_targetAlpha = distance < _minimumDistance ? 0.0f : 1.0f;
			_directionArrow.gameObject.SetActive(false);
		}

		// Eases alpha toward the target at a rate of three per second of frame time.
		_canvasGroup.alpha = Mathf.Lerp(_canvasGroup.alpha, _targetAlpha, Time.deltaTime * 3.0f);
		_rectTransform.anchorMin = position;
		_rectTransform.anchorMax = position;
	}

	public void Show()
	{
		gameObject.SetActive(true);
	}

	public void Hide()
	{
		gameObject.SetActive(false);
	}
}
