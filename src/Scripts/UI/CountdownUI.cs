/*
 * Shows the race-start countdown by working out, every frame, how many whole seconds remain until
 * a stored start time. It shows 3, 2 and 1, then the localised "go" text at 0, and hides the
 * number outside that range. Awake leaves the object inactive, so Update only runs after Setup has
 * stored the start time and chosen the clock.
 */
using TMPro;
using UnityEngine;

/**
* Puts a 3...2...1...Go! countdown on the screen when the race is about to
* start.
*/
public class CountdownUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _numberText;
    [SerializeField] private I2.Loc.LocalizedString _go;

    private int _previousTimeTillRaceStart;
    private float _timeOfRaceStart;
    private bool _useRealTime;
    private int _timeTillRaceStart;

    private void Awake()
    {
        gameObject.SetActive(false);
        _numberText.text = string.Empty;
    }

    private void Update()
    {
        if (!_useRealTime)
        {
            // CeilToInt rounds up, so 2.3 s left shows 3 and 0.4 s shows 1. Once the start time
            // has passed, -0.7 rounds to 0, so "go" stays up for the first second of the race.
            _timeTillRaceStart = Mathf.CeilToInt(_timeOfRaceStart - Time.time);
        }
        else
        {
            // realtimeSinceStartup ignores Time.timeScale, so the countdown keeps moving while
            // game time is paused or scaled. timeOfRaceStart must be measured on the same clock as
            // the flag picks.
            _timeTillRaceStart = Mathf.CeilToInt(_timeOfRaceStart - Time.realtimeSinceStartup);
        }

        if (_timeTillRaceStart > -1 && _timeTillRaceStart < 4)
        {
            _numberText.gameObject.SetActive(true);

            // The text is only rewritten when the whole-second value changes, not on every frame.
            if (_timeTillRaceStart != _previousTimeTillRaceStart)
            {
                if (_timeTillRaceStart != 0)
                {
                    _numberText.text = _timeTillRaceStart.ToString();
                }
                else
                {
                    _numberText.text = _go.ToString();
                }
            }

            _previousTimeTillRaceStart = _timeTillRaceStart;
        }
        else
        {
            _numberText.gameObject.SetActive(false);
        }
    }

    public void Setup(float timeOfRaceStart, bool useRealTime)
    {
        _useRealTime = useRealTime;
        _timeOfRaceStart = timeOfRaceStart;
        gameObject.SetActive(true);
    }
}
