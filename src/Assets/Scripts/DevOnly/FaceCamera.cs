/*
 * Turns this object each frame so it faces the same way as the race camera, with a fixed Euler
 * offset applied on top.
 */
using UnityEngine;

class FaceCamera : MonoBehaviour
{
    public Vector3 _BaseRotation;

    private Quaternion _baseRotationQuaternion;
    
    //----------------------------------------------------------------

    private Camera _camera;

    //----------------------------------------------------------------

    private void Awake()
    {
        // The camera is read once here.
        _camera = RaceController.Instance.Camera;
        _baseRotationQuaternion = Quaternion.Euler(_BaseRotation);
    }

    public void LateUpdate()
    {
        var normal = (_baseRotationQuaternion * transform.parent.rotation) * Vector3.up;
        // The offset is multiplied on the right, so it is applied in the camera-aligned local
        // frame.
        transform.rotation = Quaternion.LookRotation(_camera.transform.rotation * Vector3.forward, _camera.transform.rotation * Vector3.up) * _baseRotationQuaternion;
    }
}
