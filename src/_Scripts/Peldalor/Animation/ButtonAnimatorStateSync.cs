/*
 * Mirrors the sibling Button's interactable flag into the Animator's "Enabled" bool, and sets it
 * only on frames where the flag changes.
 */
using UnityEngine;
using UnityEngine.UI;

internal class ButtonAnimatorStateSync : MonoBehaviour {
    
    private Animator _animator;
    private Button _button;

    /// <summary>
    /// Starts as true, so nothing is sent while the button stays interactable; a button that starts
    /// disabled is synced on the first Update.
    /// </summary>
    private bool _interactable = true;

    private void Awake () {
        _animator = GetComponent<Animator>();
        _button = GetComponent<Button>();
    }

    private void Update () {
        if (_button.interactable != _interactable) {
            _animator.SetBool("Enabled", _button.interactable);
            _interactable = _button.interactable;
        }
    }
}
