/*
 * Tracks one vehicle's race progress along the track spline. Update receives the vehicle's spline
 * position and advances Progression in whole-lap units, detecting lap completions and the finish.
 * FixedUpdate accumulates race time. Progression grows only when the vehicle moves forward past
 * the furthest point already counted, so reversing adds nothing.
 */
using UnityEngine;
using Utils;
using FluffyUnderware.Curvy;

public class VehicleRaceState
{
    /// <summary>
    /// Furthest spline position counted so far; forward movement is measured from here.
    /// </summary>
    private float _currentMaxTf;
    private float _lapStartTime;
    private float _numberOfLaps;

    public VehicleRaceState(int numberOfLaps)
    {
        _numberOfLaps = numberOfLaps;
    }

    public float Progression { get; private set; }
    public float LapProgression { get { return Progression - Mathf.FloorToInt(Progression); } }
    public float NormalizedProgression { get { return Mathf.Clamp01(Progression / _numberOfLaps); } }
    public bool HasCrossedStartLine { get; private set; }
    /// <summary>
    /// Example: Progression 1.3 gives CurrentLap 2 and LapProgression 0.3.
    /// </summary>
    public int CurrentLap { get { return Mathf.FloorToInt(Progression) + 1; } }
    public float RaceTime { get; private set; }
    public float LapTime { get { return HasCrossedStartLine ? Time.time - _lapStartTime : 0; } }
    public float BestLapTime { get; private set; }
    public bool HasFinished { get; private set; }
    
    public void Update(float currentSplineTf)
    {
        if ( HasFinished )
        {
            return;
        }

        CurvySpline spline = SingletonBehaviour<TrackController>.Instance.Spline;
        if ( spline == null )
        {
            return;
        }

        // Only interpolate if we have already crossed the start line
        if ( HasCrossedStartLine )
        {
            int prevLap = CurrentLap;

            float forwardDistToTf = SplineUtils.ShortestDistanceBetween(_currentMaxTf, currentSplineTf);
            // Only forward steps under half a lap count. Example: Progression 0.95 plus a step of
            // 0.1 becomes 1.05, CurrentLap goes from 1 to 2, and lap 1 is completed below.
            if ( forwardDistToTf > 0 && forwardDistToTf < 0.5f )
            {
                Progression += forwardDistToTf;
                _currentMaxTf = currentSplineTf;
            }
            else if ( forwardDistToTf > -0.5f )
            {
                // Behind the furthest point reached (reversing): no progress until the vehicle passes it again
            }
            else if ( Mathf.Abs(forwardDistToTf) > spline.DistanceToTF(30 /*Easy upper bound distance for checking warping*/) )
            {
                Debug.LogError("Vehicle appears to have warped " + forwardDistToTf + " old: " + _currentMaxTf + " new " + currentSplineTf);
            }
        
            if ( CurrentLap > prevLap )
            {
                HandleLapComplete(prevLap);
            }
        }
        else if ( currentSplineTf > SingletonBehaviour<TrackController>.Instance.StartLineTf )
        {
            HasCrossedStartLine = true;
            _lapStartTime = Time.time;
            _currentMaxTf = SingletonBehaviour<TrackController>.Instance.StartLineTf;
        }
    }

    private void HandleLapComplete(int lapIndex)
    {
        // The first lap always sets BestLapTime, because its initial 0 would otherwise beat every
        // later lap.
        if ( lapIndex == 1 || LapTime < BestLapTime )
        {
            BestLapTime = LapTime;
        }
        _lapStartTime = Time.time;

        // The finish test uses RaceController's NumberOfLaps; the constructor's count feeds only
        // NormalizedProgression.
        if ( lapIndex == SingletonBehaviour<RaceController>.Instance.NumberOfLaps )
        {
            HasFinished = true;
        }
    }

    public void FixedUpdate()
    {
        if ( HasFinished )
        {
            return;
        }

        // RaceTime counts from construction, not from the start line, and stops growing once the
        // race is finished.
        RaceTime += Time.deltaTime;
    }
}
