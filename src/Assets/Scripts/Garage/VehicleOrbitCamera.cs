/*
 * Orbits the garage camera around the active vehicle spawn point by moving along that point's
 * Curvy spline and looking at a target read from spline metadata. LookAtSpawnpoint either snaps to
 * a new point or starts a coroutine that blends the pose over _transitionTimeBetweenVehicles,
 * raising the deactivate and activate events around it. Each LateUpdate reads drag, scroll and
 * pinch input, turns it into smoothed spline travel, pitch and zoom, and rebuilds the pose through
 * GetCameraPositionAndRotation. While _currentVehicleSpawnPoint is null, including during a blend,
 * LateUpdate does nothing, so the coroutine alone moves the transform.
 */
using System;
using UnityEngine;
using FluffyUnderware.Curvy;

internal class VehicleOrbitCamera : MonoBehaviour
{
    /// <summary>
    /// Upper bound on the absolute spline velocity after input is added each frame.
    /// </summary>
    [SerializeField]
    private float _maximumHorizontalSpeed;
    [Header("Speed")]
    [SerializeField]
    private float _horizontalMovementSpeed = 300;
    [SerializeField]
    private float _verticalMovementSpeed = 600;
    /// <summary>
    /// Rate used both to ease pitch and spline position toward their targets and to decay
    /// horizontal velocity; higher values respond faster.
    /// </summary>
    [SerializeField]
    private float _smoothing = 1;

    [Header("Positioning")]
    [SerializeField]
    private float _backwardsOffset = 5;
    [SerializeField]
    private float _verticalOffset = 0;

    /// <summary>
    /// Zoom multiplies _backwardsOffset, so larger values sit further from the look-at target; each
    /// newly chosen spawn point starts at _maxZoom, the farthest setting.
    /// </summary>
    [Header("Zoom")]
    [SerializeField]
    private float _minZoom = 0.8f;
    [SerializeField]
    private float _maxZoom = 1.5f;
    [SerializeField]
    private float _pinchZoomSpeed = 0.01f;

    [Header("Rotation")]
    [SerializeField]
    private float _minRotation = -10;
    [SerializeField]
    private float _maxRotation = 10;

    [SerializeField]
    private Camera _camera;

    [Header("Initial Settings")]
    [SerializeField]
    private float _initialSplinePosition;
    [SerializeField]
    private float _initialVerticalRotation;

    [Header("Transitioning between vehicles")]
    [SerializeField]
    private float _transitionTimeBetweenVehicles;

    /// <summary>
    /// Both events start with an empty handler so they can be invoked without a null check.
    /// </summary>
    public event Action<VehicleConfig> OnVehicleActivated = delegate { };
    public event Action<VehicleConfig> OnVehicleDeactivated = delegate { };

    public Camera Camera { get; private set; }

    private GarageVehicleSpawnPoint _currentVehicleSpawnPoint;

    /// <summary>
    /// -1 marks that no previous two-finger sample exists, so the first pinch frame only records a
    /// width.
    /// </summary>
    private float _lastPinchWidth = -1;
    private float _currentZoom = 1;

    /// <summary>
    /// Spline positions are Curvy TF values; the target moves with input and the current value
    /// eases after it, wrapped to [0, 1).
    /// </summary>
    private float _targetSplinePosition;
    private float _splinePosition;

    private float _targetVerticalRotation;
    private float _currentVerticalRotation;

    private float _currentHorizontalVelocity;

    public GarageVehicleSpawnPoint ActivateSpawnPoint { get { return _currentVehicleSpawnPoint; } }
    public VehicleConfig ActiveVehicleConfig { get { return (_currentVehicleSpawnPoint != null) ? _currentVehicleSpawnPoint.CurrentVehicleConfig : null; } }

    /// <summary>
    /// Returns true for screen points where drags may start; when it returns false, input for that
    /// frame is ignored.
    /// </summary>
    public Func<Vector2, bool> DeadzoneFunction { get; set; }
    public bool EnableInput { get; set; }
    private Vector3 _lastMousePosition;
    private bool _buttonDownNotInDeadzone;
    private bool _isTransitioning;

