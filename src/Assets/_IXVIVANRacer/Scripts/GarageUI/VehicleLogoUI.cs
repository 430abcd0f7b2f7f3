/*
 * Shows a vehicle's name icon and sub name, fading the group in, or fading it out for a null
 * config.
 */
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class VehicleLogoUI : MonoBehaviour
{
	[SerializeField]
	private Image _vehicleLogo;
	[SerializeField]
	private TextMeshProUGUI _vehicleSubName;
	[SerializeField]
	private CanvasGroup _vehicleLogoCanvasGroup;

	private bool _hasBeenSetup;

	private void Awake()
	{
		// Setup can run before Awake on an inactive object, so the starting transparency must not
		// undo it.
		if (_hasBeenSetup)
		{
			return;
		}

		_vehicleLogoCanvasGroup.alpha = 0.0f;
	}

	public void Setup(VehicleConfig vehicleConfig)
	{
		_hasBeenSetup = true;

		if (vehicleConfig != null)
		{
			_vehicleLogo.sprite = vehicleConfig.NameIcon;
			// Matches the fitter to the sprite's shape: a 400 by 100 rect gives 4.
			_vehicleLogo.GetComponent<AspectRatioFitter>().aspectRatio = _vehicleLogo.sprite.rect.width / _vehicleLogo.sprite.rect.height;
			_vehicleSubName.text = vehicleConfig.SubName;

			if (!isActiveAndEnabled)
			{
				_vehicleLogoCanvasGroup.alpha = 1.0f;
			}
			else
			{
				_vehicleLogoCanvasGroup.DOFade(1.0f, 0.3f);
			}
		}
		else
		{
			_vehicleLogoCanvasGroup.DOFade(0.0f, 0.3f);
		}
	}
}
