// Stand-in for Unity's Rigidbody (UnityEngine): each fixed step its velocity moves the transform unless it is
// kinematic; forces change the velocity by force / mass over the step. Nothing spins it (angularVelocity is kept only).
using System;

namespace UnityEngine
{
    public partial class Rigidbody : Component
    {
        public float mass = 1f;
        public bool isKinematic;
        [NonSerialized] public Vector3 velocity;
        [NonSerialized] public Vector3 angularVelocity;
        [NonSerialized] Vector3 _force;

        static Rigidbody()
        {
            Engine.OnFixedUpdate += Physics.Simulate;
        }

        public void AddForceAtPosition(Vector3 force, Vector3 position) => _force += force;
        public void MovePosition(Vector3 position) => transform.position = position;
        public void MoveRotation(Quaternion rotation) => transform.rotation = rotation;
        public void ResetInertiaTensor() { }

        internal void Step(float deltaTime)
        {
            if (!isKinematic)
            {
                velocity += _force / mass * deltaTime;
                transform.position += velocity * deltaTime;
            }
            _force = Vector3.zero;
        }
    }
}
