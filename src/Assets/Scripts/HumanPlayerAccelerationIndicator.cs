/*
 * Each frame sets particle emission from the parent Vehicle: a human player who is accelerating
 * gets a speed-based rate through a curve, and anyone else gets zero.
 */
using UnityEngine;

class HumanPlayerAccelerationIndicator : MonoBehaviour
{
    [SerializeField]
    private ParticleSystem _particles;
    private Vehicle _vehicle;

    [SerializeField]
    private AnimationCurve _emissionRateToSpeedCurve = AnimationCurve.Linear(0.25f, 0, 1, 1);

    //----------------------------------------------------------------

    private void Awake()
    {
        _vehicle = this.GetComponentInParent<Vehicle>();
    }

    private void Update()
    {
        var emissionModule = _particles.emission;

        if (_vehicle.IsHumanPlayer && _vehicle.IsAccelerating)
        {
            // For example, speed 30 of max 60 gives 0.5, which the default curve from (0.25, 0) to
            // (1, 1) maps to about 0.33.
            var speedNormalized = _vehicle.Speed / _vehicle.MaxSpeed;
            emissionModule.rateOverTimeMultiplier = _emissionRateToSpeedCurve.Evaluate(speedNormalized);
        }
        else
        {
            emissionModule.rateOverTimeMultiplier = 0;
        }
    }
}
