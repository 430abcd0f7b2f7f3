/*
 * Drives the garage shop screen. Show stores the caller's callbacks, fills the vehicle list and
 * activates the screen. After that, list selections and buy and scan presses are routed back to
 * those callbacks. ShowVehicle updates the list highlight, the priced buy label and the stats
 * panel for one vehicle. A full-screen image acts as a fader, and an animator bool toggles the
 * vehicle panels.
 */
using System;
using DG.Tweening;
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

internal class ShopUI : MonoBehaviour
{
    [SerializeField]
    private GarageVehicleListUI _garageVehicleListUI;

    [Header("Localization Strings")]
    [SerializeField]
    private LocalizedString _buyButtonString;
    
    [SerializeField]
    private TextMeshProUGUI _buyButtonText;

    [SerializeField]
    private Button _buyButton;

    [SerializeField]
    private Image _faderImage;

    [SerializeField]
    private VehicleStatsUI _vehicleStatsUI;
    
    [SerializeField]
    private Animator _animator;

    [SerializeField]
    private GarageInteractionHandler _garageInteractionHandler;

    private Action<VehicleConfig> _onVehicleSelected;
    private Action _onBuyButtonPressed;
    private Action _onScanButtonPressed;

    private void Awake()
    {
        // Starts hidden, so the screen only appears once Show activates it.
        gameObject.SetActive(false);
    }

    private void OnVehicleSelected(VehicleConfig vehicleConfig)
    {
        _onVehicleSelected(vehicleConfig);
    }

    public void Show(VehicleConfig[] vehicles, Action<VehicleConfig> onVehicleSelected, 
        Camera camera, Action onBuyButtonPressed, Action onScanButtonPressed)
    {
        _onVehicleSelected = onVehicleSelected;
        _onBuyButtonPressed = onBuyButtonPressed;
        _onScanButtonPressed = onScanButtonPressed;

        // The list gets this wrapper rather than the callback itself, so it reaches whichever
        // callback the latest Show stored.
        _garageVehicleListUI.Setup(vehicles, OnVehicleSelected);
        gameObject.SetActive(true);

        _garageInteractionHandler.Setup(camera);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    public void ShowVehicle(VehicleConfig vehicleConfig)
    {
        _garageVehicleListUI.SelectVehicleConfig(vehicleConfig);
       
        // The cost is grouped with the current culture's separators (12500 becomes 12,500) before
        // being passed into the localized label.
        _buyButtonText.text = _buyButtonString.ToString(string.Format("{0:n0}", vehicleConfig.CurrencyCost));
        
        _vehicleStatsUI.Setup(vehicleConfig);
    }

    public void FadeInstantly(Color color)
    {
        _faderImage.color = color;
    }

    public void StartFade(Color color, Action onComplete)
    {
        // Tweens the fader colour over half a second; onComplete runs when the tween finishes.
        Tweener fader = _faderImage.DOColor(color, 0.5f);
        fader.onComplete = () =>
        {
            onComplete();
        };
    }

    public void SetVehicleUIEnabledState(bool enabled)
    {
        _animator.SetBool("VehicleUIVisible", enabled);
    }

    public void BuyButtonPressed()
    {
        _onBuyButtonPressed();
    }

    public void ScanButtonPressed()
    {
        _onScanButtonPressed();
    }
}
