/*
 * Sets the Animator's Visible flag to the configured value the first time a human player's vehicle
 * enters this trigger, and ignores every later entry.
 */
using UnityEngine;

class TutorialTextDisabler : MonoBehaviour
{
    [SerializeField]
    private Animator _text;
    [SerializeField]
    private bool _show;

    private bool _alreadyTriggered;

    private void OnTriggerEnter(Collider other)
    {
        if(_alreadyTriggered)
            return;
        Vehicle vehicle = other.GetComponentInParent<Vehicle>();
        if (vehicle != null && vehicle.IsHumanPlayer)
        {
            _text.SetBool("Visible", _show);
            _alreadyTriggered = true;
        }
    }
}