    private void Awake()
    {
        // Camera exposes the Camera component on this GameObject.
        Camera = GetComponent<Camera>();
    }

    /// <summary>
    /// Ignored while a blend runs (unless instant) or when the point is already current. Pitch,
    /// velocity and zoom reset first. With no current point, instant, or a null target, it swaps at
    /// once, restarting at _initialSplinePosition, and raises OnVehicleActivated for the new point;
    /// otherwise it starts the blend coroutine.
    /// </summary>
    public void LookAtSpawnpoint(GarageVehicleSpawnPoint vehicleSpawnPoint, bool instant = false, Action onComplete = null)
    {
        if (!instant && _isTransitioning)
        {
            return;
        }

        if (vehicleSpawnPoint == _currentVehicleSpawnPoint)
        {
            return;
        }

        _currentVerticalRotation = _initialVerticalRotation;
        _targetVerticalRotation = _initialVerticalRotation;
        _currentHorizontalVelocity = 0;
        _currentZoom = _maxZoom;

        GarageVehicleSpawnPoint targetSpawnPoint = vehicleSpawnPoint;

        if (_currentVehicleSpawnPoint == null || instant || targetSpawnPoint == null)
        {
            // Cancels any running blend so it cannot later overwrite the point chosen here.
            StopAllCoroutines();
            if (_currentVehicleSpawnPoint != null)
            {
                _currentVehicleSpawnPoint.IsActiveVehicle = false;
            }

            _currentVehicleSpawnPoint = targetSpawnPoint;
            _targetSplinePosition = _splinePosition = _initialSplinePosition;

            if (_currentVehicleSpawnPoint != null)
            {
                _currentVehicleSpawnPoint.IsActiveVehicle = true;
                OnVehicleActivated(_currentVehicleSpawnPoint.CurrentVehicleConfig);
            }

            _isTransitioning = false;
        }
        else
        {
            // Starts the new orbit from the target spline's TF nearest the camera's current
            // position (in the spline's local space) instead of _initialSplinePosition; the
            // coroutine reads this value for its end pose.
            _splinePosition = _targetSplinePosition = targetSpawnPoint.Spline.GetNearestPointTF(targetSpawnPoint.Spline.transform.InverseTransformPoint(transform.position));
            StartCoroutine(LerpCameraToVehicle(targetSpawnPoint));
        }
    }

    /// <summary>
    /// Freezes orbiting where it is by matching targets to current values and zeroing velocity;
    /// zoom is untouched.
    /// </summary>
    public void StopMoving()
    {
        _currentHorizontalVelocity = 0;
        _targetVerticalRotation = _currentVerticalRotation;
        _targetSplinePosition = _splinePosition;
    }

    /// <summary>
    /// Also clears the blend flag so a later LookAtSpawnpoint is not blocked.
    /// </summary>
    void OnDisable()
    {
        StopMoving();
        _isTransitioning = false;
    }

    /// <summary>
    /// Needs a non-null current point, which the calling else branch guarantees.
    /// </summary>
    private System.Collections.IEnumerator LerpCameraToVehicle(GarageVehicleSpawnPoint targetSpawnPoint)
    {
        _isTransitioning = true;
        OnVehicleDeactivated(_currentVehicleSpawnPoint.CurrentVehicleConfig);

        _currentVehicleSpawnPoint.IsActiveVehicle = false;
        _currentVehicleSpawnPoint = targetSpawnPoint;

        Vector3 oldPosition = transform.position;
        Quaternion oldRotation = transform.rotation;

        Vector3 newPosition;
        Quaternion newRotation;
        // The target is made current just long enough for GetCameraPositionAndRotation to compute
        // the end pose from the spline position set by the caller.
        GetCameraPositionAndRotation(out newPosition, out newRotation);

        // Clearing the point makes LateUpdate skip, so only this loop moves the transform during
        // the blend.
        _currentVehicleSpawnPoint = null;

        // t advances by deltaTime divided by the transition time: 0.5 s at 60 fps is about 0.033
        // per frame, about 30 frames. The loop exits once t passes 1, so the last eased step can
        // stop short and the next LateUpdate places the camera exactly.
        for (float t = 0; t <= 1; t += Time.deltaTime * 1f/_transitionTimeBetweenVehicles)
        {
            float easedT = MathUtils.CubicEaseInOut(t, 0, 1, 1);
            transform.position = Vector3.Lerp(oldPosition, newPosition, easedT);
            transform.rotation = Quaternion.Slerp(oldRotation, newRotation, easedT);

            yield return null;
        }

        _currentVehicleSpawnPoint = targetSpawnPoint;
        _currentVehicleSpawnPoint.IsActiveVehicle = true;

        OnVehicleActivated(_currentVehicleSpawnPoint.CurrentVehicleConfig);

        _isTransitioning = false;
    }

