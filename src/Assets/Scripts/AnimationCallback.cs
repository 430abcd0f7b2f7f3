/*
 * Holds one pending Action and runs it at most once per registration when ActivateCallback is
 * called, either at once or after a one-frame coroutine delay. A later SetAnimationCallback
 * replaces any callback not yet fired.
 */
using System;
using System.Collections;
using UnityEngine;

public class AnimationCallback : MonoBehaviour
{
    private Action _callback;
    private bool _delayOneFrame;

    //----------------------------------------------------------------

    public void SetAnimationCallback(Action callback, bool delayOneFrame = true)
    {
        _callback = callback;
        _delayOneFrame = delayOneFrame;
    }

    public void ActivateCallback()
    {
        if (_callback != null)
        {
            Action callback = _callback;
            // Cleared before running, so a repeat activation does nothing, and a callback that
            // registers a new one keeps it.
            _callback = null;

            if (_delayOneFrame)
            {
                StartCoroutine(CallAfterDelay(callback));
            }
            else
            {
                callback();
            }
        }
    }

    //----------------------------------------------------------------

    private IEnumerator CallAfterDelay(Action callback)
    {
        yield return null;
        callback();
    }

    public void DestroyObject()
    {
        Destroy(this.gameObject);
    }
}
