/*
 * Drives a vehicle along a race-line spline every frame. It samples track widths ahead, picks a
 * lateral offset from the racing line that avoids walls and other vehicles, steers toward a
 * look-ahead point at that offset, chooses throttle or brake from the upcoming corner angle and
 * blocking state, and pushes away from walls found by a sphere cast. Setup must supply the
 * steering config before Update runs, and Start reads the spline and rival vehicles from the
 * TrackController and RaceController singletons. The desired offset is recomputed only on a timer,
 * while the applied offset moves toward it gradually. When HumanControlsSpeed is set, only
 * steering is automated and throttle follows IsHumanAccelerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using FluffyUnderware.Curvy;
using Assets.Scripts.Utils;
using UnityEngine;
using Utils;

namespace Assets.Scripts
{
    internal class VehicleAI : MonoBehaviour
    {
        [SerializeField]
        private float _speedModifier = 1f;

        [SerializeField]
        private float _splineFollowForceStrength = 1f;

        /// <summary>
        /// Seconds of travel projected forward along the spline to get the stretch this vehicle
        /// will occupy; it bounds both the track-width sampling and the collision intervals.
        /// </summary>
        [SerializeField]
        private float _collisionEstimationTime = 0.5f;

        /// <summary>
        /// Seconds between runs of the lane search in UpdateDesiredRacingLineOffset; between runs
        /// the previous desired offset is kept.
        /// </summary>
        [SerializeField]
        private float _timeBetweenCollisionAvoidanceUpdates = 0.25f;

        [SerializeField, Header("Debug")]
        private bool _disableCollisionAvoidance;

        [SerializeField]
        private bool _debugRendererCollisionChecks;

        [SerializeField]
        private bool _debugInput;
        private readonly DebugCanvas _inputDebugCanvas = new DebugCanvas();
        private readonly DebugCanvas _debugCanvas = new DebugCanvas();

        private AISteeringConfig _steeringConfig;

        private CurvySpline _raceLineSpline;

        private Vehicle _vehicle;

        /// <summary>
        /// Most restrictive left bound over the predicted stretch, the largest of the left-side
        /// samples.
        /// </summary>
        private float _currentTrackLeft;

        /// <summary>
        /// Most restrictive right bound over the predicted stretch, the smallest of the right-side
        /// samples.
        /// </summary>
        private float _currentTrackRight;

        /// <summary>
        /// Average racing-line offset over the predicted stretch, the preferred lane in the
        /// candidate search.
        /// </summary>
        private float _currentRacingLineOffset;

        /// <summary>
        /// Parallel width samples refilled each frame; IsRacingLineOffsetAvailable treats index i
        /// as lying i * _distanceBetweenTrackWidthSamples ahead of the vehicle.
        /// </summary>
        private readonly List<float> _rightSideWidths = new List<float>();
        private readonly List<float> _leftSideWidths = new List<float>();

        private float _distanceBetweenTrackWidthSamples = 4f;
        /// <summary>
        /// float.MaxValue acts as an unset marker: Update treats any value above 100 as unset and
        /// runs the lane search at once.
        /// </summary>
        private float _desiredRacingLineOffset = float.MaxValue;
        private double _timeToNextUpdateCollision;
        /// <summary>
        /// The lateral offset actually steered to; it trails _desiredRacingLineOffset and starts
        /// from the same unset marker.
        /// </summary>
        private float _currentRacingLineTargetOffset = float.MaxValue;
        private float _previousSplineT = -1f;

        [SerializeField, Header("Wall Collision")]
        private float _turningForce = 15000f;
        [SerializeField]
        private float _maxDistance = 1.75f;
        [SerializeField]
        private float _radiusSpherecast = 0.85f;
        [SerializeField]
        private Vector3 _forceApplyPointOffset = new Vector3(0.0f, 0.0f, 2.0f);
        private LayerMask _trackWallCollisionLayerMask;
        /// <summary>
        /// Compared with the vehicle's own normalized progression; the difference, turned into a
        /// distance, selects a speed multiplier from AIAbilityConfig.
        /// </summary>
        public float TargetNormalizedProgression { get; set; }
        public float DesiredSpeed { get; private set; }
        public bool IsHumanAccelerating { get; set; }
        private Vehicle[] _otherVehicles;

        /// <summary>
        /// When true, speed comes from IsHumanAccelerating instead of corner and blocking logic;
        /// steering stays automatic.
        /// </summary>
        public bool HumanControlsSpeed { get; set; }

        private void Awake()
        {
            // Awake runs before OnEnable, so _vehicle is ready when OnEnable writes to it.
            _vehicle = GetComponent<Vehicle>();
            _trackWallCollisionLayerMask = LayerMask.GetMask("TrackWallsCollision");
        }

        private void Start()
        {
            _raceLineSpline = TrackController.Instance.Spline;
            // Without a RaceController no rivals are considered; otherwise this vehicle is
            // excluded from its own list.
            _otherVehicles = RaceController.Instance == null
                ? new Vehicle[0]
                : RaceController.Instance.Vehicles
                    .Where(vehicle => vehicle != _vehicle)
                    .ToArray();
        }

        private void OnEnable()
        {
            _vehicle.AIEnabled = true;
            // Seeds the desired offset with the current lateral position, so the AI holds its line
            // until the first lane search replaces it.
            _desiredRacingLineOffset = _vehicle.OffsetFromTrackCentre;
        }

        private void OnDisable()
        {
            _vehicle.AIEnabled = false;
        }

        private void Update()
        {
            // Every spline query below depends on initialization, so the frame is skipped until it
            // is ready.
            if (!_raceLineSpline.IsInitialized)
            {
                return;
            }
            // The debug canvas gets a fresh set of shapes each frame and is drawn later in
            // OnRenderObject.
            _debugCanvas.Clear();
            // Corner angle measured from the vehicle's current position, used only to damp lateral
            // offset changes in corners.
            var cornerAngle = GetUpcomingCornerAngle(0f);
            var abilitySpeedMultiplier = 1f;
            if (!HumanControlsSpeed)
            {
                // Example: 0.01 ahead of the target on a 1000-unit spline over 3 laps gives 0.01 *
                // 1000 * 3 = 30 units passed to the ability config.
                var normalizedProgression = _vehicle.RaceState.NormalizedProgression - TargetNormalizedProgression;
                var distancePassed = NormalizedProgressionToDistance(normalizedProgression);
                abilitySpeedMultiplier =  ScriptableObjectSingleton<AIAbilityConfig>.Instance.GetSpeedMultiplier(distancePassed);
            }
            UpdateCurrentTrackSides();
            // A value above 100 catches the float.MaxValue marker, so the first search doesn't
            // wait for the timer.
            if (_desiredRacingLineOffset > 100f || Time.time > _timeToNextUpdateCollision)
            {
                UpdateDesiredRacingLineOffset(abilitySpeedMultiplier);
                _timeToNextUpdateCollision = Time.time + _timeBetweenCollisionAvoidanceUpdates;
            }

            Vehicle blockingVehicle;
            float blockingFromSplineT;
            // Checks the lane the vehicle is in now, not the desired one; the result drives the
            // speed choice and may pull the steering aim point closer.
            var blockState = IsRacingLineOffsetAvailable(_vehicle.OffsetFromTrackCentre, out blockingVehicle, out blockingFromSplineT);

            // Only meaningful when a blocking position was found; isBlockedAhead guards its use
            // below.
            var offsetToBlockageTf = SplineUtils.ShortestDistanceBetween(_vehicle.CurrentSplineT, blockingFromSplineT);
            var distanceToBlockage = _raceLineSpline.TFToDistance(offsetToBlockageTf, CurvyClamping.Loop);
            

            // obtain vehicle velocity
            var velocity = blockingVehicle != null
                ? blockingVehicle.Velocity - _vehicle.Velocity
                : _vehicle.Velocity;
            var minDistance = velocity.magnitude * _collisionEstimationTime;
            var maxDistance = minDistance / 5f;


            var isBlockedAhead = blockingFromSplineT >= 0f && blockingVehicle != null;
            // InverseLerp(30, 10, |angle|) is 1 at 10 degrees or less and 0 at 30 or more. For
            // example, 20 degrees gives 0.5, making the multiplier 0.25, so lateral moves slow
            // down and then stop as corners tighten.
            var angleMultiplier = Mathf.InverseLerp(30f, 10f, Mathf.Abs(cornerAngle));
            var blockingDistanceMultiplier = 0.5f;
            blockingDistanceMultiplier *= angleMultiplier;
            if (_debugRendererCollisionChecks)
            {
                Debug.Log($"distanceToBlockage: {distanceToBlockage} min: {minDistance} max: {maxDistance} offsetToBlockageTf: {offsetToBlockageTf} splineBlockedTf: {blockingFromSplineT} _vehicle.CurrentSplineT: {_vehicle.CurrentSplineT} " +
                          $"blockingDistanceMultiplier: {blockingDistanceMultiplier} angleMultiplier: {angleMultiplier} corner angle: {cornerAngle}", blockingVehicle);
                if (blockingFromSplineT > 0f)
                {
                    var blockagePoint = _raceLineSpline.ToWorldPosition(_raceLineSpline.Interpolate(blockingFromSplineT));
                    var right = SplineUtils.GetRightWorldSpace(_raceLineSpline, blockingFromSplineT);
                    _debugCanvas.DrawThickLine(new[] {(blockagePoint + right * 2f), blockagePoint - (right * 2)}, Vector3.up, 0.5f, Color.black);
                }
            }

            // On the first frame the target snaps to the desired offset instead of creeping from
            // float.MaxValue.
            if (_currentRacingLineTargetOffset > 100f)
            {
                _currentRacingLineTargetOffset = _desiredRacingLineOffset;
            }
            // Example: change speed 2, multiplier 0.5 on a straight and deltaTime 0.02 move the
            // target 0.02 units toward the desired offset per frame.
            _currentRacingLineTargetOffset = Mathf.MoveTowards(_currentRacingLineTargetOffset, _desiredRacingLineOffset, Time.deltaTime * _steeringConfig.SplineOffsetChangeSpeed * blockingDistanceMultiplier);
            if (_debugRendererCollisionChecks)
            {
                DrawSplineSegment(_debugCanvas, _vehicle.CurrentSplineT, _vehicle.CurrentSplineT + _raceLineSpline.DistanceToTF(30f), _currentRacingLineTargetOffset, 0.1f, new Color(0, 1, 0, 1));
            }
            var tfOnLooker = _vehicle.CurrentSplineT;
            Vector3 pointAhead;
            var forwards = 1;
            {
                // Moves a copy of the current spline T forward by the steering look-ahead, looping
                // past the end; tfOnLooker keeps the resulting T for the right vector below.
                pointAhead = _raceLineSpline.ToWorldPosition(_raceLineSpline.MoveByLengthFast(ref tfOnLooker, ref forwards, _steeringConfig.LookAheadForSteeringDistance, CurvyClamping.Loop)); // constant speed
            }

            // When a blocker is nearer than the normal look-ahead, an aim T derived from the
            // blocker's position replaces it, but only if that T is closer by shortest spline
            // distance.
            if (isBlockedAhead && distanceToBlockage < _steeringConfig.LookAheadForSteeringDistance)
            {
                var tfOfBlockadeStart = blockingFromSplineT + SplineUtils.ShortestDistanceBetween(_vehicle.CurrentSplineT, blockingFromSplineT) * 2;

                if (SplineUtils.ShortestDistanceBetween(_vehicle.CurrentSplineT, tfOfBlockadeStart) < SplineUtils.ShortestDistanceBetween(_vehicle.CurrentSplineT, tfOnLooker))
                {
                    tfOnLooker = tfOfBlockadeStart;
                    pointAhead = _raceLineSpline.ToWorldPosition(_raceLineSpline.Interpolate(tfOnLooker));
                }
            }

            var rightAhead = SplineUtils.GetRightWorldSpace(_raceLineSpline, tfOnLooker);
            // Positive offsets lie along the spline's right vector at the aim point.
            Vector3 offsetPointAhead = pointAhead + (rightAhead * _currentRacingLineTargetOffset);
            Vector3 directionToFollow;

            directionToFollow = (offsetPointAhead - transform.position).normalized * _splineFollowForceStrength;

            directionToFollow.Normalize();

            if (_debugRendererCollisionChecks)
            {
                Utils.DebugUtils.DrawPoint(offsetPointAhead, Color.red);
                Debug.DrawLine(transform.position, transform.position + directionToFollow * 3, Color.green);
                Debug.DrawLine(transform.position, offsetPointAhead, Color.white);
            }
            float angle;
            {
                // Signed angle on the XZ plane between the vehicle's forward and the aim
                // direction, negated so a target to the right gives a positive angle.
                angle = -Vector2.SignedAngle(new Vector2(transform.forward.x, transform.forward.z),
                    new Vector2(directionToFollow.x, directionToFollow.z));
            }
            // Example: 15 degrees with a 30-degree MaxSteerAngle gives 0.5, then times the default
            // strength of 0.4 gives 0.2; the clamp keeps the value within plus or minus one before
            // scaling.
            _vehicle.SteerFromAI(Mathf.Clamp(angle / _vehicle.MaxSteerAngle, -1f, 1f) * _steeringConfig.SteeringStrength);

            var shouldBrake = false;
            var shouldAccelerate = false;

            if (!HumanControlsSpeed)
            {
                // Looks further ahead the faster the vehicle goes: at half its maximum speed with
                // the default 25 it measures the corner from 12.5 units ahead.
                cornerAngle = GetUpcomingCornerAngle(_vehicle.Speed / _vehicle.MaxSpeed * _steeringConfig.DistanceAheadToCalculateCornerFrom);
                // Ability boosts above 1 are dropped for corners sharper than 15 degrees, while
                // slowdowns below 1 still apply.
                if (abilitySpeedMultiplier > 1f && Mathf.Abs(cornerAngle) > 15f)
                {
                    abilitySpeedMultiplier = 1f;
                }
                DesiredSpeed = CalculateDesiredSpeed(cornerAngle, blockState, blockingVehicle) * abilitySpeedMultiplier;

                var speed = _vehicle.Speed;
                // When speed equals the desired speed, neither pedal is pressed.
                if (speed < DesiredSpeed)
                {
                    shouldAccelerate = true;
                }
                else if (speed > DesiredSpeed)
                {
                    shouldBrake = true;
                }
            }
            else
            {
                if (IsHumanAccelerating)
                {
                    shouldAccelerate = true;
                }
                else
                {
                    shouldBrake = true;
                }
                // Reset each frame, so the human input must be set again before every Update to
                // keep accelerating.
                IsHumanAccelerating = false;
            }

            if (shouldBrake)
            {
                _vehicle.Brake(1);
            }

            if (shouldAccelerate)
            {
                _vehicle.Throttle(1);
            }

            var color = Color.white;
            if (shouldBrake)
            {
                color = Color.red;
            }
            else if (shouldAccelerate)
            {
                color = Color.green;
            }
            _previousSplineT = _vehicle.CurrentSplineT;


            // Wall pushes aim at the same offset point used for steering.
            WallCollisionHandling(offsetPointAhead);

        }

        /// <summary>
        /// This handles the collision with walls for the agent.
        /// It does this by projecting a sphere in front of the agent and, when a wall is hit, pushing the agent towards the point ahead.
        /// </summary>
        void WallCollisionHandling(Vector3 pointAhead)
        {
            var bodyPosition = transform.position + transform.rotation * _forceApplyPointOffset;
            RaycastHit hit;
            bool is_hit = Physics.SphereCast(bodyPosition, _radiusSpherecast, transform.forward, out hit, _maxDistance, _trackWallCollisionLayerMask);
            if (is_hit)
            {
                // Example: a hit at 0.875 with the default 1.75 maximum gives 0.5, so half of the
                // 15000 turning force is applied.
                float currentForceProportion = 1 - hit.distance / _maxDistance;

                Vector3 forceToAdd;
                // Flattened to the horizontal plane, so the push never lifts or presses the
                // vehicle.
                forceToAdd = new Vector3(pointAhead.x - _vehicle.Position.x, 0.0f, pointAhead.z - _vehicle.Position.z).normalized * _turningForce * currentForceProportion;
                
                _vehicle.Rigidbody.AddForceAtPosition(forceToAdd, bodyPosition);
                if (_debugRendererCollisionChecks)
                {
                    Debug.DrawLine(bodyPosition, bodyPosition + forceToAdd, Color.black);
                }
            }
        }

        private void UpdateDesiredRacingLineOffset(float abilitySpeedMultiplier)
        {
            if (_raceLineSpline == null || !_raceLineSpline.IsInitialized)
            {
                return;
            }
            // With avoidance disabled, the desired offset stays at whatever OnEnable or a previous
            // search set.
            if (!_disableCollisionAvoidance)
            {
                Vehicle desiredLineNotAvailableReason = null;
                BlockState result = BlockState.NotBlocked;
                float offsetFromRacingLine = CalculateOffsetFromRacingLine(out result, out desiredLineNotAvailableReason, abilitySpeedMultiplier);
                if (_debugRendererCollisionChecks)
                {
                    Debug.Log($"desired offset from racing line: {offsetFromRacingLine} current: {_vehicle.OffsetFromTrackCentre}");
                }
                _desiredRacingLineOffset = offsetFromRacingLine;
            }
        }

        /// <summary>
        /// Takes a segment that starts distanceToLookInFrontOfVehicle ahead and extends
        /// LookAheadForSpeed further, with both ends shifted by the current target offset. It
        /// returns the signed XZ angle from the vehicle's forward to that segment, positive to the
        /// right. splineT is advanced twice, so the second move continues from the first.
        /// </summary>
        public float GetUpcomingCornerAngle(float distanceToLookInFrontOfVehicle)
        {
            var splineT = _vehicle.CurrentSplineT;
            var forwards = 1;
            Vector3 startPointWorldSpace;
            {
                startPointWorldSpace = _raceLineSpline.ToWorldPosition(_raceLineSpline.MoveByLengthFast(ref splineT, ref forwards, distanceToLookInFrontOfVehicle, CurvyClamping.Loop)); // constant speed
            }

            {
                startPointWorldSpace += SplineUtils.GetRightWorldSpace(_raceLineSpline, splineT) * _currentRacingLineTargetOffset;
            }

            Vector3 pointAheadWorldSpace;
            {
                pointAheadWorldSpace = _raceLineSpline.ToWorldPosition(_raceLineSpline.MoveByLengthFast(ref splineT, ref forwards, _steeringConfig.LookAheadForSpeed, CurvyClamping.Loop)); // constant speed
            }

            
            if (_debugRendererCollisionChecks)
            {
                Debug.DrawLine(startPointWorldSpace, pointAheadWorldSpace, Color.yellow);
            }

            var right = SplineUtils.GetRightWorldSpace(_raceLineSpline, splineT);
            pointAheadWorldSpace += right * _currentRacingLineTargetOffset;
            Vector3 directionToFollow = (pointAheadWorldSpace - startPointWorldSpace).normalized;

            if (_debugRendererCollisionChecks)
            {
                Utils.DebugUtils.DrawPoint(pointAheadWorldSpace, Color.yellow);
            }

            return -Vector2.SignedAngle(new Vector2(transform.forward.x, transform.forward.z), new Vector2(directionToFollow.x, directionToFollow.z));
        }

        /// <summary>
        /// Treats normalized progression as spanning the whole race, all laps, not a single lap.
        /// </summary>
        private float NormalizedProgressionToDistance(float normalizedProgression)
        {
            return normalizedProgression * _raceLineSpline.Length * _vehicle.NumberOfLaps;
        }

        private void UpdateCurrentTrackSides()
        {
            float currentTrackLeft;
            float currentTrackRight;
            float currentRacingLineOffset;
            GetCurrentTrackMargins(out currentTrackLeft, out currentTrackRight, out currentRacingLineOffset);
            _currentTrackLeft = currentTrackLeft;
            _currentTrackRight = currentTrackRight;
            _currentRacingLineOffset = currentRacingLineOffset;
        }

        private float CalculateDesiredSpeed(float cornerAngle, BlockState blockState, Vehicle blockingVehicle)
        {
            // Example: the default curve gives 0.6 at 90 degrees, so with modifier 1 and MaxSpeed
            // 50 the corner speed is 30.
            var speedFromCornerAngle = _steeringConfig.CornerAngleToSpeedCurve.Evaluate(Mathf.Abs(cornerAngle)) * _speedModifier * _vehicle.MaxSpeed;
            switch (blockState)
            {
                case BlockState.NotBlocked:
                    return speedFromCornerAngle;
                case BlockState.BlockedByVehicle:
                    // Distance from this vehicle forward to the blocker, wrapped into [0, Length)
                    // so a blocker just past the start line still counts as ahead.
                    var distanceBehind = Mathf.Repeat(_raceLineSpline.TFToDistance(blockingVehicle.CurrentSplineT) - _raceLineSpline.TFToDistance(_vehicle.CurrentSplineT), _raceLineSpline.Length);
                    // Example: radii of 1 each give a close threshold of 5 and a far threshold of
                    // 17.5. Closer than 5 targets the blocker's speed minus 2, between 5 and 17.5
                    // targets the same floored at 0, and farther targets the corner speed.
                    var closeThreshold = (blockingVehicle.Radius + _vehicle.Radius) * 2.5f;
                    var farThreshold = closeThreshold * 3.5f;
                    if (_debugRendererCollisionChecks)
                    {
                        Debug.Log($"distanceBehind: {distanceBehind} close threshold: {closeThreshold} far threshold: {farThreshold}");
                    }
                    if (distanceBehind > 0 && distanceBehind < closeThreshold)
                    {
                        if (_debugRendererCollisionChecks)
                        {
                            Debug.Log("Is being blocked and very close to vehicle in front - slowing down");
                        }
                        return blockingVehicle.Speed - 2f;
                    }
                    if (distanceBehind >= closeThreshold && distanceBehind < farThreshold)
                    {
                        if (_debugRendererCollisionChecks)
                        {
                            Debug.Log("Is being blocked - matching speed");
                        }
                        return Mathf.Max(blockingVehicle.Speed - 2f, 0f);
                    }
                    return speedFromCornerAngle;
                case BlockState.BlockedByWall:
                    if (_debugRendererCollisionChecks)
                    {
                        Debug.Log("Is being blocked - but by a wall - stopping");
                    }
                    // Both wall and very-close-vehicle blocks use the same fixed crawl speed of
                    // 10, whatever the corner.
                    return 10f;
                case BlockState.BlockedByVeryCloseVehicle:
                    if (_debugRendererCollisionChecks)
                    {
                        Debug.Log("Is being blocked - desired lane has a vehicle in it right next to me - stopping");
                    }
                    return 10f;
                default:
                    // Reached only by a BlockState value not listed above.
                    throw new InvalidOperationException();

            }
        }

        /// <summary>
        /// Tries candidate offsets in preference order and returns the first unblocked one. Wall
        /// and very-close blocks are skipped, and vehicle-blocked candidates are remembered as a
        /// fallback. If nothing is free, it returns the last vehicle-blocked candidate, or else
        /// reports a wall and keeps the current target offset.
        /// </summary>
        private float CalculateOffsetFromRacingLine(out BlockState blockState, out Vehicle blockingVehicle, float abilitySpeedMultiplier)
        {
            blockingVehicle = null;
            Vehicle desiredLineNotAvailableReason = null;
            blockState = BlockState.NotBlocked;

            var trackOffsets = GetTrackOffsetsByOrderOfPreference(null, abilitySpeedMultiplier);

            var offset = 0f;
            Vehicle vehicleToOverTake = null;
            var blockingTf = float.MaxValue;
            while (trackOffsets.MoveNext())
            {
                var offsetToTest = trackOffsets.Current;
                Vehicle offsetBlocked;
                var isOffsetAvailable = IsRacingLineOffsetAvailable(offsetToTest, out offsetBlocked, out blockingTf);
                switch (isOffsetAvailable)
                {
                    case BlockState.BlockedByWall:
                        continue;
                    case BlockState.NotBlocked:
                        blockState = isOffsetAvailable;
                        return offsetToTest;
                    case BlockState.BlockedByVehicle:
                        // Each later vehicle-blocked candidate overwrites the earlier one, so the
                        // fallback is the last one tried.
                        offset = offsetToTest;
                        vehicleToOverTake = offsetBlocked;
                        continue;
                    case BlockState.BlockedByVeryCloseVehicle:
                        continue;
                }
            }
            if (vehicleToOverTake != null)
            {
                blockingVehicle = vehicleToOverTake;
                blockState = BlockState.BlockedByVehicle;
                return offset;
            }
            blockState = BlockState.BlockedByWall;
            return _currentRacingLineTargetOffset;
        }

        IEnumerator<float> GetTrackOffsetsByOrderOfPreference(StringBuilder sb, float abilitySpeedMultiplier)
        {
            var incorrectRacingLineThresholdMultiplier = 1.0f;
            if (Math.Abs(_vehicle.OffsetFromTrackCentre - _currentRacingLineOffset) <= _vehicle.Radius * incorrectRacingLineThresholdMultiplier)
            {
                yield return _vehicle.OffsetFromTrackCentre;
            }

            yield return _currentRacingLineOffset;

            var startX = _vehicle.OffsetFromTrackCentre;
            var endX = _currentRacingLineOffset;
            float direction = Mathf.Sign(endX - startX);

            // The first step toward the racing line starts a quarter radius off the current
            // position, so it differs from the candidates already yielded.
            startX += direction * (_vehicle.Radius * 0.25f);
            if (endX > startX)
            {
                for (float x = startX; x < endX; x += _vehicle.Radius)
                {
                    yield return x;
                }
            }
            else
            {
                for (float x = startX; x > endX; x -= _vehicle.Radius)
                {
                    yield return x;
                }
            }

            yield return _vehicle.OffsetFromTrackCentre;

            startX = Mathf.Min(_vehicle.OffsetFromTrackCentre, _currentRacingLineOffset);
            endX = _currentTrackLeft + _vehicle.Radius * 1.5f;
            for (float x = startX; x > endX; x -= _vehicle.Radius)
            {
                yield return x;
            }

            startX = Mathf.Max(_vehicle.OffsetFromTrackCentre, _currentRacingLineOffset);
            endX = _currentTrackRight - _vehicle.Radius * 1.5f;
            for (float x = startX; x < endX; x += _vehicle.Radius)
            {
                yield return x;
            }
        }

        /// <summary>
        /// This vehicle's interval runs from one radius in T behind it to where its speed carries
        /// it within _collisionEstimationTime. An off-track lane reports the first wall sample
        /// ahead. Otherwise rivals are checked nearest first, and the first very-close or
        /// overlapping one is returned.
        /// </summary>
        private BlockState IsRacingLineOffsetAvailable(float laneOffset, out Vehicle blockingVehicle, out float blockingSplineT)
        {
            var splineBehindTf = _vehicle.CurrentSplineT - _vehicle.RadiusInSplineTf;
            var splineBlockedTf = PredictFutureDesiredSplineT(_vehicle, _vehicle.Velocity, _collisionEstimationTime);

            const float reserveSpaceMultiplier = 2f;
            var isCorrectLane = IsOnTrack(laneOffset, _currentTrackLeft, _currentTrackRight);
            if (!isCorrectLane)
            {
                // find track wall
                blockingSplineT = -1f;
                for (int i = 0; i < _leftSideWidths.Count; i++)
                {
                    if (laneOffset < _leftSideWidths[i] || laneOffset > _rightSideWidths[i])
                    {
                        // Converts the sample index back to a spline T ahead of the vehicle,
                        // wrapped into [0, 1).
                        blockingSplineT = Mathf.Repeat(_vehicle.CurrentSplineT + _raceLineSpline.DistanceToTF(i * _distanceBetweenTrackWidthSamples), 1f);
                        break;
                    }
                }

                // The bounds given to IsOnTrack are the extremes of these same lists, so an
                // off-track lane matches some index; the throw marks lists and bounds that
                // disagree.
                if (blockingSplineT < 0f)
                {
                    throw new InvalidOperationException("Couldn't find the point where the lane is blocked by a wall");
                }
                blockingVehicle = null;
                return BlockState.BlockedByWall;
            }
            // Ordering by shortest spline distance makes the nearest blocker the one reported.
            foreach (var otherCar in _otherVehicles.OrderBy(otherVehicle => SplineUtils.ShortestDistanceBetween(_vehicle.CurrentSplineT, otherVehicle.CurrentSplineT)))
            {
                if (IsVehicleBehind(_vehicle, otherCar))
                {
                    continue;
                }
                // if we see that the other vehicle is very close and next to us, abort all plans
                if (CheckIfVehiclesAdjacentAndOverlapping(_vehicle, otherCar, laneOffset))
                {
                    blockingVehicle = otherCar;
                    blockingSplineT = _vehicle.CurrentSplineT;
                    return BlockState.BlockedByVeryCloseVehicle;
                }

                var relativeVelocity = otherCar.Velocity - _vehicle.Velocity;
                var otherCarSplineBehindT = otherCar.CurrentSplineT - otherCar.RadiusInSplineTf;
                // A rival's interval uses the relative speed over half the estimation time, then
                // is extended by two of its radii converted to T as reserved space.
                var otherCarSplineBlockedT = PredictFutureDesiredSplineT(otherCar, relativeVelocity, _collisionEstimationTime / 2f) + _raceLineSpline.DistanceToTF(otherCar.Radius * reserveSpaceMultiplier);
                if (SplineUtils.Overlaps(splineBehindTf, splineBlockedTf, otherCarSplineBehindT, otherCarSplineBlockedT))
                {
                    // intervals overlap
                    if (VehiclesOverlapHorizontally(_vehicle, otherCar, laneOffset))
                    {
                        if (_debugRendererCollisionChecks)
                        {
                            DrawSplineSegment(_debugCanvas, splineBehindTf, splineBlockedTf, laneOffset,
                                _vehicle.Radius * 2, new Color(1f, 0f, 0f, 0.3f));

                            DrawSplineSegment(_debugCanvas, otherCarSplineBehindT, otherCarSplineBlockedT,
                                otherCar.OffsetFromTrackCentre,
                                _vehicle.Radius * 2, new Color(1f, 0.75f, 0.5f, 0.3f));
                        }
                        blockingVehicle = otherCar;
                        blockingSplineT = otherCar.CurrentSplineT;
                        return BlockState.BlockedByVehicle;
                    }
                }
                else
                {
                    if (_debugRendererCollisionChecks)
                    {
                        DrawSplineSegment(_debugCanvas, otherCarSplineBehindT, otherCarSplineBlockedT,
                            otherCar.OffsetFromTrackCentre,
                            _vehicle.Radius * 2, new Color(0f, 0f, 1f, 0.3f));
                    }
                }
            }
            if (_debugRendererCollisionChecks)
            {
                DrawSplineSegment(_debugCanvas, splineBehindTf, splineBlockedTf, _vehicle.OffsetFromTrackCentre,
                    _vehicle.Radius * 2f, new Color(0f, 1f, 0f, 0.3f));
            }
            blockingVehicle = null;
            blockingSplineT = -1f;
            return BlockState.NotBlocked;
        }

        private bool IsVehicleBehind(Vehicle vehicle, Vehicle otherVehicle)
        {
            // Example: self at 0.05 and other at 0.95 give -0.9, inside (-1, -0.5), so the other
            // counts as behind across the start line.
            var tfDifference = vehicle.CurrentSplineT - otherVehicle.CurrentSplineT;
            // 0.5f = half way round spline
            // < 0.5f = behind and sort of on the spline
            if (tfDifference > 0f && tfDifference < 0.5f)
            {
                return true;
            }
            // > 0.5f = in front of the vehicle through the spline shortcut
            // < 1f = still on the spline but in front
            if (tfDifference < -0.5f &&
                tfDifference > -1f)
            {
                return true;
            }
            return false;
        }

        private bool VehiclesOverlapHorizontally(Vehicle vehicle1, Vehicle vehicle2, float desiredLaneForVehicle1)
        {
            // Compares the other vehicle's current offset with the candidate lane, not with this
            // vehicle's current offset; offsets 1.5 apart with radii of 1 each overlap.
            var distance = Mathf.Abs(vehicle2.OffsetFromTrackCentre - desiredLaneForVehicle1);
            return distance < vehicle1.Radius + vehicle2.Radius;
        }

        private bool CheckIfVehiclesAdjacentAndOverlapping(Vehicle vehicle1, Vehicle vehicle2, float desiredLaneForVehicle1)
        {
            // Longitudinal overlap uses plus or minus one radius in T around each vehicle, so only
            // side-by-side vehicles match.
            var radius1 = vehicle1.RadiusInSplineTf;
            var radius2 = vehicle2.RadiusInSplineTf;
            bool isOverlappingOrMuch = SplineUtils.Overlaps(vehicle1.CurrentSplineT - radius1, vehicle1.CurrentSplineT + radius1, vehicle2.CurrentSplineT - radius2, vehicle2.CurrentSplineT + radius2);
            if (isOverlappingOrMuch && VehiclesOverlapHorizontally(vehicle1, vehicle2, desiredLaneForVehicle1))
            {
                if (_debugRendererCollisionChecks)
                {
                    Debug.Log($"{(vehicle1.CurrentSplineT - radius1)} {(vehicle1.CurrentSplineT + radius1)} {(vehicle2.CurrentSplineT - radius2)} {(vehicle2.CurrentSplineT + radius2)}");
                }
                return true;
            }
            return false;
        }

        private bool IsOnTrack(float laneOffset, float left, float right)
        {
            // The bounds are inclusive: an offset equal to left or right still counts as on track.
            if (laneOffset < left || laneOffset > right)
            {
                if (_debugRendererCollisionChecks)
                {
                    var splineBlockedTf = PredictFutureDesiredSplineT(_vehicle, _vehicle.Velocity, _collisionEstimationTime);
                    DrawSplineSegment(_debugCanvas, _vehicle.CurrentSplineT, splineBlockedTf, laneOffset,
                        _vehicle.Radius * 2f, new Color(1f, 0, 1f, 0.3f));
                }
                return false;
            }
            return true;
        }

        private void GetCurrentTrackMargins(out float left, out float right, out float racingLineOffset)
        {
            var splineBehindTf = _vehicle.CurrentSplineT;
            // Samples the stretch from the current T to where the current speed carries the
            // vehicle in _collisionEstimationTime.
            var splineBlockedTf = PredictFutureDesiredSplineT(_vehicle, _vehicle.Velocity, _collisionEstimationTime);

            GetTrackMargins(splineBehindTf, splineBlockedTf, _leftSideWidths, _rightSideWidths, out racingLineOffset);
            // Min and Max throw if no samples were produced.
            right = _rightSideWidths.Min();
            left = _leftSideWidths.Max();

            if (_debugRendererCollisionChecks)
            {
                DrawSplineSegment(_debugCanvas, splineBehindTf, splineBlockedTf, left, 0.1f, Color.red);
                DrawSplineSegment(_debugCanvas, splineBehindTf, splineBlockedTf, right, 0.1f, Color.red);
            }
        }

        private void GetTrackMargins(float minTf, float maxTf, List<float> leftSidePoints, List<float> rightSidePoints, out float racingLineOffset)
        {
            leftSidePoints.Clear();
            rightSidePoints.Clear();

            // A predicted T past the end of a looped spline is wrapped back into [0, 1).
            if (maxTf >= 1f)
            {
                maxTf = Mathf.Repeat(maxTf, 1f);
            }

            // The 1.6-radius margin is passed to the width query.
            var margin = _vehicle.Radius * 1.6f;

            var racingLineOffsets = new List<float>(5);
            TrackController.Instance.GetWidthsBetween(minTf, maxTf, leftSidePoints, rightSidePoints, racingLineOffsets, margin);

            // Average throws if the width query adds no racing-line offsets.
            racingLineOffset = racingLineOffsets.Average();
        }

        /// <summary>
        /// Converts T to distance, adds the distance, wraps by spline length and converts back.
        /// Example: length 1000, at 990, plus 20 gives 10.
        /// </summary>
        private void MoveByLengthEvenFaster(ref float tf, float distance)
        {
            var length = _raceLineSpline.TFToDistance(tf);
            var distanceOnSpline = Mathf.Repeat(length + distance, _raceLineSpline.Length);
            tf = _raceLineSpline.DistanceToTF(distanceOnSpline);
        }

        void OnRenderObject()
        {
            // Draws the shapes queued by this frame's Update when the matching debug flags are
            // set.
            if (_debugRendererCollisionChecks)
            {
                using (var renderer = new StatefulDebugRenderer(true))
                {
                    _debugCanvas.Draw(renderer);
                }
            }

            if (_debugInput)
            {
                using (var renderer = new StatefulDebugRenderer(true))
                {
                    _inputDebugCanvas.Draw(renderer);
                }
            }
        }

        /// <summary>
        /// Walks from startT in steps of one length unit, collecting offset points until
        /// IsTfWithinLimits rejects the T, then adds endT as the last point. The do-while always
        /// records at least the start point.
        /// </summary>
        private void DrawSplineSegment(DebugCanvas debugCanvas, float startT, float endT, float offset, float width, Color color)
        {
            if (endT >= 1f)
            {
                endT = Mathf.Repeat(endT, 1f);
            }
            var segment = new List<Vector3>();
            const float interval = 1f;
            float tf = startT;
            var forwards = 1;
            do
            {
                var pos = GetSplineSegmentPositionForDrawing(offset, tf);
                segment.Add(pos);
                _raceLineSpline.MoveByLengthFast(ref tf, ref forwards, interval, CurvyClamping.Loop);
            } while (SplineUtils.IsTfWithinLimits(tf, startT, endT));
            segment.Add(GetSplineSegmentPositionForDrawing(offset, endT));

            debugCanvas.DrawThickLine(segment, Vector3.up, width, color);
        }

        private Vector3 GetSplineSegmentPositionForDrawing(float offset, float tf)
        {
            var segmentPosition = _raceLineSpline.ToWorldPosition(_raceLineSpline.InterpolateFast(tf));
            // Shifted sideways by the offset and raised 0.5 units above the spline.
            segmentPosition += (SplineUtils.GetRightWorldSpace(_raceLineSpline, tf, segmentPosition) * offset) + new Vector3(0, 0.5f, 0);
            return segmentPosition;
        }

        /// <summary>
        /// Uses only the magnitude of the velocity, so the prediction always moves forward along
        /// the spline. Example: 20 units per second over 0.5 seconds gives 10 units ahead.
        /// </summary>
        public float PredictFutureDesiredSplineT(Vehicle vehicle, Vector3 relativeVelocity, float predictionTime)
        {
            var currentSplineT = vehicle.CurrentSplineT;
            var distanceToVehicle = relativeVelocity.magnitude * predictionTime;
            MoveByLengthEvenFaster(ref currentSplineT, distanceToVehicle);
            return currentSplineT;
        }

        /// <summary>
        /// Must be called before the first Update, which reads _steeringConfig without a null
        /// check.
        /// </summary>
        public void Setup(VehicleConfig vehicleConfig)
        {
            _steeringConfig = vehicleConfig.AISteeringConfig;
        }

        #region Nested types

        /// <summary>
        /// Outcome of testing a lane: free, off the track edge, blocked by a vehicle ahead, or
        /// blocked by a vehicle alongside.
        /// </summary>
        private enum BlockState
        {
            NotBlocked,
            BlockedByWall,
            BlockedByVehicle,
            BlockedByVeryCloseVehicle,
        }

        #endregion
    }    
}
