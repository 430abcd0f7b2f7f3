/*
 * A permission explanation panel. Show stores a close callback and animates the panel in. A button
 * press animates it out, then after 0.5 seconds of scaled time deactivates the panel and runs the
 * callback.
 */
using System.Collections;
using UnityEngine;

class ARCorePermissionRequesterUI : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;

    private System.Action _onClose;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Show(System.Action onClose)
    {
        _onClose = onClose;
        gameObject.SetActive(true);
        _animator.SetBool("Visible", true);
    }

    public void ButtonPressed()
    {
        Hide();
    }

    private void Hide()
    {
        _animator.SetBool("Visible", false);
        StartCoroutine(ContinueAfterDelay());
    }

    private IEnumerator ContinueAfterDelay() 
    {
        // The delay lets the hide animation play before the object is switched off.
        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);

        _onClose();
    }
}
