/*
 * Drives a follow camera that chases one Vehicle, pulling back as speed rises, shifting its aim
 * toward the edge of the track and dollying in during the countdown. GetIdealPositionAndRotation
 * builds a goal pose from the target, TrackController and RaceController. SetTarget jumps to that
 * pose, while FixedUpdate eases toward it.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Serialization;

class VehicleCamera : SingletonBehaviour<VehicleCamera>
{
    [SerializeField] Vehicle _target;
    [SerializeField] float _distanceToEdgeOfTrackOffsetFactor;

    Camera _camera;

    [SerializeField] float _smoothing = 3;

    [SerializeField] AnimationCurve _distanceToSpeedCurve = AnimationCurve.Linear(0, 30, 30, 50);
    [SerializeField] float _zoomOutAmountAtStartPerSecond = 10;
    [SerializeField] AnimationCurve _introCameraEasingCurve = AnimationCurve.Linear(0,0,1,1);

    protected override void Awake()
    {
        base.Awake();
        _camera = GetComponent<Camera>();
    }

    /// <summary>
    /// Jumps straight to the goal pose, so a new target is framed at once rather than swept to from
    /// the old place.
    /// </summary>
    public void SetTarget(Vehicle vehicle)
    {
        _target = vehicle;

        Vector3 targetPosition;
        Quaternion targetRotation;
        GetIdealPositionAndRotation(out targetPosition, out targetRotation);

        transform.position = targetPosition;
        transform.rotation = targetRotation;
    }

    void FixedUpdate()
    {
        if (_target == null)
        {
            return;
        }
        
        Vector3 targetPosition;
        Quaternion targetRotation;
        GetIdealPositionAndRotation(out targetPosition, out targetRotation);
        
        // Each step closes a fixed share of the gap: with smoothing 3 and a 0.02 s step, that is
        // 6% of the remaining distance and angle.
        transform.position = Vector3.Lerp(transform.position, targetPosition, _smoothing * Time.deltaTime);
        transform.rotation = Quaternion.Slerp(transform.rotation, targetRotation, _smoothing * Time.deltaTime);
    }

    void GetIdealPositionAndRotation(out Vector3 targetPosition, out Quaternion targetRotation)
    {
        float cameraDistance = _distanceToSpeedCurve.Evaluate(_target.Speed);
        cameraDistance = ModifyCameraDistanceForDollyInOnStart(cameraDistance);
        Vector3 idealOffset;
        {
            Vector3 offset = SingletonBehaviour<TrackController>.Instance.VehicleCameraOffset;
            // Only the direction of the track's offset is kept; its length becomes the speed-based
            // distance, which is 30 at rest and 50 at speed 30 with the default curve.
            idealOffset = offset.normalized * cameraDistance;
        }

        Vector3 targetVehiclePosition = _target.transform.position;


        Bounds trackBounds = SingletonBehaviour<TrackController>.Instance.TrackBounds;
        Vector3 vehicleRelativeToTrackPosition = SingletonBehaviour<TrackController>.Instance.transform.InverseTransformPoint(targetVehiclePosition);
        // Track-space position divided by the bounds' half-sizes, so a point at the extent reads
        // as 1 on that axis; height is dropped.
        Vector3 trackRelativeVehiclePosition = new Vector3(vehicleRelativeToTrackPosition.x / trackBounds.extents.x, 0, vehicleRelativeToTrackPosition.z / trackBounds.extents.z);
        
        // Moves the aim point out by that ratio: an x ratio of 0.5, a distance of 40 and a factor
        // of 0.2 put it 4 units past the vehicle on x.
        Vector3 vectorFromClosestRoadPoint = new Vector3(trackRelativeVehiclePosition.x * cameraDistance * _distanceToEdgeOfTrackOffsetFactor, 0, trackRelativeVehiclePosition.z * cameraDistance * _distanceToEdgeOfTrackOffsetFactor);
        Vector3 cameraPositionTarget = targetVehiclePosition + vectorFromClosestRoadPoint;
            
        targetPosition = cameraPositionTarget + idealOffset;
        // Looks back along the offset at the shifted aim point, not at the vehicle itself.
        targetRotation = Quaternion.LookRotation(cameraPositionTarget - targetPosition, Vector3.up);
    }

    float ModifyCameraDistanceForDollyInOnStart(float cameraDistance)
    {
        if (SingletonBehaviour<RaceController>.Instance.State == RaceController.RaceState.Racing)
        {
            return cameraDistance;
        }
            
        if (SingletonBehaviour<RaceController>.Instance.InIntroTutorial)
        {
            return cameraDistance;
        }

        // The added distance runs out one second before TimeOfRaceStart, and the clamp keeps it
        // from going negative after that.
        float remainingTime = Mathf.Clamp(SingletonBehaviour<RaceController>.Instance.TimeOfRaceStart - Time.time - 1, 0, float.MaxValue);
        if (SingletonBehaviour<RaceController>.Instance.State == RaceController.RaceState.WaitingForFirstInput)
        {
            remainingTime = 3; //Purposefully fade it in quickly
        }

        float wholeSeconds = Mathf.Floor(remainingTime);
        float fractionOfSecond = remainingTime - wholeSeconds;
        // With 2.5 s left this adds (2 + curve(0.5)) * 10, which is 25 units with the default
        // curve; the fixed 3 used while waiting for input adds 30.
        cameraDistance += (wholeSeconds + _introCameraEasingCurve.Evaluate(fractionOfSecond)) * _zoomOutAmountAtStartPerSecond;
        return cameraDistance;
    }
}
