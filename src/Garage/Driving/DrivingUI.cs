/*
 * Driving HUD that starts hidden. Setup shows it and binds the vehicle and accelerate button, and
 * that vehicle is used by Update and Steer. Each frame it steers from device tilt when that
 * setting is on, and fades the accelerate highlight with unscaled time.
 */
using UnityEngine;
using Assets.Scripts;

class DrivingUI : SingletonBehaviour<DrivingUI>
{
	[SerializeField] InputButton _accelerateButton;
	[SerializeField] Animator _anim;
	[SerializeField] float _animationSpeed;
	
	Vehicle _vehicle;
	bool _wasUsingAccelerometerControls;
	float _highlightAmount;

	protected override void Awake()
	{
		base.Awake();
		gameObject.SetActive(false);
	}

	public void Setup(Vehicle vehicle)
	{
		gameObject.SetActive(true);
		_vehicle = vehicle;
		_accelerateButton.Setup(Accelerate);
	}

	void Accelerate(float obj)
	{
		// This sets the flag on each press callback; nothing here clears it.
		_vehicle.GetComponent<VehicleAI>().IsHumanAccelerating = true;
	}
	
	void OnDisable()
	{
		StopAllCoroutines();
	}

	public void HideInstantly()
	{
		gameObject.SetActive(false);
	}

	public void Show()
	{
		gameObject.SetActive(true);
		_anim.SetBool("Visible", true);
	}

	public void Hide()
	{
		_anim.SetBool("Visible", false);
	}

	void Update()
	{
		if (GameSettings.UseAccelerometerControls != _wasUsingAccelerometerControls)
		{
			// Only copies the current setting; there is no other work on change.
			_wasUsingAccelerometerControls = GameSettings.UseAccelerometerControls;
		}

		if (_wasUsingAccelerometerControls)
		{
			_vehicle.SteerFromInput(GetAccelerometerInput());
		}

		if (_accelerateButton.IsDown)
		{
			// Unscaled time keeps the fade running while paused. A speed of 4 goes from 0 to 1 in
			// 0.25 s.
			_highlightAmount += Time.unscaledDeltaTime * _animationSpeed;
		}
		else
		{
			_highlightAmount -= Time.unscaledDeltaTime * _animationSpeed;
		}

		_highlightAmount = Mathf.Clamp01(_highlightAmount);
		_anim.SetFloat("HighlightAmount", _highlightAmount);
	}

	float GetAccelerometerInput()
	{
		var input = Input.acceleration;
		// Tilt under 0.1 is ignored, so an input x of 0.05 steers with 0.
		if (Mathf.Abs(input.x) > 0.1f)
		{
			return input.x;
		}
		return 0.0f;
	}

	public void Steer(float direction)
	{
		_vehicle.SteerFromInput(direction);
	}
}
