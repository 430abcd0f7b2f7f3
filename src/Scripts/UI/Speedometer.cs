/*
 * Builds a dial of pips and number labels sized to the "Max Speed" stat in the vehicle's config,
 * then turns a needle each frame to follow the vehicle's speed. Setup must run before Update,
 * because Update reads the vehicle that Setup stores. Calling Setup again destroys every pip and
 * label tracked in _pips and builds them afresh. The needle eases toward its target angle rather
 * than jumping to it.
 */
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;

class Speedometer : MonoBehaviour
{
    [SerializeField]
    private float _degreesAtMin = -90f;
    [SerializeField]
    private float _degreesAtMax = 90f;
    [SerializeField]
    private float _positionOfNumbers = 0.7f;
    [SerializeField]
    private RectTransform _needle;
    [SerializeField]
    private GameObject _smallPipTemplate;
    [SerializeField]
    private GameObject _largePipTemplate;
    [SerializeField]
    private TextMeshProUGUI _pipTextTemplate;
    [SerializeField]
    private float _smoothing = 2f;

    /// <summary>
    /// Holds every spawned pip and label so that a rebuild can destroy them.
    /// </summary>
    private List<GameObject> _pips = new List<GameObject>();
    private int _maxSpeed;
    private Vehicle _vehicle;
    private float _degreesPerPip;
    /// <summary>
    /// Holds degrees, not a 0–1 value: the needle's current eased angle.
    /// </summary>
    private float _smoothedNormalisedAngle;

    public void Setup(Vehicle vehicle)
    {
        _vehicle = vehicle;
        SetupUI(vehicle.VehicleConfig);
    }

    private void SetupUI(VehicleConfig vehicleConfig)
    {
        foreach (GameObject pip in _pips)
        {
            Destroy(pip);
        }
        _pips.Clear();

        // Hides the templates so that only their clones show on the dial.
        _smallPipTemplate.SetActive(false);
        _largePipTemplate.SetActive(false);
        _pipTextTemplate.gameObject.SetActive(false);

        _maxSpeed = vehicleConfig.Stats.First(kvp => kvp.Name == "Max Speed").Value;

        // One pip per 10 speed units, plus one for zero: a max of 95 gives ceil(9.5) + 1 = 11
        // pips, spaced 18 degrees apart over the default 180 degree sweep.
        int numberOfPips = Mathf.CeilToInt(_maxSpeed / 10f) + 1;
        _degreesPerPip = (_degreesAtMax - _degreesAtMin) / (numberOfPips - 1);
        for (int i = 0; i < numberOfPips; i++)
        {
            // Every third pip is large and labelled, so 11 pips put labels 0, 30, 60 and 90 on
            // pips 0, 3, 6 and 9.
            bool isLargePip = i % 3 == 0;

            GameObject pipInstance = Instantiate(isLargePip ? _largePipTemplate : _smallPipTemplate, transform, false);
            pipInstance.SetActive(true);
            _pips.Add(pipInstance);

            RectTransform rectTransform = pipInstance.GetComponent<RectTransform>();
            // Rotating around the dial centre moves the pip onto the arc at its angle.
            rectTransform.RotateAround(transform.position, Vector3.back, _degreesAtMin + i * _degreesPerPip);

            pipInstance.name = "Pip " + i;

            if (isLargePip)
            {
                TextMeshProUGUI pipText = Instantiate(_pipTextTemplate, transform, false);
                RectTransform pipTextTransform = pipText.GetComponent<RectTransform>();
                // Puts the label on the same ray as its pip, pulled inward toward the centre.
                pipTextTransform.anchoredPosition = rectTransform.anchoredPosition * _positionOfNumbers;

                pipText.text = (i * 10).ToString();
                pipText.gameObject.SetActive(true);
                _pips.Add(pipText.gameObject);
            }
        }

        _smoothedNormalisedAngle = _degreesAtMin;
        _needle.rotation = Quaternion.AngleAxis(_degreesAtMin, Vector3.back);
        // Always draw the needle above everything else
        _needle.SetSiblingIndex(1000);
    }

    private void Update()
    {
        // The 1.8 power keeps the needle low at slow speeds: half of max speed gives 0.5^1.8,
        // about 0.29 of the sweep.
        float normalisedSpeed = Mathf.Pow(_vehicle.Speed / _vehicle.MaxSpeed, 1.8f);
        float normalisedAngle = _degreesAtMin + normalisedSpeed * (_degreesAtMax - _degreesAtMin);
        // Each frame closes a fraction of the gap to the target: at 60 fps with smoothing 2, that
        // is about 3.3%.
        _smoothedNormalisedAngle = Mathf.Lerp(_smoothedNormalisedAngle, normalisedAngle, Time.deltaTime * _smoothing);
        _needle.rotation = Quaternion.AngleAxis(_smoothedNormalisedAngle, Vector3.back);
    }
}
