// Stand-in for Cinemachine's camera base types (Cinemachine): the virtual camera base, whose state is updated each frame
// as the brain does it, its state and lens, and the AlmostZero vector extension.
using UnityEngine;

namespace Cinemachine
{
    public abstract class CinemachineVirtualCameraBase : MonoBehaviour
    {
        public abstract CameraState State { get; }
        public abstract Transform LookAt { get; set; }
        public abstract Transform Follow { get; set; }
        public abstract void UpdateCameraState(Vector3 worldUp, float deltaTime);

        void LateUpdate() => UpdateCameraState(Vector3.up, Time.deltaTime);
    }

    public struct CameraState
    {
        public Vector3 RawPosition;
        public Quaternion RawOrientation;
        public Vector3 ReferenceUp;
        public Vector3 ReferenceLookAt;
        public LensSettings Lens;

        public static CameraState Default => new CameraState { RawOrientation = Quaternion.identity, ReferenceUp = Vector3.up };
    }

    public struct LensSettings
    {
        public float FieldOfView;
        public float NearClipPlane;
        public float FarClipPlane;

        public static LensSettings FromCamera(Camera camera) =>
            new LensSettings { FieldOfView = camera.fieldOfView, NearClipPlane = camera.nearClipPlane, FarClipPlane = camera.farClipPlane };
    }

    public sealed class NoSaveDuringPlayAttribute : PropertyAttribute { }
}

namespace Cinemachine.Utility
{
    public static class UnityVectorExtensions
    {
        public static bool AlmostZero(this Vector3 v) => v.sqrMagnitude < 1e-8f;
    }
}
