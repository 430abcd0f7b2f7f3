/*
 * Full-screen background that stays hidden until Show loads the current event's track image from
 * the race controller and activates it.
 */
using UnityEngine;
using UnityEngine.UI;

internal class TrackBackgroundUI : SingletonBehaviour<TrackBackgroundUI>
{
    [SerializeField]
    private Image _backgroundImage;

    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
    }

    public void Show()
    {
        _backgroundImage.sprite = SingletonBehaviour<RaceController>.Instance.CurrentEventConfig.Track.LoadTrackImage();
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
