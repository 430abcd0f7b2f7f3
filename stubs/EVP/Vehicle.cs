// Stand-in for Edy's Vehicle Physics (EVP): VehicleController drives its Rigidbody as a simple car (bicycle model, no
// sideways slip); VehicleAudio only marks the object that holds the vehicle's audio sources.
using System;
using UnityEngine;

namespace EVP
{
    public class VehicleController : Behaviour
    {
        const float Wheelbase = 2.5f;
        const float SecondsToMaxSpeed = 3f;

        public float maxSpeedForward = 27.78f;
        public float maxSteerAngle = 35f;
        public float tireFriction = 1f;
        public float throttleInput;
        public float steerInput;
        public float brakeInput;

        void FixedUpdate()
        {
            var body = GetComponent<Rigidbody>();
            if (body == null || body.isKinematic) return;
            float rate = maxSpeedForward / SecondsToMaxSpeed * Time.deltaTime;
            float speed = Vector3.Dot(body.velocity, Heading()) + (throttleInput - 2f * brakeInput) * rate;
            if (throttleInput <= 0f && brakeInput <= 0f) speed -= 0.1f * rate;
            speed = Mathf.Clamp(speed, 0f, maxSpeedForward);
            float yaw = speed * MathF.Tan(steerInput * maxSteerAngle * Mathf.Deg2Rad) / Wheelbase * Time.deltaTime * Mathf.Rad2Deg;
            body.MoveRotation(Quaternion.AngleAxis(yaw, Vector3.up) * transform.rotation);
            body.velocity = Heading() * speed;
        }

        Vector3 Heading()
        {
            var forward = transform.forward;
            forward.y = 0f;
            return forward.normalized;
        }
    }

    public class VehicleAudio : Behaviour { }
}
