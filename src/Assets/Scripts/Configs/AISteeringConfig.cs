/*
 * Serialized, inspector-editable tuning values for AI steering and speed, exposed through
 * read-only properties. They cover how far ahead the AI looks, how hard it steers, how fast its
 * lateral offset may change, and a curve that turns a corner angle into a speed factor.
 */
using System;
using UnityEngine;

namespace Assets.Scripts
{
    [Serializable]
    internal class AISteeringConfig
    {
        [SerializeField]
        private float _lookAheadForSteeringDistance = 20;

        [SerializeField]
        private float _lookAheadForSpeed = 20;

        [SerializeField]
        private float _distanceAheadToCalculateCornerFrom = 25f;

        [SerializeField]
        private float _steeringStrength = 0.4f;

        [SerializeField]
        private float _splineOffsetChangeSpeed = 2f;

        /// <summary>
        /// The default curve maps 25 degrees to 1.05 and 90 degrees to 0.6, so a 90-degree corner
        /// targets 60% of the scaled maximum speed.
        /// </summary>
        [SerializeField]
        private AnimationCurve _cornerAngleToSpeedCurve = AnimationCurve.EaseInOut(25f, 1.05f, 90f, 0.6f);

        public float LookAheadForSteeringDistance => _lookAheadForSteeringDistance;

        public float LookAheadForSpeed => _lookAheadForSpeed;

        public float SteeringStrength => _steeringStrength;

        public float SplineOffsetChangeSpeed => _splineOffsetChangeSpeed;

        public AnimationCurve CornerAngleToSpeedCurve => _cornerAngleToSpeedCurve;

        public float DistanceAheadToCalculateCornerFrom => _distanceAheadToCalculateCornerFrom;
    }
}
