/*
 * Shows a ring of color buttons around the current-color button and lets the player spin the ring
 * and pick a color for the garage vehicle. Setup collects every color from the vehicle's supported
 * color sets, clones the hidden template into enough buttons to fill a circle, and wires the
 * current-color button to open or close the ring. Each Update eases a visibility amount toward its
 * target, derives radius, scale, alpha and spin from it, then lays out the buttons. Buttons are
 * recolored as they pass full turns, so there can be more colors than buttons. Dragging changes
 * the target angle, and picking a button reports the color through the Setup callback. Setup
 * registers a deadzone with the orbit camera, and Deactivate resets the ring and removes it.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Utils;

namespace VehicleColorPicker
{
    class RadialVehicleColorPickerUI : Graphic, IDragHandler
    {
        [SerializeField] float _angleBetweenButtons = 40;
        [SerializeField] float _showAnimationSpeed = 0.5f;
        [SerializeField] float _finalRadiusForSelectableColorButtons = 80;
        [SerializeField] float _rotationDuringShow = 45;
        [SerializeField] float _rotationSmoothing = 3;
        [SerializeField] CurrentColorButton _currentColorButton;
        [SerializeField] SelectableColorButton _selectableColorButtonTemplate;
        List<SelectableColorButton> _buttons = new List<SelectableColorButton>();
        List<VehicleColor> _colors = new List<VehicleColor>();
        float _currentRadius;
        float _currentAngle;
        float _currentScale;
        float _currentAlpha;
        float _targetAngle;
        bool _isColorPickerVisible;
        float _currentVisibilityAmount;
        float _targetVisibilityAmount;
        GarageVehicle _currentVehicle;
        Action<VehicleColor> _onColorSelected;

        /// <summary>
        /// Animation stops once visibility is within 0.05 of its target, so the ring settles near
        /// its end state rather than exactly on it (for example, scale about 0.95 when shown). Drag
        /// input is also ignored until then.
        /// </summary>
        bool IsAnimating => Math.Abs(_currentVisibilityAmount - _targetVisibilityAmount) > 0.05f;
        
        public void Setup(GarageVehicle currentVehicle, Action<VehicleColor> onColorSelected)
        {
            _currentVehicle = currentVehicle;
            _onColorSelected = onColorSelected;
            
            // Removed again in Deactivate.
            GarageController.Instance.VehicleOrbitCamera.DeadzoneFunction += ProvideOrbitCameraDeadzone;

            var vehicleColourConfig = ScriptableObjectSingleton<VehicleColourConfig>.Instance;
            
            _colors.Clear();
            foreach (var colour in _currentVehicle.Config.SupportedColorSets)
            {
                var set = vehicleColourConfig.GetColorSet(colour);
                _colors.AddRange(set.Colors);
            }

            // This guarantees a nonzero color count for the modulo and index maths in Update.
            if (_colors.Count == 0)
            {
                throw new InvalidOperationException("No colours supported for the vehicle selected");
            }
            
            _selectableColorButtonTemplate.gameObject.SetActive(false);
            // For example, 40 degrees gives 9 buttons. 50 degrees gives ceil(7.2) = 8 buttons at
            // 0..350 degrees, so the last gap is only 10 degrees.
            var buttonCount = Mathf.CeilToInt(360f / _angleBetweenButtons);
            for (int i = 0; i < buttonCount; i++)
            {
                var button = Instantiate(_selectableColorButtonTemplate, _selectableColorButtonTemplate.transform.parent, false);
                button.gameObject.SetActive(true);
                var buttonRt = button.GetComponent<RectTransform>();
                buttonRt.anchoredPosition = Vector2.zero;
                // The buttons start collapsed at the centre. Update overwrites their scale and
                // position every frame.
                buttonRt.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                
                _buttons.Add(button);
            }
            
            _currentColorButton.Setup(ToggleColorPicker);
            _currentColorButton.SetCurrentColor(currentVehicle.Colourer.CurrentColor);
        }

        /// <summary>
        /// Returns true while the ring is essentially hidden. Otherwise it measures the mouse
        /// distance from the bottom-right screen corner, dividing both axes by screen width so the
        /// region is a circle. On 1920x1080, a mouse at (1600,100) maps to about (0.83,0.05), which
        /// is 0.18 away, so the method returns false.
        /// </summary>
        bool ProvideOrbitCameraDeadzone(Vector2 position)
        {
            if (_currentVisibilityAmount < 0.01f)
            {
                return true;
            }

            var distance = Vector2.Distance(
                new Vector2(Input.mousePosition.x / Screen.width, Input.mousePosition.y / Screen.width), 
                new Vector2(1.0f, 0)
            );

            return !(distance < 0.25f);
        }

        void ToggleColorPicker()
        {
            _isColorPickerVisible = !_isColorPickerVisible;
            if (_isColorPickerVisible)
            {
                _targetVisibilityAmount = 1.0f;
            }
            else
            {
                _targetVisibilityAmount = 0.0f;
            }
        }

        void Update()
        {
            UpdateAnimatedProperties();

            // The offset is how far colors shift per full turn. With 9 buttons and 4 colors it is
            // 9 % 4 = 1. With 9 buttons and 12 colors it is 9 - 12 = -3.
            int index = 0;
            int offset;
            if (_buttons.Count > _colors.Count)
            {
                offset = _buttons.Count % _colors.Count;
            }
            else
            {
                offset = _buttons.Count - _colors.Count;
            }
            
            foreach (var button in _buttons)
            {
                var angle = (_angleBetweenButtons * index + _currentAngle) * Mathf.Deg2Rad;
                // This counts the full turns the button's angle has passed. It is negative for
                // negative angles.
                int rpc = Mathf.FloorToInt(angle / (2.0f * Mathf.PI));
                // With 12 colors and offset -3, button 0 after one turn gets -(0 - (-3)) = -3,
                // which wraps to 9. The result must land in 0..count-1 to index _colors.
                var colorIndex = MathUtils.Mod(-(index - offset*rpc), _colors.Count);
                
                // The button is rebound every frame so its color follows the rotation.
                button.Setup(_colors[colorIndex], ChangeColor);
                
                var rt = button.RectTransform;
                rt.localScale = new Vector2(_currentScale, _currentScale);
                rt.anchoredPosition = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle)) * _currentRadius;
                button.GetComponent<CanvasGroup>().alpha = _currentAlpha;
                
                index++;
            }
        }

        void ChangeColor(VehicleColor vehicleColor)
        {
            _onColorSelected(vehicleColor);
            
            _currentColorButton.SetCurrentColor(vehicleColor);
        }

        void UpdateAnimatedProperties()
        {
            if (!IsAnimating)
            {
                // At rest, the angle eases toward the drag target the short way around.
                _currentAngle = Mathf.LerpAngle(_currentAngle, _targetAngle, Time.deltaTime * _rotationSmoothing);
                return;
            }
            
            _currentVisibilityAmount = Mathf.Lerp(_currentVisibilityAmount, _targetVisibilityAmount, Time.deltaTime * _showAnimationSpeed);
                
            var t = _currentVisibilityAmount;
            _currentRadius = _finalRadiusForSelectableColorButtons * t;
            // The ring spins fastest when nearly hidden. Copying into the target stops the rest
            // easing from pulling it back afterwards.
            _currentAngle += _rotationDuringShow * (1 - t);
            _targetAngle = _currentAngle;
            _currentScale = t;
            _currentAlpha = t;

            // Once hidden, the angle resets so the next opening starts from the same layout.
            if (!IsAnimating && _targetVisibilityAmount < 0.01f)
            {
                _currentAngle = _targetAngle = 0;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (IsAnimating)
            {
                return;
            }
            
            var delta = ScreenToLocalSpace(eventData.position, eventData.pressEventCamera);
            var deltaPrevious = ScreenToLocalSpace(eventData.position - eventData.delta, eventData.pressEventCamera);

            float angle = Vector2.SignedAngle(delta, Vector2.right);
            float anglePrevious = Vector2.SignedAngle(deltaPrevious, Vector2.right);
            
            // SignedAngle to the right axis is the negative of the pointer's angle, so subtracting
            // adds the pointer's motion. Moving from 10 to 20 degrees gives -20 - (-10) = -10,
            // which adds 10 degrees.
            _targetAngle -= angle - anglePrevious;
        }

        Vector3 ScreenToLocalSpace(Vector2 point, Camera camera)
        {
            // Measured in the rect that parents the buttons, so drag angles share the buttons'
            // frame.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                _selectableColorButtonTemplate.transform.parent.GetComponent<RectTransform>(), 
                point, camera, out var position);

            return position;
        }

        public void Deactivate()
        {
            _currentVisibilityAmount = _targetVisibilityAmount = 0.0f;
            _currentScale = 0f;
            _targetAngle = _currentAngle = 0.0f;
            _currentAlpha = 0f;
            _isColorPickerVisible = false;
            // This applies zero scale and alpha at once. Radius is not reset.
            Update();
            
            GarageController.Instance.VehicleOrbitCamera.DeadzoneFunction -= ProvideOrbitCameraDeadzone;
        }
    }
}
