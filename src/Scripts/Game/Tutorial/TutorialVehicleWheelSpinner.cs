/*
 * Spins every assigned wheel each frame about its local x axis at _wheelSpeed degrees per second.
 */
using UnityEngine;

class TutorialVehicleWheelSpinner : MonoBehaviour
{
    [SerializeField]
    private Transform[] _wheels;
    [SerializeField]
    private float _wheelSpeed;

    private void Update()
    {
        foreach(var wheel in _wheels)
        { 
            wheel.Rotate(Vector3.right, _wheelSpeed * Time.deltaTime);
        }
    }
}