    private void LateUpdate()
    {
        if (_currentVehicleSpawnPoint == null)
        {
            return;
        }

        CurvySpline spline = _currentVehicleSpawnPoint.Spline;

        var horizontal = 0f;
        var vertical = 0f;
        var zoom = 0f;

        if (EnableInput)
        {
            UpdateInputsMobile(out horizontal, out vertical, out zoom);
        }

        // Pitch input accumulates into a clamped target and the shown pitch follows through
        // Mathf.Lerp, whose factor deltaTime * _smoothing is clamped to 1.
        _targetVerticalRotation += vertical;
        _targetVerticalRotation = Mathf.Clamp(_targetVerticalRotation, _minRotation, _maxRotation);
        _currentVerticalRotation = Mathf.Lerp(_currentVerticalRotation, _targetVerticalRotation, Time.deltaTime * _smoothing);

        // Zoom applies directly, without easing.
        _currentZoom += zoom;
        _currentZoom = Mathf.Clamp(_currentZoom, _minZoom, _maxZoom);

        // Velocity decays before new input is added: smoothing 1 at 60 fps keeps about 98.3% per
        // frame, so a released drag coasts to a stop.
        _currentHorizontalVelocity *= (1 - Time.deltaTime * _smoothing);
        _currentHorizontalVelocity += horizontal;
        _currentHorizontalVelocity = Mathf.Clamp(_currentHorizontalVelocity, -_maximumHorizontalSpeed, _maximumHorizontalSpeed);

        var direction = 1;

        // Advances the target TF along the spline by the velocity amount, looping past the ends;
        // the direction value is local and discarded.
        spline.MoveBy(ref _targetSplinePosition, ref direction, _currentHorizontalVelocity, CurvyClamping.Loop);

        // LerpWrapped eases across the 0/1 seam the short way and can return values outside [0,
        // 1], which Mathf.Repeat wraps back.
        _splinePosition = Mathf.Repeat(LerpWrapped(_splinePosition, _targetSplinePosition, Time.deltaTime * _smoothing), 1f);

        Vector3 newPosition;
        Quaternion newRotation;

        GetCameraPositionAndRotation(out newPosition, out newRotation);

        transform.position = newPosition;
        transform.rotation = newRotation;
    }

    /// <summary>
    /// Needs a non-null current point. The spline point at _splinePosition only sets the viewing
    /// direction toward the metadata look-at target; that direction is pitched about a horizontal
    /// axis, and the camera sits _backwardsOffset * _currentZoom back from the target along it,
    /// e.g. 5 * 1.5 = 7.5 units, plus _verticalOffset upward.
    /// </summary>
    private void GetCameraPositionAndRotation(out Vector3 newPosition, out Quaternion newRotation)
    {
        CurvySpline spline = _currentVehicleSpawnPoint.Spline;

        Vector3 localPosition = spline.Interpolate(_splinePosition);
        Vector3 lookAtTarget = spline.InterpolateMetadata<SplineLookAtMetadata, Vector3>(_splinePosition);

        Vector3 worldPosition = spline.ToWorldPosition(localPosition);

        Vector3 forward = (lookAtTarget - worldPosition).normalized;

        Vector3 axis = Vector3.Cross(forward, Vector3.up);
        Quaternion rot = Quaternion.AngleAxis(_currentVerticalRotation, axis);

        forward = rot * forward;

        float directionFlip = 1;
        newPosition = lookAtTarget - forward * (_backwardsOffset * directionFlip * _currentZoom) + new Vector3(0, _verticalOffset, 0);
        // The rotation looks along the pitched direction, so with a nonzero _verticalOffset the
        // view passes above or below the target rather than through it.
        newRotation = Quaternion.LookRotation(forward, Vector3.up);
    }

