/*
 * Drives a horizontal carousel of colour buttons for a garage vehicle. Setup gathers the vehicle's
 * colours and clones one button per colour. Drags, taps and LateUpdate move a fractional centre
 * position, and the colour nearest it is reported through the onColorSelected callback, either
 * live or only on drag release depending on a command-toggled flag. Show and Hide fade the
 * carousel and attach or detach a deadzone predicate on the orbit camera, and Deactivate applies
 * the final colour.
 */
using System;
using System.Collections.Generic;
using FluffyUnderware.DevTools.Extensions;
using DG.Tweening;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace VehicleColorPicker
{
    internal class CurvedColorPickerUI : MonoBehaviour, IDragHandler, IBeginDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Exposed through the command handler system registered in Awake; when true, the reported
        /// colour changes only in OnEndDrag instead of every LateUpdate.
        /// </summary>
        [Opencoding.CommandHandlerSystem.CommandHandler]
        bool ColourPickerUpdateOnlyOnDragRelease { get; set; }

        [SerializeField] private SelectableColorButton _selectableColorButtonTemplate;

        private GarageVehicle _currentVehicle;

        private Action<VehicleColor> _onColorSelected;
        private List<VehicleColor> _colors = new List<VehicleColor>();
        private List<SelectableColorButton> _buttons = new List<SelectableColorButton>();

        // Movement & Positioning
        private float _currentPosition; 
        
        /// <summary>
        /// Index the centre moves toward: drags change it by fractions, while taps and OnEndDrag
        /// set it to a whole index. _currentPosition follows it by lerp, or through ConstrainDrag
        /// while dragging.
        /// </summary>
        private float _targetPosition;

        [SerializeField] float _movementSmoothing = 3f;
        [SerializeField] float _centralColorScale = 1.5f;

        [SerializeField] AnimationCurve _centralOffsetToVerticalOffsetCurve = AnimationCurve.EaseInOut(0, 0, 5, 20);
        [SerializeField] AnimationCurve _centralOffsetToAlphaCurve = AnimationCurve.EaseInOut(0, 1f, 5, 0);
        [SerializeField] AnimationCurve _centralOffsetToScaleCurve = AnimationCurve.EaseInOut(0, 1.5f, 5, 0.5f);
        [SerializeField] AnimationCurve _centralOffsetToPositionOffsetCurve = AnimationCurve.EaseInOut(0, 30, 5, 300);

        /// <summary>
        /// Colour steps per pixel of horizontal drag: with 0.1, a 50 pixel drag shifts the target
        /// by 5 colours.
        /// </summary>
        [SerializeField] float _movementSpeed = 0.1f;

        // Selection Ring
        [SerializeField] CanvasGroup _selectionRingGroup;

        // Dragging
        bool _dragging;

        // Current Color
        VehicleColor _currentColor;

        // Show/Hide
        bool _isColorPickerVisible;
        [Header("Show/Hide Animation")] 
        [SerializeField] float _showAnimationSpeed = 3f;

        [SerializeField] AnimationCurve _verticalOffsetShowAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] AnimationCurve _positionOffsetShowAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        [SerializeField] AnimationCurve _alphaShowAnimationCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
        
        int _targetVisibilityAmount;
        float _currentVisibilityAmount;

        void Awake()
        {
            Opencoding.CommandHandlerSystem.CommandHandlers.RegisterCommandHandlers(this);
        }

        void OnDestroy()
        {
            Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandlers(this);
        }
        
        /// <summary>
        /// Rebuilds the carousel for a vehicle, taking colours set by set in the order the vehicle
        /// lists them. Old buttons are destroyed before the empty check, so an empty list leaves no
        /// buttons and throws.
        /// </summary>
        public void Setup(GarageVehicle currentVehicle, Action<VehicleColor> onColorSelected)
        {
            _currentVehicle = currentVehicle;
            _onColorSelected = onColorSelected;

            // Get Available Colors
            var vehicleColourConfig = VehicleColourConfig.Instance;
            _colors.Clear();
            foreach (var colorSetName in _currentVehicle.Config.SupportedColorSets)
            {
                _colors.AddRange(vehicleColourConfig.GetColorSet(colorSetName).Colors);
            }

            foreach (var button in _buttons)
            {
                Destroy(button.gameObject);
            }

            _buttons.Clear();

            if (_colors.Count == 0)
            {
                throw new System.InvalidOperationException(
                    "No colours supported for the vehicle selected");
            }

            // Starts centred on the vehicle's current colour with no slide; IndexOf gives -1 if
            // that colour is not listed, and UpdateCurrentColor clamps this to the first colour.
            _currentPosition = _targetPosition = _colors.IndexOf(currentVehicle.Colourer.CurrentColor);
            _selectableColorButtonTemplate.gameObject.SetActive(false);
            foreach (var color in _colors)
            {
                var selectableColorButton = Instantiate(_selectableColorButtonTemplate, _selectableColorButtonTemplate.transform.parent, false);
                selectableColorButton.gameObject.SetActive(true);
                _buttons.Add(selectableColorButton);
                selectableColorButton.Setup(color, OnColorSelected);
            }
            UpdateCurrentColor(_currentPosition);
        }

        /// <summary>
        /// Only sets the visibility goal, and LateUpdate performs the fade. The deadzone predicate
        /// added here is removed in Hide.
        /// </summary>
        public void Show()
        {
            _targetVisibilityAmount = 1;
            var orbitCamera = SingletonBehaviour<GarageController>.Instance.VehicleOrbitCamera;
            orbitCamera.DeadzoneFunction += ProvideOrbitCameraDeadzone;
        }

        public void Hide()
        {
            _targetVisibilityAmount = 0;
            _dragging = false;
            
            var orbitCamera = SingletonBehaviour<GarageController>.Instance.VehicleOrbitCamera;
            orbitCamera.DeadzoneFunction -= ProvideOrbitCameraDeadzone;
        }

        /// <summary>
        /// A tapped button becomes the target, so the carousel glides to it while its colour is
        /// reported at once.
        /// </summary>
        private void OnColorSelected(VehicleColor obj)
        {
            _targetPosition = _colors.IndexOf(obj);
            UpdateCurrentColor(_targetPosition);
        }

        void LateUpdate()
        {
            UpdateAnimatedProperties();
            
            // Scale items based on the currently selected item
            // Offset the other items depending on their distance
            var positionOffsetAmount = _positionOffsetShowAnimationCurve.Evaluate(_currentVisibilityAmount);
            var verticalOffsetAmount = _verticalOffsetShowAnimationCurve.Evaluate(_currentVisibilityAmount);
            var alphaAmount = _alphaShowAnimationCurve.Evaluate(_currentVisibilityAmount);
            for (var index = 0; index < _buttons.Count; index++)
            {
                var button = _buttons[index];
                
                // Signed steps from the centre: with _currentPosition 1.5, button 3 is 1.5 steps
                // right and button 0 is 1.5 steps left. Mathf.Sign treats 0 as positive, so the
                // centred button gets the 0-step offset (30 by default) to the right.
                var distanceFromCenter = index - _currentPosition;
                var distanceFromCenterMagnitude = Mathf.Abs(distanceFromCenter);
                
                // Position
                float scale = _centralOffsetToScaleCurve.Evaluate(distanceFromCenterMagnitude);
                float positionOffset = Mathf.Sign(distanceFromCenter) * _centralOffsetToPositionOffsetCurve.Evaluate(distanceFromCenterMagnitude);
                float verticalOffset = _centralOffsetToVerticalOffsetCurve.Evaluate(distanceFromCenterMagnitude);
                
                // Other
                float alpha = _centralOffsetToAlphaCurve.Evaluate(distanceFromCenterMagnitude);

                // Offsets and alpha follow the show animation but scale does not, so at visibility
                // 0 each button sits at the container origin, fully transparent.
                positionOffset *= positionOffsetAmount;
                verticalOffset *= verticalOffsetAmount;
                alpha *= alphaAmount;
                
                var rectTransform = button.RectTransform;
                rectTransform.anchoredPosition = new Vector2(positionOffset, verticalOffset);
                button.SetAlpha(alpha);
                rectTransform.localScale = new Vector3(scale, scale, 1f);
            }

            _selectionRingGroup.alpha = alphaAmount;

            if (!ColourPickerUpdateOnlyOnDragRelease)
            {
                UpdateCurrentColor(_currentPosition);
            }
        }

        /// <summary>
        /// Rounds, then clamps to a valid index: 2.4 gives 2, 2.6 gives 3, and -0.7 rounds to -1
        /// and clamps to 0. Mathf.RoundToInt sends .5 to the even integer, so 2.5 gives 2. The
        /// callback fires only when the colour changes.
        /// </summary>
        void UpdateCurrentColor(float position)
        {
            var roundedPosition = Mathf.RoundToInt(position);
            roundedPosition = Mathf.Clamp(roundedPosition, 0, _colors.Count - 1);
            var currentColor = _colors[roundedPosition];
            if (currentColor != _currentColor)
            {
                _onColorSelected.Invoke(currentColor);
                _currentColor = currentColor;
            }
        }

        void UpdateAnimatedProperties()
        {
            // Frame-rate-scaled lerp: with speed 3 at 60 fps each frame closes 5% of the remaining
            // gap. The goal is only approached, which is why IsShowingOrHiding allows 0.05 of
            // slack.
            _currentVisibilityAmount = Mathf.Lerp(_currentVisibilityAmount, _targetVisibilityAmount, Time.deltaTime * _showAnimationSpeed);

            if (!IsShowingOrHiding)
            {
                if (_dragging)
                {
                    // While dragging, the centre follows the finger directly, with the motion
                    // softened past the first and last colour.
                    _currentPosition = ConstrainDrag(_targetPosition, 0, _colors.Count - 1);
                }
                else
                {
                    _currentPosition = Mathf.Lerp(_currentPosition, _targetPosition, Time.deltaTime * _movementSmoothing);
                }
            }
        }

        bool IsShowingOrHiding => Math.Abs(_currentVisibilityAmount - _targetVisibilityAmount) > 0.05f;

        public void OnDrag(PointerEventData eventData)
        {
            if (IsShowingOrHiding)
            {
                return;
            }
            
            var movement = eventData.delta.x * _movementSpeed;
            // Subtracted so that dragging right moves toward lower indices, which slides the items
            // right with the finger.
            _targetPosition -= movement;
        }

        /// <summary>
        /// Rubber-band limit: inside the range the value passes through, and past an end only log10
        /// of one plus the overshoot is added. With max 9, a position of 12 gives about 9.60, and
        /// with min 0, a position of -3 gives about -0.60. Only NaN fails every comparison and
        /// reaches the throw.
        /// </summary>
        float ConstrainDrag(float position, float min, float max)
        {
            if (position >= min && position <= max)
            {
                return position;
            }
            
            if (position > max)
            {
                float maximumOffset = position - max;
                return (max + Mathf.Log10(1 + maximumOffset));
            }
            if (position < min)
            {
                float minimumOffset = position - min;
                return (min - Mathf.Log10(1 - minimumOffset));
            }

            throw new InvalidOperationException();
        }
        
        // Exit colour picker - apply the current colour to the vehicle
        // and hide the picker.  
        public void Deactivate()
        {
            _currentVehicle.Colourer.SetColor(_currentColor, true);
            Hide();
        }
        

        bool ProvideOrbitCameraDeadzone(Vector2 inputPosition)
        {
            // Screen y runs up from the bottom, so on a 1000 pixel high screen a y of 300 gives
            // 0.3 and returns true.
            var normalisedYPosition = inputPosition.y / Screen.height;
            return normalisedYPosition > 0.25f;
        }

        // =====================================================
        // Drag & Drop
        // =====================================================
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (IsShowingOrHiding)
            {
                return;
            }
            
            _dragging = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (IsShowingOrHiding)
            {
                return;
            }
            
            _dragging = false;

            // Snaps the target to the nearest whole colour within range, and the lerp then glides
            // the centre there; with 10 colours, a released target of 10.3 becomes 9.
            _targetPosition = Mathf.Clamp(Mathf.Round(_targetPosition), 0, _colors.Count - 1);
            if (ColourPickerUpdateOnlyOnDragRelease)
            {
                UpdateCurrentColor(_targetPosition);
            }
        }
    }
}
