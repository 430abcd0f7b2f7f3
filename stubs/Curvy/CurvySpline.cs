// Stand-in for FluffyUnderware.Curvy's CurvySpline, CurvyClamping, CurvyInterpolation and metadata interfaces: a real spline through its child control points with TF/distance maps, nearest point and metadata interpolation.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FluffyUnderware.Curvy
{
    public enum CurvyClamping
    {
        Clamp,
        Loop,
        PingPong
    }

    public enum CurvyInterpolation
    {
        Linear,
        CatmullRom,
        Bezier
    }

    public interface ICurvyMetadata
    {
    }

    public interface ICurvyInterpolatableMetadata<T> : ICurvyMetadata
    {
        T Interpolate(ICurvyMetadata b, float f);
    }

    public class CurvySpline : MonoBehaviour
    {
        private const int Samples = 20;

        [SerializeField] private CurvyInterpolation _interpolation = CurvyInterpolation.CatmullRom;
        [SerializeField] private bool _closed;

        [NonSerialized] private bool _dirty = true;
        [NonSerialized] private bool _initialized;
        [NonSerialized] private List<CurvySplineSegment> _points = new List<CurvySplineSegment>();
        [NonSerialized] private List<CurvySplineSegment> _segments = new List<CurvySplineSegment>();
        [NonSerialized] private Vector3[] _samples;
        [NonSerialized] private float[] _distances;

        public CurvyInterpolation Interpolation
        {
            get => _interpolation;
            set { _interpolation = value; _dirty = true; }
        }

        public bool Closed
        {
            get => _closed;
            set { _closed = value; _dirty = true; }
        }

        public bool IsInitialized => _initialized;
        public List<CurvySplineSegment> ControlPoints { get { Prepare(); return _points; } }
        public List<CurvySplineSegment> Segments { get { Prepare(); return _segments; } }
        public int Count => Segments.Count;
        public float Length { get { Prepare(); return _distances[_distances.Length - 1]; } }

        private void Start() => Prepare();

        /// <summary>
        /// Both flags are ignored in this stub: any call marks the whole spline for a full rebuild
        /// on next access. In Curvy, the flags choose whether curve data, orientation data or both
        /// are recomputed.
        /// </summary>
        public void SetDirtyAll(bool dirtyCurve, bool dirtyOrientation) => _dirty = true;

        public void Refresh()
        {
            _points.Clear();
            foreach (Transform child in transform)
            {
                var point = child.GetComponent<CurvySplineSegment>();
                if (point != null)
                {
                    point._spline = this;
                    point._index = _points.Count;
                    _points.Add(point);
                }
            }
            int count = _points.Count < 2 ? 0 : _closed ? _points.Count : _points.Count - 1;
            _segments = _points.GetRange(0, count);
            _samples = new Vector3[count * (Samples + 1)];
            _distances = new float[Math.Max(_samples.Length, 1)];
            float distance = 0f;
            for (int k = 0; k < _samples.Length; k++)
            {
                int j = k % (Samples + 1);
                _samples[k] = Evaluate(k / (Samples + 1), (float)j / Samples);
                if (j > 0)
                {
                    distance += (_samples[k] - _samples[k - 1]).magnitude;
                }
                _distances[k] = distance;
            }
            _dirty = false;
            _initialized = true;
        }

        public CurvySplineSegment[] Add(params Vector3[] localPositions)
        {
            var added = new CurvySplineSegment[localPositions.Length];
            for (int i = 0; i < added.Length; i++)
            {
                var point = new GameObject("CP" + transform.childCount.ToString("D4"));
                point.transform.SetParent(transform, false);
                point.transform.localPosition = localPositions[i];
                added[i] = point.AddComponent<CurvySplineSegment>();
            }
            _dirty = true;
            return added;
        }

        public Vector3 Interpolate(float tf)
        {
            int segment = Locate(tf, CurvyClamping.Clamp, out float f);
            return Evaluate(segment, f);
        }

        public Vector3 InterpolateFast(float tf)
        {
            int k = Sample(tf, CurvyClamping.Clamp, out float t);
            return Vector3.Lerp(_samples[k], _samples[k + 1], t);
        }

        public Vector3 GetTangentFast(float tf)
        {
            int k = Sample(tf, CurvyClamping.Clamp, out _);
            return (_samples[k + 1] - _samples[k]).normalized;
        }

        public Vector3 ToWorldPosition(Vector3 localPosition) => transform.TransformPoint(localPosition);

        public float TFToDistance(float tf, CurvyClamping clamping = CurvyClamping.Clamp)
        {
            int k = Sample(tf, clamping, out float t);
            return Mathf.Lerp(_distances[k], _distances[k + 1], t);
        }

        public float DistanceToTF(float distance)
        {
            distance = Mathf.Clamp(distance, 0f, Length);
            int k = Array.BinarySearch(_distances, distance);
            if (k < 0)
            {
                k = ~k - 1;
            }
            int segment = Math.Min(k / (Samples + 1), _segments.Count - 1);
            int j = k - segment * (Samples + 1);
            float span = j < Samples ? _distances[k + 1] - _distances[k] : 0f;
            float t = span > 0f ? (distance - _distances[k]) / span : 0f;
            return (segment + (j + t) / Samples) / _segments.Count;
        }

        public CurvySplineSegment TFToSegment(float tf, out float localF, CurvyClamping clamping)
        {
            return _segments[Locate(tf, clamping, out localF)];
        }

        public int TFToSegmentIndex(float tf, CurvyClamping clamping = CurvyClamping.Clamp) => Locate(tf, clamping, out _);

        public Vector3 MoveBy(ref float tf, ref int direction, float fDistance, CurvyClamping clamping)
        {
            tf = Clamp(tf + fDistance * direction, ref direction, clamping);
            return Interpolate(tf);
        }

        public Vector3 MoveByLengthFast(ref float tf, ref int direction, float distance, CurvyClamping clamping)
        {
            float length = Length;
            float moved = (TFToDistance(tf, clamping) + distance * direction) / length;
            tf = DistanceToTF(Clamp(moved, ref direction, clamping) * length);
            return InterpolateFast(tf);
        }

        public float GetNearestPointTF(Vector3 localPosition) => GetNearestPointTF(localPosition, out _);

        public float GetNearestPointTF(Vector3 localPosition, out Vector3 nearestLocal, int startSegmentIndex = 0, int endSegmentIndex = -1)
        {
            int count = Count;
            int searched = endSegmentIndex < 0 ? count : Mod(endSegmentIndex - startSegmentIndex, count);
            if (searched == 0)
            {
                searched = count;
            }
            float best = float.MaxValue;
            float bestTF = 0f;
            nearestLocal = Vector3.zero;
            for (int s = 0; s < searched; s++)
            {
                int segment = Mod(startSegmentIndex + s, count);
                for (int j = 0; j < Samples; j++)
                {
                    int k = segment * (Samples + 1) + j;
                    Vector3 a = _samples[k];
                    Vector3 ab = _samples[k + 1] - a;
                    float t = ab.sqrMagnitude > 0f ? Mathf.Clamp01(Vector3.Dot(localPosition - a, ab) / ab.sqrMagnitude) : 0f;
                    Vector3 p = a + ab * t;
                    float d = (localPosition - p).sqrMagnitude;
                    if (d < best)
                    {
                        best = d;
                        bestTF = (segment + (j + t) / Samples) / count;
                        nearestLocal = p;
                    }
                }
            }
            return _closed && bestTF >= 1f ? 0f : bestTF;
        }

        public TValue InterpolateMetadata<TMetadata, TValue>(float tf) where TMetadata : Component, ICurvyInterpolatableMetadata<TValue>
        {
            int segment = Locate(tf, CurvyClamping.Clamp, out float f);
            var metadata = _points[segment].GetComponent<TMetadata>();
            if (metadata == null)
            {
                return default;
            }
            return metadata.Interpolate(_points[(segment + 1) % _points.Count].GetComponent<TMetadata>(), f);
        }

        private void Prepare()
        {
            if (_dirty)
            {
                Refresh();
            }
        }

        private int Locate(float tf, CurvyClamping clamping, out float localF)
        {
            int direction = 1;
            float x = Clamp(tf, ref direction, clamping) * Count;
            int segment = Math.Min((int)x, _segments.Count - 1);
            localF = x - segment;
            return segment;
        }

        private int Sample(float tf, CurvyClamping clamping, out float t)
        {
            int segment = Locate(tf, clamping, out float f);
            float x = f * Samples;
            int j = Math.Min((int)x, Samples - 1);
            t = x - j;
            return segment * (Samples + 1) + j;
        }

        private Vector3 Evaluate(int segment, float f)
        {
            Vector3 p1 = Point(segment);
            Vector3 p2 = Point(segment + 1);
            switch (_interpolation)
            {
                case CurvyInterpolation.Linear:
                    return p1 + (p2 - p1) * f;
                case CurvyInterpolation.Bezier:
                    Vector3 c1 = p1 + Handle(segment, true);
                    Vector3 c2 = p2 + Handle(segment + 1, false);
                    float u = 1f - f;
                    return u * u * u * p1 + 3f * u * u * f * c1 + 3f * u * f * f * c2 + f * f * f * p2;
                default:
                    Vector3 p0 = Point(segment - 1);
                    Vector3 p3 = Point(segment + 2);
                    return 0.5f * (2f * p1 + (p2 - p0) * f + (2f * p0 - 5f * p1 + 4f * p2 - p3) * (f * f) + (3f * p1 - p0 - 3f * p2 + p3) * (f * f * f));
            }
        }

        private Vector3 Point(int index)
        {
            int n = _points.Count;
            return _points[_closed ? Mod(index, n) : Math.Clamp(index, 0, n - 1)].transform.localPosition;
        }

        private Vector3 Handle(int index, bool outgoing)
        {
            var point = _points[_closed ? Mod(index, _points.Count) : index];
            if (!point.AutoHandles)
            {
                return outgoing ? point.HandleOut : point.HandleIn;
            }
            Vector3 handle = (Point(index + 1) - Point(index - 1)) / 6f;
            return outgoing ? handle : -handle;
        }

        private static float Clamp(float tf, ref int direction, CurvyClamping clamping)
        {
            switch (clamping)
            {
                case CurvyClamping.Loop:
                    return Mathf.Repeat(tf, 1f);
                case CurvyClamping.PingPong:
                    int turns = Mathf.FloorToInt(tf);
                    tf -= turns;
                    if ((turns & 1) == 0)
                    {
                        return tf;
                    }
                    direction = -direction;
                    return 1f - tf;
                default:
                    return Mathf.Clamp01(tf);
            }
        }

        private static int Mod(int value, int n) => (value % n + n) % n;
    }
}
