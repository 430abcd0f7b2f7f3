/*
 * Shows the human vehicle's running race time and the best time-trial goal still reachable, moving
 * to a lower goal once the clock passes the current one. Setup must run first; Update does nothing
 * until a vehicle with a race state is set.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Utils;
using I2.Loc;

internal class TimeTrialUI : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _lapTimeText;

    [SerializeField]
    private TextMeshProUGUI _goalLapTimeText;

    [SerializeField]
    private Image _goalImage;

    [SerializeField]
    private TextMeshProUGUI _goalNameText;

    [SerializeField]
    private GameObject _goalArea;

    [SerializeField]
    private Speedometer _speedometer;

    private float[] _goalTimes;
    private TimeTrialGoal _currentGoal;
    private Vehicle _humanVehicle;

    private void Awake()
    {
        gameObject.SetActive(false);
    }
    
    public void Setup(Vehicle humanVehicle, TimeTrialGoal goal, float[] goalTimes)
    {
        _goalTimes = goalTimes;
        gameObject.SetActive(true);
        _humanVehicle = humanVehicle;
        ShowGoal(goal);
        _speedometer.Setup(humanVehicle);
    }

    private void ShowGoal(TimeTrialGoal goal) 
    {
        if ( goal == TimeTrialGoal.None )  
        {
            _currentGoal = goal;
            _goalArea.gameObject.SetActive(false);
            return;
        }

        // Each goal other than None reads its time at index (int)goal − 1, so a goal whose value
        // is 1 uses element 0.
        float goalTime = _goalTimes[((int)goal) - 1];
        
        _currentGoal = goal;
        _goalLapTimeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(goalTime);
        _goalImage.sprite = goal.LoadSprite();
        _goalNameText.text = goal.GetLocalisedName();
        _goalArea.gameObject.SetActive(true);
    }

    private void Update()
    {
        if ( _humanVehicle == null || _humanVehicle.RaceState == null )
        {
            return;
        }

        _lapTimeText.text = TimeUtils.SecondsToMinutesSecondsMillisecondsString(_humanVehicle.RaceState.RaceTime);

        if ( _currentGoal != TimeTrialGoal.None )
        {
            // Example: with a goal at 60 seconds, once RaceTime reaches 60.01 the display moves to
            // the goal one value lower; the check repeats each frame, so several passed goals fall
            // away over successive frames.
            if ( _humanVehicle.RaceState.RaceTime > _goalTimes[((int)_currentGoal)-1] )
            {
                ShowGoal( _currentGoal - 1 );
            }
        }
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }
}
