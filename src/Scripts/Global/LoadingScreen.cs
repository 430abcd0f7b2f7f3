/*
 * A singleton loading screen that, once shown, stays up for more than two seconds of unscaled time
 * before it can fade. Show picks between the game logo and a track image and records the time it
 * was shown. HideThen waits out that minimum, triggers the fade-out animation, disables the object
 * a second later and runs its callback.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

class LoadingScreen : SingletonBehaviour<LoadingScreen>
{
    [SerializeField]
    private Image _backgroundImage;
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private RawImage _gameLogoImage;

    private float _timeShown;

    const float MinimumTimeToShowFor = 2.0f;

    protected override void Awake()
    {
        base.Awake();
        _backgroundImage.gameObject.SetActive(false);
    }

    public void Show(RaceEventConfig raceEventConfig = null)
    {
        if(raceEventConfig == null)
        {
            _gameLogoImage.gameObject.SetActive(true);
            _backgroundImage.gameObject.SetActive(false);
        }
        else
        {
            _gameLogoImage.gameObject.SetActive(false);
            _backgroundImage.gameObject.SetActive(true);
            // With a race event config, the track's image replaces the logo.
            _backgroundImage.sprite = raceEventConfig.Track.LoadTrackImage();
        }
        gameObject.SetActive(true);
        _timeShown = Time.unscaledTime;
    }

    public void Hide()
    {
        HideThen(() => { });
    }

    private IEnumerator DisableAfterDelay()
    {
        yield return new WaitForSeconds(1.0f);
        gameObject.SetActive(false);
    }

    public void HideThen(System.Action onHidden)
    {
        // If the screen is not showing, the callback runs at once with no wait.
        if (!isActiveAndEnabled)
        {
            onHidden();
            return;
        }

        StartCoroutine(WaitThenHide(onHidden));
    }

    private IEnumerator WaitThenHide(System.Action action)
    {
        while(true)
        {
            // Unscaled time keeps the minimum independent of time scale. For example, if the
            // screen is shown at 10.0 and HideThen is called at 10.5, the loop waits until time
            // passes 12.0.
            float timeShownFor = Time.unscaledTime - _timeShown;
            if (timeShownFor > MinimumTimeToShowFor)
            {
                break;
            }

            yield return null;
        }

        if (isActiveAndEnabled)
        {
            _animator.SetTrigger("FadeOut");
            StartCoroutine(DisableAfterDelay());
        }
        // The callback does not wait for the fade and runs in the same frame the fade starts.
        action();
    }
}
