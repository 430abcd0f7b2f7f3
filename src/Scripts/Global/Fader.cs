/*
 * A singleton full-screen fade that uses DOTween to tween one image's alpha, each fade lasting 0.3
 * seconds. FadeIn goes to opaque and leaves the fader active. FadeOut goes to transparent,
 * deactivates the fader and then calls back. FadeInThenOut does both and runs its action while the
 * screen is fully covered.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

class Fader : SingletonBehaviour<Fader>
{
    [SerializeField]
    private Image _faderImage;

    public void FadeIn(System.Action onComplete = null)
    {
        gameObject.SetActive(true);
        _faderImage.DOFade(1.0f, 0.3f).onComplete += () =>
        {
            if (onComplete != null)
            {
                onComplete.Invoke();
            }
        };
    }

    public void FadeInThenOut(System.Action midFadeAction)
    {
        gameObject.SetActive(true);
        _faderImage.DOFade(1.0f, 0.3f).onComplete += () =>
        {
            // This runs at full opacity. A null action throws here, and the fade back out never
            // starts.
            midFadeAction();
            _faderImage.DOFade(0.0f, 0.3f).onComplete += () =>
            {
                gameObject.SetActive(false);
            };
        };
    }

    public void FadeOut(System.Action onComplete = null)
    {
        gameObject.SetActive(true);
        _faderImage.DOFade(0.0f, 0.3f).onComplete += () =>
        {
            gameObject.SetActive(false);
            if (onComplete != null)
            {
                onComplete.Invoke();
            }
        };
    }
}
