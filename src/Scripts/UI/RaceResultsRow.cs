/*
 * Fills one standings row from a vehicle's race state. The rank comes from the race controller's
 * rankings, and the points from the results manager for the current event and that rank. For
 * racers who haven't finished, the times shown are projected from their partial progress. Setup
 * stores the vehicle and sets the animator flag itself, and OnEnable sets it again on each later
 * enable.
 */
using TMPro;
using UnityEngine;

/**
* Row for the standings.
*/
class RaceResultsRow : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI _playerNameText;
    [SerializeField] private TextMeshProUGUI _raceTimeText;
    [SerializeField] private TextMeshProUGUI _bestLapTimeText;
    [SerializeField] private TextMeshProUGUI _positionText;
    [SerializeField] private TextMeshProUGUI _pointsText;
    [SerializeField] private Animator _animator;

    private Vehicle _vehicle;

    public void Setup(Vehicle vehicle)
    {
        _vehicle = vehicle;

        int position = SingletonBehaviour<RaceController>.Instance.RaceRankings.GetRank(vehicle);

        _playerNameText.text = vehicle.PlayerName;

        VehicleRaceState raceState = vehicle.RaceState;

        float nominalBestRaceTime = raceState.BestLapTime;
        // In case this player hasn't completed a lap yet, just take their
        // current lap time, and see if that's better
        if (!raceState.HasFinished)
        {
            // Projects a full lap from the part done so far: 20 s at half a lap gives 40 s.
            float nominalCurrentLapTime = raceState.LapTime / raceState.LapProgression;
            // A best lap of zero or less means no lap has been recorded, so the projection is used
            // instead.
            if (nominalBestRaceTime <= 0 || nominalCurrentLapTime < nominalBestRaceTime)
            {
                nominalBestRaceTime = nominalCurrentLapTime;
            }
        }

        _bestLapTimeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(nominalBestRaceTime);

        // Projects the whole race the same way: 60 s at a quarter of the race gives 240 s.
        float nominalRaceTime = raceState.RaceTime / raceState.NormalizedProgression;
        _raceTimeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(nominalRaceTime);

        _positionText.text = position.ToString();

        _pointsText.text = SingletonBehaviour<RaceResultsManager>.Instance
            .GetNumberOfPointsForPosition(SingletonBehaviour<RaceController>.Instance.CurrentEventConfig, position)
            .ToString();

        // Called directly so the flag is set even when the row was already active before Setup
        // ran.
        OnEnable();
    }

    private void OnEnable()
    {
        // OnEnable can run before Setup when the row is created active, so no vehicle may be
        // stored yet.
        if (_vehicle != null)
        {
            _animator.SetBool("IsHuman", _vehicle.IsHumanPlayer);
        }
    }
}
