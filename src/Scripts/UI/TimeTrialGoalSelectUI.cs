/*
 * Builds the list of goal choices each time Show is called. It destroys the previous buttons and
 * clones the template once for each positive target time. A None button always comes last. Picking
 * a goal calls the callback passed to the latest Show and then hides the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

class TimeTrialGoalSelectUI : SingletonBehaviour<TimeTrialGoalSelectUI>
{
    [SerializeField]
    private TimeTrialGoalButton _goalButtonTemplate;
    private Action<TimeTrialGoal> _onGoalSelected;

    private List<TimeTrialGoalButton> _goalButtons = new List<TimeTrialGoalButton>();

    protected override void Awake()
    {
        base.Awake();

        gameObject.SetActive(false);
    }

    public void Show(float[] goals, Action<TimeTrialGoal> onGoalSelected)
    {
        _onGoalSelected = onGoalSelected;
        gameObject.SetActive(true);
        _goalButtonTemplate.gameObject.SetActive(false);

        foreach (TimeTrialGoalButton goalButton in _goalButtons)
        {
            Destroy(goalButton.gameObject);
        }
        _goalButtons.Clear();

        for (int i = 0; i < goals.Length; i++)
        {
            // Index 0 maps to goal value 1, which matches RaceFinishedUI's lookup at goal value
            // minus one.
            TimeTrialGoal goal = (TimeTrialGoal) (i + 1);
            float goalTime = goals[i];

            if (goalTime <= 0)
            {
                // Hide this goal, as there's no target time specified (e.g. platinum doesn't exist for this event)
                continue;
            }

            LoadGoalButton(goal, goalTime);
        }

        // None is always offered with time 0, so its target-time text is empty.
        LoadGoalButton(TimeTrialGoal.None, 0);
    }

    private void LoadGoalButton(TimeTrialGoal goal, float goalTime)
    {
        TimeTrialGoalButton goalButton = Instantiate(_goalButtonTemplate, _goalButtonTemplate.transform.parent, false);
        goalButton.Setup(goal, goalTime, SelectGoal);
        goalButton.gameObject.SetActive(true);
        _goalButtons.Add(goalButton);
    }

    private void SelectGoal(TimeTrialGoal goal)
    {
        // The callback runs before the list is deactivated.
        _onGoalSelected(goal);
        gameObject.SetActive(false);
    }
}
