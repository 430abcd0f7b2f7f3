/*
 * Captures a VehicleRecording of this object's Vehicle, one frame per physics step while the race
 * state is Racing, once StartRecording has supplied the track transform.
 */
using UnityEngine;

class VehicleRecorder : MonoBehaviour
{
    VehicleRecording _currentRecording;
    Vehicle _vehicle;
    Transform _trackTransform;

    public void StartRecording(Transform trackTransform)
    {
        _trackTransform = trackTransform;
        // Each call starts a fresh recording and drops any earlier frames.
        _currentRecording = new VehicleRecording();
        _vehicle = GetComponent<Vehicle>();
    }

    public void FixedUpdate()
    {
        if (SingletonBehaviour<RaceController>.Instance.State != RaceController.RaceState.Racing)
        {
            return;
        }

        if (_currentRecording != null)
        {
            _currentRecording.RecordFrame(_trackTransform, _vehicle);
        }
    }

    public void Save(string filename)
    {
        _currentRecording.Save(filename);
    }
}
