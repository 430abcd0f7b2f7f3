/*
 * Fills one stats row. The stat's name is looked up in the shared stat configs to get its display
 * name, icon and range, and the value is shown both as text and as a bar. Each widget is optional
 * and is skipped when unassigned.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;

internal class VehicleStatsRow : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _titleText;

    [SerializeField]
    private TextMeshProUGUI _valueText;

    [SerializeField]
    private Image _icon;

    [SerializeField]
    private Image _progressBarForeground;

    public void Setup(VehicleConfig.VehicleStatValue vehicleStat)
    {
        VehicleStatConfig vehicleStatConfig = Utils.ScriptableObjectSingleton<VehicleStatConfigs>.Instance.GetVehicleStatConfig(vehicleStat.Name);

        if ( _titleText != null )
        {
            _titleText.text = vehicleStatConfig.DisplayName;
        }

        if ( _valueText != null )
        {
            _valueText.text = vehicleStat.Value.ToString();
        }

        if ( _icon != null )
        {
            _icon.sprite = vehicleStatConfig.Icon;
        }

        if ( _progressBarForeground != null )
        {
            _progressBarForeground.fillAmount = GetFractionalValue(vehicleStatConfig, vehicleStat.Value);
        }
    }

    private float GetFractionalValue(VehicleStatConfig vehicleStatConfig, float value)
    {
        // Maps the value linearly into its configured range, so min 100, max 300 and value 200
        // give 0.5.
        return (value - vehicleStatConfig.MinValue) / (vehicleStatConfig.MaxValue - vehicleStatConfig.MinValue);
    }
}
