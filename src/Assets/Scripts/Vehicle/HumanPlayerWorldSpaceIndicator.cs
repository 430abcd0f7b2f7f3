/*
 * Scales and turns a marker over the player's vehicle each frame. Outside the Racing and
 * WaitingToStart states it hides the marker with zero scale; otherwise it sizes it by camera
 * distance and blends between two camera-based rotations. A RaceController instance must already
 * exist when Awake runs.
 */
using UnityEngine;

class HumanPlayerWorldSpaceIndicator : MonoBehaviour
{
    [SerializeField] AnimationCurve _distanceToScaleCurve = AnimationCurve.Linear(5,0.5f,100,1);
    [SerializeField] float _verticalness = .5f;

    Transform _cameraTransform;
    RaceController _raceController;

    void Awake()
    {
        _cameraTransform = SingletonBehaviour<RaceController>.Instance.Camera.transform;
        _raceController = SingletonBehaviour<RaceController>.Instance;
    }

    void Update()
    {
        var raceState = _raceController.State;
        if (raceState != RaceController.RaceState.Racing &&
            raceState != RaceController.RaceState.WaitingToStart)
        {
            transform.localScale = new Vector3(0, 0, 0);
            return;
        }

        float distance = Vector3.Distance(_cameraTransform.position, transform.position);
        // With the default curve, 5 units gives 0.5, 100 units gives 1 and 52.5 units gives 0.75.
        var newScale = _distanceToScaleCurve.Evaluate(distance);
        transform.localScale = new Vector3(newScale, newScale, newScale);

        var directUpwardsRotation = Quaternion.LookRotation(_cameraTransform.up, _cameraTransform.forward);
        var alwaysFacingCameraRotation = Quaternion.LookRotation(Vector3.up, _cameraTransform.forward);

        // At 0 the marker's forward axis follows the camera's up; at 1 it points along world up.
        // Both rotations use the camera's forward as the up hint.
        transform.rotation = Quaternion.Lerp(directUpwardsRotation, alwaysFacingCameraRotation, _verticalness);
    }
}
