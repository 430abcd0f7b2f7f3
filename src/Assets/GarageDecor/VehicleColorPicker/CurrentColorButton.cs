/*
 * Shows a colour's preview sprite and routes both a wired button press and a pointer click to one
 * callback; Setup must supply it before any press.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VehicleColorPicker
{
    internal class CurrentColorButton : MonoBehaviour,  IPointerClickHandler
    {
        [SerializeField] Image _image;
        
        Action _onPressed;

        private VehicleColor _currentColor;
        
        public void Setup(Action onPressed)
        {
            _onPressed = onPressed;
        }

        public void SetCurrentColor(VehicleColor vehicleColor)
        {
            // Reference comparison: the sprite is reloaded only when a different VehicleColor
            // object is passed.
            if (_currentColor != vehicleColor)
            {
                _currentColor = vehicleColor;
                _image.sprite = vehicleColor.PreviewSprite;
            }
        }

        public void OnButtonPressed()
        {
            _onPressed.Invoke();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            _onPressed.Invoke();
        }
    }
}