    /// <summary>
    /// A drag counts only if the button went down where DeadzoneFunction allowed it, and any frame
    /// with the pointer outside the allowed area yields zero.
    /// </summary>
    private void UpdateInputsDesktop(out float horizontalMovementAmount, out float verticalMovementAmount, out float zoomAmount)
    {
        {
            if (Input.GetMouseButtonUp(0))
            {
                // Release ends the drag and zeroes even the scroll value for this frame.
                _buttonDownNotInDeadzone = false;

                horizontalMovementAmount = 0;
                verticalMovementAmount = 0;
                zoomAmount = 0;
                return;
            }


            if (DeadzoneFunction != null && !DeadzoneFunction(Input.mousePosition))
            {
                horizontalMovementAmount = 0;
                verticalMovementAmount = 0;
                zoomAmount = 0;
                return;
            }

            if (Input.GetMouseButtonDown(0))
            {
                _buttonDownNotInDeadzone = true;
                _lastMousePosition = Input.mousePosition;
            }

            if (_buttonDownNotInDeadzone && Input.GetMouseButton(0))
            {
                Vector3 delta = Input.mousePosition - _lastMousePosition;
                // Pixel deltas are scaled by speed and deltaTime and divided by screen size: 100
                // px right on a 1000 px wide screen at speed 300 and deltaTime 0.016 gives 300 *
                // 0.016 * 100 / 1000 = 0.48.
                horizontalMovementAmount = (_horizontalMovementSpeed * Time.deltaTime * delta.x) / Screen.width;
                verticalMovementAmount = (_verticalMovementSpeed * Time.deltaTime * delta.y) / Screen.height;

                _lastMousePosition = Input.mousePosition;
            }
            else
            {
                horizontalMovementAmount = 0;
                verticalMovementAmount = 0;
            }
        }
        // Positive scroll raises zoom and so moves the camera further away.
        zoomAmount = Input.mouseScrollDelta.y;
    }

    /// <summary>
    /// Builds on the mouse path, which also receives one-finger touches because GlobalStartup turns
    /// on touch-to-mouse simulation, then replaces zoom with pinch when exactly two touches are
    /// down.
    /// </summary>
    private void UpdateInputsMobile(out float horizontalMovementAmount, out float verticalMovementAmount, out float zoomAmount)
    {
        UpdateInputsDesktop(out horizontalMovementAmount, out verticalMovementAmount, out zoomAmount);

        if (Input.touchCount == 2)
        {
            float pinchWidth = (Input.touches[0].position - Input.touches[1].position).magnitude;
            if (_lastPinchWidth > 0)
            {
                // Spreading fingers gives a negative amount and moves closer: width 200 to 220 at
                // speed 0.01 gives -0.2.
                zoomAmount = (_lastPinchWidth - pinchWidth) * _pinchZoomSpeed;
            }
            _lastPinchWidth = pinchWidth;
        }
        else
        {
            _lastPinchWidth = -1;
        }
    }

    private static float LerpWrapped(float a, float b, float t)
    {
        // lerp the shortest way around the circle
        var d = Mathf.Repeat((b - a), 1);
        // d from Repeat lies in [0, 1); values above 0.5 become negative, so a = 0.95, b = 0.05
        // gives d = 0.1 and moves forward past 1 rather than back by 0.9.
        if (d > 0.5) d -= 1;
        return a + d * Mathf.Clamp01(t);
    }
}
