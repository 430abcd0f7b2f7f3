/*
 * Runs the garage stage of the intro tutorial as a chain of callbacks. Play starts the timeline,
 * and two seconds later a congratulations message leads to a reward message. Collecting the reward
 * credits currency, locks every garage button except Shop and points a hand at it. Shop then waits
 * for a vehicle purchase, and the last message ends the tutorial. Each event handler removes
 * itself after its first call, which fixes the order of the steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.UI;
using Utils;

class GarageTutorial : MonoBehaviour
{
    [SerializeField]
    private PlayableDirector _playableDirector = null;

    [SerializeField, Header("Localisation Strings")]
    private LocalizedString _congratulationsString = null;

    [SerializeField]
    private LocalizedString _continueButtonString = null;
    [SerializeField]
    private LocalizedString _rewardString = null;
    [SerializeField]
    private LocalizedString _rewardCollectButtonText = null;
    [SerializeField]
    private LocalizedString _vehicleBoughtString = null;

    /// <summary>
    /// Hides the object at once, so nothing shows until Play activates it again.
    /// </summary>
    private void Awake()
    {
        AnalyticsSystem.SendEvent("tutorial_garage_loaded");
        gameObject.SetActive(false);
    }

    public void Play()
    {
        SingletonBehaviour<Vignette>.Instance.FadeIn(0.0f);
        gameObject.SetActive(true);
        _playableDirector.Play();
        // The object must be active before the coroutine starts, because Unity cannot start
        // coroutines on an inactive GameObject.
        StartCoroutine(ShowGarageUI());
    }

    IEnumerator ShowGarageUI()
    {
        yield return new WaitForSeconds(2);

        SingletonBehaviour<InGameTutorialUI>.Instance.Show(_congratulationsString.ToString(), _continueButtonString.ToString(), ShowRewardMessage);
    }

    private void ShowRewardMessage()
    {
        // The reward is formatted with n0, which adds group separators and drops decimals, so 5000
        // becomes "5,000" under an English culture. That text is then passed into the reward
        // string.
        StartCoroutine(ShowTutorialMessageAfterDelay(_rewardString.ToString(string.Format("{0:n0}", Utils.ScriptableObjectSingleton<TutorialConfig>.Instance.InitialCurrencyReward)), _rewardCollectButtonText, CollectRewardAndShowGaragePrompt));
        SingletonBehaviour<ProfileUI>.Instance.Show();
    }

    /// <summary>
    /// Waits delay seconds (0.3 by default) before showing the message, so consecutive tutorial
    /// messages are spaced apart.
    /// </summary>
    private IEnumerator ShowTutorialMessageAfterDelay(string message, LocalizedString buttonText, Action callback, float delay = 0.3f)
    {
        yield return new WaitForSeconds(delay);

        SingletonBehaviour<InGameTutorialUI>.Instance.Show(message, buttonText, callback);
    }

    private void CollectRewardAndShowGaragePrompt()
    {
        // The currency is credited only in the doober animation's callback, and the animation
        // starts at the tutorial button's world position.
        SingletonBehaviour<ProfileUI>.Instance.CurrencyUIElement.ShowDoobers(SingletonBehaviour<InGameTutorialUI>.Instance.ButtonWorldPosition, () =>
        {
            SingletonBehaviour<CurrencyManager>.Instance.AddUnsavedCurrency(Utils.ScriptableObjectSingleton<TutorialConfig>.Instance.InitialCurrencyReward);
        });

        if (SingletonBehaviour<GarageUI>.Instance.IsArModeButtonVisible)
        {
            SingletonBehaviour<TutorialHandUI>.Instance.ShowHand(TutorialHandUI.HandPosition.Shop);    
        }
        else
        {
            SingletonBehaviour<TutorialHandUI>.Instance.ShowHand(TutorialHandUI.HandPosition.ShopNoAR);
        }
        

        // The handler is subscribed before the garage is shown. Disabling every other button
        // leaves Shop as the only way forward.
        SingletonBehaviour<GarageUI>.Instance.OnShopButtonPressed += ShopButtonPressed;
        SingletonBehaviour<GarageUI>.Instance.Show();
        SingletonBehaviour<GarageUI>.Instance.SetInteractiveStateOnAllButtonsExcept(GarageUI.Buttons.Shop, false);
    }

    private void ShopButtonPressed()
    {
        // Unsubscribes first, so only one press is handled.
        SingletonBehaviour<GarageUI>.Instance.OnShopButtonPressed -= ShopButtonPressed;
        SingletonBehaviour<TutorialHandUI>.Instance.Hide();
        _playableDirector.gameObject.SetActive(false);

        // Any added vehicle advances the tutorial; the config argument is not used.
        SingletonBehaviour<VehicleManager>.Instance.OnVehicleAdded += VehicleAdded;
    }

    private void VehicleAdded(VehicleConfig obj)
    {
        StartCoroutine(ShowTutorialMessageAfterDelay(_vehicleBoughtString.ToString(), null, TutorialComplete, 1.0f));
        SingletonBehaviour<VehicleManager>.Instance.OnVehicleAdded -= VehicleAdded;
    }

    private void TutorialComplete()
    {
        SingletonBehaviour<Vignette>.Instance.FadeOut();
        SingletonBehaviour<GarageController>.Instance.Show();
        StartCoroutine(ShowHandAfterEndOfTutorial());
        // The flag clears immediately, but the object is destroyed only after the half-second hand
        // delay.
        SingletonBehaviour<GameController>.Instance.InIntroTutorial = false;
    }

    private IEnumerator ShowHandAfterEndOfTutorial()
    {
        yield return new WaitForSeconds(0.5f);
        SingletonBehaviour<TutorialHandUI>.Instance.ShowHand(TutorialHandUI.HandPosition.Race);
        Destroy(gameObject);
    }
}
