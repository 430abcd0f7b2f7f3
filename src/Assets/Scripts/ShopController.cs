/*
 * Runs the vehicle shop: it places every vehicle the player does not own on a spawn point, lets
 * the player browse them with an orbit camera, and hands a bought or scanned vehicle to
 * VehicleManager before returning to the garage. Setup must run before Show, because Show and the
 * purchase path look up spawn points in the dictionary LoadVehicles fills. Camera events drive
 * browsing: deactivation clears the current vehicle and locks the vehicle UI, and activation sets
 * it again. Show stores the callback that Hide invokes, so Hide depends on Show having run.
 */
using System.Linq;
using System.Collections.Generic;
using UnityEngine;
using Utils;
using I2.Loc;

internal class ShopController : MonoBehaviour
{
    [SerializeField]
    private ShopUI _shopUI;

    [SerializeField]
    private VehicleOrbitCamera _vehicleOrbitCamera;

    [SerializeField]
    private GarageVehicleSpawnPoint[] _spawnPoints;

    private VehicleConfig[] _vehicles;
    /// <summary>
    /// One entry per unowned vehicle, filled by LoadVehicles; used to focus the camera and to
    /// unload a vehicle once it is acquired.
    /// </summary>
    private Dictionary<VehicleConfig, GarageVehicleSpawnPoint> _vehicleToVehicleSpawnPointLookup = new Dictionary<VehicleConfig, GarageVehicleSpawnPoint>();
    /// <summary>
    /// Null while the camera moves between vehicles; set only by TransitionEnd and read by the buy
    /// and scan handlers.
    /// </summary>
    private VehicleConfig _currentVehicle;
    private System.Action _onHide;
    private bool _isTransitioning;

    private void Awake()
    {
        gameObject.SetActive(false);

        // Spawn points get 1-based indices: the first in the array is set up with 1.
        int spawnpointIndex = 0;
        foreach ( GarageVehicleSpawnPoint spawnPoint in _spawnPoints )
        {
            spawnpointIndex++;
            spawnPoint.Setup(_vehicleOrbitCamera, spawnpointIndex, "shop");
        }

        _vehicleOrbitCamera.OnVehicleActivated += TransitionEnd;
        _vehicleOrbitCamera.OnVehicleDeactivated += TransitionStart;
        _vehicleOrbitCamera.EnableInput = true;
    }

    public void Setup()
    {
        LoadVehicles();
    }

    public void Show(System.Action onHide)
    {
        AnalyticsSystem.SendEvent("shop_opened");

        // Recomputed on each Show from the same ConfigList order that LoadVehicles uses.
        _vehicles = Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.ConfigList.Where(config => !SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(config)).ToArray();
        gameObject.SetActive(true);
        _shopUI.Show(_vehicles, (VehicleConfig vehicleConfig) =>
        {
            FocusOnVehicle(vehicleConfig);
        }, _vehicleOrbitCamera.Camera, BuyButtonPressed, ScanButtonPressed);

        _onHide = onHide;

        if ( !SingletonBehaviour<GameController>.Instance.InIntroTutorial )
        {
            // The back action is pushed only outside the intro tutorial, and the purchase paths
            // pop it under the same condition, keeping push and pop paired.
            BackButtonUI.Instance.PushBackButtonAction("ShopController", BackButton, BackButtonUI.SpriteType.Back, true);
        }
        
        // Expects at least one unowned vehicle, since the list is indexed at 0.
        FocusOnVehicle(_vehicles[0]);

        _isTransitioning = false;
    }

    private void ScanButtonPressed()
    {
        SingletonBehaviour<BarcodeScannerUI>.Instance.Show((VehicleConfig vehicleConfig) => 
        {
            if ( !SingletonBehaviour<GameController>.Instance.InIntroTutorial )
            {
                BackButtonUI.Instance.PopBackButtonAction(BackButton);
            }
            AddVehicleAndReturnToGarage(vehicleConfig, VehicleManager.PurchaseMethod.Scanned);
        });

        AnalyticsSystem.SendEvent("barcode_screen_opened", 
            new KeyValuePair<string, object>("vehicle", _currentVehicle.AssetName),
            new KeyValuePair<string, object>("scan_type", "scan"));
    }

    private void BuyButtonPressed()
    {
        // If they cant afford, display error
        if ( SingletonBehaviour<CurrencyManager>.Instance.Value < _currentVehicle.CurrencyCost )
        {
            SingletonBehaviour<MessageBoxUI>.Instance.Show("Cannot Afford Vehicle");
        }
        else
        {
            // The orbit camera stays disabled while the confirmation box is open and is re-enabled
            // on both confirm and cancel.
            _vehicleOrbitCamera.enabled = false;

            // Otherwise ask if they want to buy them
            SingletonBehaviour<MessageBoxUI>.Instance.Show("Buy Vehicle", () =>
            {
                // The affordability check ran when the button was pressed; this removal happens at
                // confirmation.
                SingletonBehaviour<CurrencyManager>.Instance.RemoveCurrency(_currentVehicle.CurrencyCost);

                if ( !SingletonBehaviour<GameController>.Instance.InIntroTutorial )
                {
                    BackButtonUI.Instance.PopBackButtonAction(BackButton);
                }
                _vehicleOrbitCamera.enabled = true;
                
                AddVehicleAndReturnToGarage(_currentVehicle, VehicleManager.PurchaseMethod.Bought);
            }, () =>
            {
                _vehicleOrbitCamera.enabled = true;
            }, _currentVehicle.FullName);
        }
    }

