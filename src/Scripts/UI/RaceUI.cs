/*
 * Runs the in-race HUD for the human vehicle. A coroutine refreshes its position every 0.2 s, and
 * Update refreshes the lap counter and lap times every frame. Awake leaves it inactive, Setup
 * activates it and stores the vehicle, and OnEnable starts the position loop each time the object
 * is enabled. Unity stops a behaviour's coroutines when its object is deactivated, so Hide
 * followed by Setup leaves one loop running.
 */
using System.Collections;
using TMPro;
using UnityEngine;


class RaceUI : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _positionText;
    [SerializeField] private GameObject _positionArea;
    [SerializeField] private TextMeshProUGUI _lapText;
    [SerializeField] private GameObject _lapArea;
    [SerializeField] private TextMeshProUGUI _lapTimeText;
    [SerializeField] private TextMeshProUGUI _bestLapTimeText;
    [SerializeField] private Speedometer _speedometer;

    private Vehicle _humanVehicle;

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void Setup(Vehicle humanVehicle)
    {
        gameObject.SetActive(true);
        _humanVehicle = humanVehicle;
        _speedometer.Setup(humanVehicle);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnEnable()
    {
        StartCoroutine(UpdatePosition());
    }
    
    private IEnumerator UpdatePosition()
    {
        while (true)
        {
            if (_humanVehicle != null)
            {
                // If the player hasn't crossed the line yet, hide the position text
                if (!_humanVehicle.RaceState.HasCrossedStartLine)
                {
                    _positionArea.gameObject.SetActive(false);
                }
                else
                {
                    if (!_positionArea.activeSelf)
                    {
                        _positionArea.gameObject.SetActive(true);
                    }

                    // The rank is the vehicle's index plus one in RaceRankings' list, for example
                    // "2/6". It reflects the last time that list was sorted.
                    _positionText.text =
                        SingletonBehaviour<RaceController>.Instance.RaceRankings.GetRank(_humanVehicle) + "/" +
                        SingletonBehaviour<RaceController>.Instance.NumberOfRacers;
                }
            }

            // The shown position can lag the real order by up to 0.2 s.
            yield return new WaitForSeconds(0.2f);
        }
    }

    private void Update()
    {
        // Before Setup, or before a race state exists, only the total, such as "/3", is shown.
        if (_humanVehicle == null || _humanVehicle.RaceState == null)
        {
            _lapText.text = "/" + SingletonBehaviour<RaceController>.Instance.NumberOfLaps;
            return;
        }

        // The lap counter is hidden until the start line has been crossed.
        _lapArea.gameObject.SetActive(_humanVehicle.RaceState.HasCrossedStartLine);

        // If this player hasn't finished their first lap yet, then show the total number of laps
        if (_humanVehicle.RaceState.CurrentLap == 0)
        {
            _lapText.text = "/" + SingletonBehaviour<RaceController>.Instance.NumberOfLaps;
        }
        else
        {
            // For example, on lap 2 of 3 this shows "2/3".
            _lapText.text = _humanVehicle.RaceState.CurrentLap + "/" + SingletonBehaviour<RaceController>.Instance.NumberOfLaps;
        }

        _lapTimeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(_humanVehicle.RaceState.LapTime);
        _bestLapTimeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(_humanVehicle.RaceState.BestLapTime);
    }
}
