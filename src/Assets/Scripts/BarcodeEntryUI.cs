/*
 * Lets the player type a product barcode and, once it is thirteen characters long, looks it up
 * among the vehicle configs. Number buttons under this object feed OnInput, and Show resets the
 * code and puts Close on the back-button stack. A matching unowned vehicle closes the screen and
 * goes to the caller's callback. An unknown or already owned code leaves the screen open and shows
 * a message.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

class BarcodeEntryUI : SingletonBehaviour<BarcodeEntryUI>
{
    const int _codeLength = 13;
    /// <summary>
    /// Input value meaning delete. Any other value is appended as its decimal text.
    /// </summary>
    const int _deleteInput = -1;

    [SerializeField]
    TextMeshProUGUI _codeText = null;

    System.Action<VehicleConfig> _onVehicleEntered;
    System.Action _onClosed;
    string _code = string.Empty;

    protected override void Awake()
    {
        base.Awake();

        foreach (NumberInputButton button in GetComponentsInChildren<NumberInputButton>(true))
            button.Setup(OnInput);

        gameObject.SetActive(false);
    }

    public void Show(System.Action<VehicleConfig> onVehicleEntered, System.Action onClosed)
    {
        _onVehicleEntered = onVehicleEntered;
        _onClosed = onClosed;
        SetCode(string.Empty);
        gameObject.SetActive(true);
        BackButtonUI.Instance.PushBackButtonAction("BarcodeEntryUI", Close, BackButtonUI.SpriteType.Back, true);
    }

    void OnInput(int input)
    {
        if (input == _deleteInput)
        {
            if (_code.Length > 0)
                SetCode(_code.Substring(0, _code.Length - 1));
            return;
        }

        // The lookup runs when the length reaches exactly thirteen, for example twelve digits
        // followed by 5, and the code is cleared there.
        SetCode(_code + input);
        if (_code.Length == _codeLength)
            LookUpCode();
    }

    void LookUpCode()
    {
        string code = _code;
        // The code is cleared before the lookup, so every outcome, found or not, leaves an empty
        // code for the next try.
        SetCode(string.Empty);

        VehicleConfig vehicleConfig = VehicleConfigs.Instance.ConfigList.FirstOrDefault(config => config.UPC == code);
        if (vehicleConfig == null)
        {
            MessageBoxUI.Instance.Show("Invalid Barcode", null, null, code);
            return;
        }

        if (VehicleManager.Instance.IsVehicleOwned(vehicleConfig))
        {
            AnalyticsSystem.SendEvent("product_scan_failed_already_scanned", new[] {
                new KeyValuePair<string, object>("vehicle", vehicleConfig.AssetName),
                new KeyValuePair<string, object>("scan_type", "manual") });

            MessageBoxUI.Instance.Show("Already Scanned Vehicle", null, null, vehicleConfig.FullName);
            return;
        }

        AnalyticsSystem.SendEvent("product_scanned", new[] {
            new KeyValuePair<string, object>("vehicle", vehicleConfig.AssetName),
            new KeyValuePair<string, object>("scan_type", "manual") });

        // Close is still on the back-button stack on success, so it is removed here before the
        // screen hides and the callback runs.
        BackButtonUI.Instance.PopBackButtonAction(Close);
        gameObject.SetActive(false);
        _onVehicleEntered(vehicleConfig);
    }

    void SetCode(string code)
    {
        _code = code;
        _codeText.text = code;
    }

    void Close()
    {
        gameObject.SetActive(false);
        _onClosed();
    }
}