    private void AddVehicleAndReturnToGarage(VehicleConfig vehicleConfig, VehicleManager.PurchaseMethod purchaseMethod)
    {
        // All changes happen inside the fade callback: the shop copy of the vehicle is unloaded
        // and ownership recorded. In the intro tutorial, Startup is also marked seen, unsaved
        // currency kept and the garage buttons unlocked. Then the garage camera snaps to the new
        // vehicle and the shop hides.
        SingletonBehaviour<Fader>.Instance.FadeInThenOut(() =>
        {
            _vehicleToVehicleSpawnPointLookup[vehicleConfig].UnloadVehicle();
            SingletonBehaviour<VehicleManager>.Instance.AddVehicle(vehicleConfig, purchaseMethod);

            if ( SingletonBehaviour<GameController>.Instance.InIntroTutorial )
            {
                AnalyticsSystem.SendEvent("tutorial_vehicle_acquired",
                    new KeyValuePair<string, object>("method", purchaseMethod.ToString().ToLower()),
                    new KeyValuePair<string, object>("vehicle", vehicleConfig.AssetName));

                SingletonBehaviour<TutorialManager>.Instance.MarkTutorialAsSeen("Startup");
                SingletonBehaviour<CurrencyManager>.Instance.ConvertUnsavedCurrencyToSaved();
                SingletonBehaviour<GarageController>.Instance.EnableCamera();
                SingletonBehaviour<GarageUI>.Instance.SetInteractiveStateOnAllButtonsExcept(GarageUI.Buttons.None, true);
            }

            SingletonBehaviour<GarageController>.Instance.FocusOnVehicle(vehicleConfig, instant: true);
            Hide();
        });
    }

    private void TransitionEnd(VehicleConfig vehicleConfig)
    {
        _shopUI.SetVehicleUIEnabledState(true);
        _isTransitioning = false;
        _shopUI.ShowVehicle(vehicleConfig);
        _currentVehicle = vehicleConfig;
    }

    private void TransitionStart(VehicleConfig vehicleConfig)
    {
        _currentVehicle = null;
        _shopUI.SetVehicleUIEnabledState(false);
        _isTransitioning = true;
    }

    /// <summary>
    /// Drops requests for the vehicle already shown and any request made while the camera is still
    /// moving, rather than queueing them.
    /// </summary>
    private void FocusOnVehicle(VehicleConfig vehicleConfig)
    {
        if ( _currentVehicle == vehicleConfig )
        {
            return;
        }

        if ( _isTransitioning )
        {
            return;
        }

        _vehicleOrbitCamera.LookAtSpawnpoint(GetVehicleSpawnPoint(vehicleConfig), false); 
    }

    public GarageVehicleSpawnPoint GetVehicleSpawnPoint(VehicleConfig vehicleConfig)
    {
        return _vehicleToVehicleSpawnPointLookup[vehicleConfig];
    }

    /// <summary>
    /// Clears previous models and the lookup, then walks ConfigList in order, placing each unowned
    /// vehicle on the next spawn point. Example: with configs A, B, C and only B owned, A goes to
    /// spawn point 0 and C to spawn point 1. There must be at least as many spawn points as unowned
    /// vehicles, and a config listed twice makes Add throw.
    /// </summary>
    public void LoadVehicles()
    {
        UnloadVehicles();

        int vehicleIndex = 0;
        foreach ( VehicleConfig vehicleConfig in Utils.ScriptableObjectSingleton<VehicleConfigs>.Instance.ConfigList )
        {
            if ( !SingletonBehaviour<VehicleManager>.Instance.IsVehicleOwned(vehicleConfig) )
            {
                GarageVehicleSpawnPoint spawnPoint = _spawnPoints[vehicleIndex++];
                spawnPoint.SpawnVehicle(vehicleConfig, null);
                _vehicleToVehicleSpawnPointLookup.Add(vehicleConfig, spawnPoint);
            }
        }
    }

    private void BackButton()
    {
        SingletonBehaviour<Fader>.Instance.FadeInThenOut(() =>
        {
            Hide();
        });
    }

    /// <summary>
    /// Resets camera and browsing state and deactivates the object before calling the callback from
    /// Show.
    /// </summary>
    private void Hide()
    {
        _shopUI.Hide();
        _vehicleOrbitCamera.LookAtSpawnpoint(null);
        _currentVehicle = null;
        _isTransitioning = false;

        gameObject.SetActive(false);

        _onHide();
    }

    private void UnloadVehicles()
    {
        _vehicleToVehicleSpawnPointLookup.Clear();

        foreach ( GarageVehicleSpawnPoint spawnPoint in _spawnPoints )
        {
            spawnPoint.UnloadVehicle();
        }
    }
}
