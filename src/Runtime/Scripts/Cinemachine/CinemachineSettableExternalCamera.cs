using UnityEngine;
using Cinemachine.Utility;

namespace Cinemachine
{
    /// <summary>
    /// This is a very simple virtual camera that can assume the state of a real camera.
    /// </summary>
    public class CinemachineSettableExternalCamera : CinemachineVirtualCameraBase
    {
        /// <summary>
        /// The object that the camera is looking at.
        /// Setting this will improve the quality of the blends to and from this camera
        /// </summary>
        [Tooltip("The object that the camera is looking at.  Setting this will improve the quality of the blends to and from this camera")]
        [NoSaveDuringPlay]
        public Transform m_LookAt = null;

        private Camera m_Camera = null;
        CameraState m_State = CameraState.Default;

        /// <summary>The current state of the camera.  This will be based on the target camera's transform</summary>
        public override CameraState State { get { return m_State; } }

        /// <summary>The object that the camera is looking at</summary>
        public override Transform LookAt { get { return m_LookAt; } set { m_LookAt = value; } }

        /// <summary>This attribute is ignored for this camera type</summary>
        public override Transform Follow { get; set; }

        public Camera TargetCamera
        {
            get { return m_Camera; }
            set { m_Camera = value; }
        }

        /// <summary>
        /// Pulls the state verbatim from the target camera's transform and lens.
        /// Does nothing if no target camera is set.
        /// </summary>
        /// <param name="worldUp">Default world up, not used by this camera</param>
        /// <param name="deltaTime">Effective deltaTime, or 0 if undefined</param>
        public override void UpdateCameraState(Vector3 worldUp, float deltaTime)
        {
            if (m_Camera == null)
                return;

            m_State = CameraState.Default;
            m_State.RawPosition = TargetCamera.transform.position;

            m_State.RawOrientation = TargetCamera.transform.rotation;
            m_State.ReferenceUp = m_State.RawOrientation * Vector3.up;

            if (m_Camera != null)
                m_State.Lens = LensSettings.FromCamera(m_Camera);

            if (m_LookAt != null)
            {
                // Make an imaginary target point
                m_State.ReferenceLookAt = m_LookAt.transform.position;
                var forward = m_State.ReferenceLookAt - State.RawPosition;
                if (!forward.AlmostZero())
                {
                    m_State.ReferenceLookAt = m_State.RawPosition
                        + Vector3.Project(forward, State.RawOrientation * Vector3.forward);
                }
            }
        }
    }
}
