/*
 * Shows one color swatch that reports a click through the callback given to Setup, with a
 * background tint that shows whether it is selected. Awake caches the RectTransform and
 * CanvasGroup, so SetAlpha relies on a CanvasGroup being on the same object. Setup can be called
 * again on the same button: it resets the selection and clears the label, and only swaps the
 * sprite when the color changes.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace VehicleColorPicker
{
    class SelectableColorButton : MonoBehaviour
    {
        [SerializeField] Image _image;
        [SerializeField] TextMeshProUGUI _label;
        [SerializeField] Image _backgroundImage;
        [SerializeField] Color _activeColor;
        [SerializeField] Color _inactiveColor;

        Action<VehicleColor> _onColorSelected;
        VehicleColor _color;
        bool _isSelected;
        CanvasGroup _canvasGroup;

        public RectTransform RectTransform { get; private set; }

        void Awake()
        {
            RectTransform = GetComponent<RectTransform>();
            _canvasGroup = GetComponent<CanvasGroup>();
        }

        public void Setup(VehicleColor vehicleColor, Action<VehicleColor> onColorSelected)
        {
            _onColorSelected = onColorSelected;
            // Skipping an unchanged color leaves the sprite as it is.
            if (_color != vehicleColor)
            {
                _color = vehicleColor;
                _image.sprite = vehicleColor.PreviewSprite;
            }
            IsSelected = false;
            _label.text = string.Empty;
        }

        public void SelectColor()
        {
            // Throws if Setup has not yet supplied a callback.
            _onColorSelected(_color);
        }

        public void SetAlpha(float alpha)
        {
            _canvasGroup.alpha = alpha;
        }

        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                _isSelected = value;
                // The tint is applied on each assignment, even when the value is the same.
                _backgroundImage.color = _isSelected ? _activeColor : _inactiveColor;
            }
        }
    }
}
