/*
 * Builds a picker of color buttons for a garage vehicle and keeps exactly one of them marked as
 * selected. Setup gathers the colors from each of the vehicle's supported color sets, clones a
 * hidden template button per color and highlights the vehicle's current color. Each button reports
 * clicks back to OnColorSelected, which forwards the choice and moves the highlight. Setup also
 * hooks a deadzone check into the orbit camera, which Deactivate removes again while destroying
 * the buttons.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Utils;

namespace VehicleColorPicker
{
	class ScrollingVehicleColorPickerUI : MonoBehaviour
	{
		[SerializeField] SelectableColorButton _selectableColorButtonTemplate;
		[SerializeField] RectTransform _contentTransform;
		List<VehicleColor> _colors = new List<VehicleColor>();
		/// <summary>
		/// Keyed by color, so a color listed in two sets, or a second Setup without Deactivate,
		/// makes Dictionary.Add throw.
		/// </summary>
		Dictionary<VehicleColor, SelectableColorButton> _buttons = new Dictionary<VehicleColor, SelectableColorButton>();
		GarageVehicle _currentVehicle;
		Action<VehicleColor> _onColorSelected;
		VehicleColor _currentColor;

		public void Setup(GarageVehicle currentVehicle, Action<VehicleColor> onColorSelected)
		{
			_currentVehicle = currentVehicle;
			_onColorSelected = onColorSelected;
			_currentColor = currentVehicle.Colourer.CurrentColor;
			
			GarageController.Instance.VehicleOrbitCamera.DeadzoneFunction += ProvideOrbitCameraDeadzone;
			
			var vehicleColourConfig = ScriptableObjectSingleton<VehicleColourConfig>.Instance;
			
			_colors.Clear();
			foreach (var colour in _currentVehicle.Config.SupportedColorSets)
			{
				var set = vehicleColourConfig.GetColorSet(colour);
				_colors.AddRange(set.Colors);
			}

			if (_colors.Count == 0)
			{
				throw new InvalidOperationException("No colours supported for the vehicle selected");
			}
			
			// Hidden so only the clones show, while it still serves as the source for Instantiate.
			_selectableColorButtonTemplate.gameObject.SetActive(false);
			foreach (var color in _colors)
			{
				var button = Instantiate(_selectableColorButtonTemplate, _selectableColorButtonTemplate.transform.parent, false);
				button.gameObject.SetActive(true);
				_buttons.Add(color, button);
				button.Setup(color, OnColorSelected);
				if (_currentColor == color)
				{
					button.IsSelected = true;
				}
			}
			
			StartCoroutine(UpdateWidthNextFrame());
		}

		void OnColorSelected(VehicleColor color)
		{
			// The caller hears the choice first; the highlight moves afterwards, and this lookup
			// throws if the vehicle's starting color had no button.
			_onColorSelected(color);
			
			_buttons[_currentColor].IsSelected = false;
			_currentColor = color;
			_buttons[_currentColor].IsSelected = true;
		}

		bool ProvideOrbitCameraDeadzone(Vector2 arg1)
		{
			// For a 1920-pixel-wide screen this returns true once the mouse is above y = 384.
			return Input.mousePosition.y/Screen.width > 0.2f;
		}

		public void Deactivate()
		{
			GarageController.Instance.VehicleOrbitCamera.DeadzoneFunction -= ProvideOrbitCameraDeadzone;
			foreach (var button in _buttons.Values)
			{
				Destroy(button.gameObject);
			}
			_buttons.Clear();
		}

		IEnumerator UpdateWidthNextFrame()
		{
			// Waiting one frame lets the layout area take the size of the new buttons before it is
			// measured.
			yield return null;
			RectTransform layoutAreaRectTransform = _selectableColorButtonTemplate.transform.parent.GetComponent<RectTransform>(); 
			Vector2 currentSize = _contentTransform.sizeDelta;
			// An 800-wide layout area at x offset 20 gives a content width of 840, keeping equal
			// margins on both sides.
			currentSize.x = layoutAreaRectTransform.rect.width + 2 * layoutAreaRectTransform.anchoredPosition.x;
			_contentTransform.sizeDelta = currentSize;
		}
	}
}
