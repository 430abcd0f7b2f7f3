/*
 * A singleton panel that points a tutorial hand at one of three screen spots. ShowHand activates
 * the panel and reparents the hand under the anchor the enum picks, and Hide deactivates the
 * panel. Awake hides the panel after running the base Awake.
 */
using UnityEngine;

class TutorialHandUI : SingletonBehaviour<TutorialHandUI>
{
    [SerializeField]
    private RectTransform _shopHandPosition;
    [SerializeField]
    private RectTransform _shopNoARHandPosition;
    [SerializeField]
    private RectTransform _raceHandPosition;
    [SerializeField]
    private GameObject _handGameObject;

    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
    }

    public enum HandPosition
    {
        Shop,
        ShopNoAR,
        Race
    }
    public void ShowHand(HandPosition handPosition)
    {
        gameObject.SetActive(true);
        RectTransform newParent;
        switch (handPosition)
        {
            case HandPosition.Shop:
                newParent = _shopHandPosition;
                break;
            case HandPosition.ShopNoAR:
                newParent = _shopNoARHandPosition;
                break;
            case HandPosition.Race:
                newParent = _raceHandPosition;
                break;
            default:
                // Any value outside the three named cases throws here, after the panel has already
                // been activated.
                throw new System.ArgumentOutOfRangeException(nameof(handPosition), handPosition, null);
        }
        // With worldPositionStays false the hand keeps its local offsets, so it lands at the same
        // spot relative to whichever anchor it now sits under.
        _handGameObject.GetComponent<RectTransform>().SetParent(newParent, false);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
