/*
 * Sets up one time-trial goal button. Setup fills in the localised name, a sprite loaded from
 * Resources by the goal's internal name, and the target time. ButtonPressed passes the stored goal
 * to the callback.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class TimeTrialGoalButton : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _goalName;
    [SerializeField]
    private TextMeshProUGUI _targetTime;
    [SerializeField]
    private Image _goalImage;

    private TimeTrialGoal _goal;
    private Action<TimeTrialGoal> _onButtonPressed;

    public void Setup(TimeTrialGoal goal, float targetTime, Action<TimeTrialGoal> onButtonPressed)
    {
        _onButtonPressed = onButtonPressed;
        _goal = goal;
        // The localisation key is "Time Trial Goal " followed by the goal's internal name.
        _goalName.text = I2.Loc.ScriptLocalization.Get("Time Trial Goal " + goal.GetInternalName());
        _goalImage.sprite = Resources.Load<Sprite>("TimeTrialGoalImages/" + goal.GetInternalName());
        // A time of zero or less gives empty text, which is what the None option, set up with 0,
        // shows.
        _targetTime.text = targetTime > 0 ? TimeUtils.SecondsToMinutesSecondsMillisecondsString(targetTime) : string.Empty;
    }

    public void ButtonPressed()
    {
        _onButtonPressed(_goal);
    }
}
