/*
 * A singleton overlay that fades a CanvasGroup in and out with DOTween. It starts hidden and is
 * activated before each fade in. It is deactivated when a fade out finishes. FadeInThenOut covers
 * the screen, runs an action at full opacity, then uncovers it.
 */
using System;
using UnityEngine;
using DG.Tweening;

class Vignette : SingletonBehaviour<Vignette>
{
    [SerializeField]
    private CanvasGroup _canvasGroup;

    //----------------------------------------------------------------

    protected override void Awake()
    {
        base.Awake();

        // base.Awake has already registered the instance, so Instance works while the object is
        // hidden.
        gameObject.SetActive(false);
    }

    //----------------------------------------------------------------

    public void FadeIn(float time = 0.3f, Action onComplete = null)
    {
        gameObject.SetActive(true);
        // This stops any fade still running on the group, so a pending fade out cannot finish and
        // hide the object after this call.
        _canvasGroup.DOKill();

        _canvasGroup.DOFade(1, time).onComplete += () => 
        {
            if (onComplete != null)
            {
                onComplete();
            }
        };
    }

    public void FadeInThenOut(Action midFadeAction)
    {
        gameObject.SetActive(true);
        _canvasGroup.DOKill();

        _canvasGroup.DOFade(1, 0.3f).onComplete += () => 
        {
            // This runs while alpha is 1, before the fade back to 0 starts.
            midFadeAction();
            _canvasGroup.DOFade(0, 0.3f).onComplete += () => 
            {
                gameObject.SetActive(false);
            };
        };
    }

    public void FadeOut(Action onComplete = null)
    {
        _canvasGroup.DOFade(0, 0.3f).onComplete += () => 
        {
            gameObject.SetActive(false);

            if (onComplete != null)
            {
                onComplete();
            }
        };
    }
}
