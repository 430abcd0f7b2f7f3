/*
 * Exposes a clip and a record flag to the inspector and holds private recording state, but its
 * four methods have empty bodies, so calling them does nothing.
 */
using UnityEngine;

class TutorialVehicleCapture : MonoBehaviour
{
    public AnimationClip clip = null;
    public bool record = false;
    private string _name;
    private bool _hasRecorded = false;
    private int _vehicleCount = 0;

    public void AddVehicle(Vehicle vehicle)
    {
    }

    private void LateUpdate()
    {
    }

    private void OnDestroy()
    {
    }

    public void Setup(GameObject vehicleRoot)
    {
    }
}
