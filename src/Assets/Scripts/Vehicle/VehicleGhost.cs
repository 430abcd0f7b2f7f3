/*
 * Turns a Vehicle into a replay ghost. Awake moves it to the GhostVehicles layer, switches off its
 * AI and physics response and tints it. FixedUpdate then poses it from a loaded VehicleRecording
 * at the vehicle's own race time.
 */
using UnityEngine;
using Assets.Scripts;

class VehicleGhost : MonoBehaviour
{
    Vehicle _vehicle;
    VehicleRecording _recording;
    Transform _trackTransform;

    void Awake()
    {
        _vehicle = GetComponent<Vehicle>();
        
        GameObjectUtils.SetLayerRecursively(_vehicle.gameObject, LayerMask.NameToLayer("GhostVehicles"));

        var ai = GetComponent<VehicleAI>();
        ai.enabled = false;

        // Kinematic, so only the recording sets the pose, not forces or collisions.
        GetComponent<Rigidbody>().isKinematic = true;
        _vehicle.VehicleColourer.MakeGhostly(true);
    }

    public void LoadRecording(Transform trackTransform, VehicleRecording recording)
    {
        _trackTransform = trackTransform;
        _recording = recording;
    }
    
    protected void FixedUpdate()
    {
        if (_recording != null)
        {
            if (_vehicle.RaceState.RaceTime >= _recording.TotalRaceTime)
            {
                // Deactivating the object also stops any further FixedUpdate calls.
                gameObject.SetActive(false);
            }
            else
            {
                _recording.ApplyToVehicle(_trackTransform, _vehicle, _vehicle.RaceState.RaceTime);
            }
        }
    }
    
    public float GoalTime
    {
        // Needs LoadRecording with a non-empty recording first.
        get { return _recording.TotalRaceTime; }
    }
}
