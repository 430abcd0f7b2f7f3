/*
 * A singleton profile panel that starts inactive. Setup binds its currency and race points
 * elements to their managers, and the panel shows or hides through the Animator's Showing flag.
 */
using TMPro;
using UnityEngine;

internal class ProfileUI : SingletonBehaviour<ProfileUI>
{
    [SerializeField]
    private Animator _anim;

    [SerializeField]
    private ProfileUIElement _currencyUIElement;
    [SerializeField]
    private ProfileUIElement _racePointsUIElement;

    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
    }

    public ProfileUIElement CurrencyUIElement => _currencyUIElement;
    public ProfileUIElement RacePointsUIElement => _racePointsUIElement;

    public void Setup()
    {
        _currencyUIElement.Setup(CurrencyManager.Instance);
        _racePointsUIElement.Setup(RaceResultsManager.Instance);
    }

    public bool IsShowing => _anim.GetBool("Showing");

    public void Show()
    {
        // The object must be activated first because Awake switched it off; Hide only clears the
        // flag and leaves the object active.
        gameObject.SetActive(true);
        _anim.SetBool("Showing", true);
    }

    public void Hide()
    {
        _anim.SetBool("Showing", false);
    }
}
