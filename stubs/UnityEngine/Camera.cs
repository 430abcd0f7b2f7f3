// Stand-in for Unity's Camera (UnityEngine): a pinhole projection from its transform (looking along +Z, Y up) with
// its vertical field of view and the Screen's size.
using System;

namespace UnityEngine
{
    public partial class Camera : Behaviour
    {
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        public float aspect => (float)Screen.width / Screen.height;

        float TanHalfFov => MathF.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);

        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            var p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            return new Vector3(0.5f + 0.5f * p.x / (p.z * TanHalfFov * aspect), 0.5f + 0.5f * p.y / (p.z * TanHalfFov), p.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var v = WorldToViewportPoint(position);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            var local = new Vector3((position.x / Screen.width * 2f - 1f) * TanHalfFov * aspect, (position.y / Screen.height * 2f - 1f) * TanHalfFov, 1f);
            var direction = transform.rotation * local;
            return new Ray(transform.position + direction * nearClipPlane, direction);
        }
    }
}
