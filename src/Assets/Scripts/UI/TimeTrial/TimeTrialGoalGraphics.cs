/*
 * Maps each time trial goal to a lowercase key that names both its sprite in a Resources folder
 * and its localization term.
 */
using I2.Loc;
using UnityEngine;

internal static class TimeTrialGoalExtensions
{
    public static string GetInternalName(this TimeTrialGoal goal)
    {
        switch (goal)
        {
            case TimeTrialGoal.Gold:
                return "gold";
            case TimeTrialGoal.Silver:
                return "silver";
            case TimeTrialGoal.Bronze:
                return "bronze";
            case TimeTrialGoal.None:
                return "none";
            default:
                throw new System.InvalidOperationException("Invalid goal");
        }
    }

    public static Sprite LoadSprite(this TimeTrialGoal goal)
    {
        // For Gold this loads "TimeTrialGoalImages/gold"; an undefined enum value throws in
        // GetInternalName before any load.
        return Resources.Load<Sprite>("TimeTrialGoalImages/" + goal.GetInternalName());
    }

    public static string GetLocalisedName(this TimeTrialGoal goal)
    {
        return ScriptLocalization.Get("Time Trial Goal " + goal.GetInternalName());
    }
}
