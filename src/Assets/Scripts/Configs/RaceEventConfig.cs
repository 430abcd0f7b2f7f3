/*
 * Serializable settings for one race event: localized name and description, a track looked up by
 * asset name, laps, racers, difficulty and rewards. Currency rewards start from the first-place
 * amount, are divided by place dividers from RaceEventConfigs, and are rounded down to a multiple
 * of 100. Time-trial goal times come from ghost recordings, where a file in persistent data is
 * used before the bundled Resources asset. GetGoalAchieved compares a finishing time against those
 * goal times.
 */
using I2.Loc;
using System;
using System.IO;
using UnityEngine;

[Serializable]
class RaceEventConfig
{
    [SerializeField]
    private string _internalName = null;
    public string Name => _name.ToString();

    [SerializeField]
    LocalizedString _name = null;

    [SerializeField]
    LocalizedString _description = null;
    public string Description => _description.ToString();

    [SerializeField]
    private string _trackAssetName;
    /// <summary>
    /// The track is resolved through TrackConfigs on every access, not cached.
    /// </summary>
    public TrackConfig Track => TrackConfigs.Instance.GetConfig(_trackAssetName);

    [SerializeField]
    EventType _eventType;
    public EventType EventType => _eventType;

    [SerializeField]
    int _numberOfRacePointsRequiredToUnlock = 0;
    public int NumberOfRacePointsRequiredToUnlock => _numberOfRacePointsRequiredToUnlock;

    [SerializeField]
    RaceDirection _raceDirection;
    public RaceDirection RaceDirection => _raceDirection;
    [SerializeField]
    private EventDifficulty _eventDifficulty;

    [Range(1, 20)]
    [SerializeField]
    private int _numberOfLaps = 3;
    public int NumberOfLaps => _numberOfLaps;

    [Range(1, 8)]
    [SerializeField]
    int _numberOfRacers = 6;
    public int NumberOfRacers => _numberOfRacers;

    /// <summary>
    /// Not serialized; it is only set through the public setter.
    /// </summary>
    public int EventNumber { get; set; }

    [Range(0.0f, 1.0f)]
    [SerializeField]
    float _difficulty = 0.0f;

    [SerializeField]
    [Range(0.0f, 1.0f)]
    float _humanRubberBandingStrength;
    public float HumanRubberBandingStrength => _humanRubberBandingStrength;

    /// <summary>
    /// Three slots, each filled at the goal's integer value minus one by
    /// UpdateSavedGoalTimesFromRecordings; 0 means no time is set.
    /// </summary>
    [SerializeField]
    float[] _timeTrialGoalTimes = new float[3];
    public float[] TimeTrialGoalTimes => _timeTrialGoalTimes;

    [SerializeField]
    float _idealRaceTime = 30.0f;
    public EventDifficulty Difficulty => _eventDifficulty;
    public float IdealRaceTime => _idealRaceTime;

    [SerializeField]
    int _CurrencyReward1stPlace = 8000;

    /// <summary>
    /// Place 1 keeps the full reward, places 2 and 3 use their own dividers, and any other value,
    /// including 0, uses the catch-all divider.
    /// </summary>
    public int GetCurrencyRewardForPlace(int place)
    {
        float reward = _CurrencyReward1stPlace;

        switch (place)
        {
            case 1:
                reward = reward;
                break;
            case 2:
                reward = reward / RaceEventConfigs.Instance.CurrencyDivider2ndPlace;
                break;
            case 3:
                reward = reward / RaceEventConfigs.Instance.CurrencyDivider3rdPlace;
                break;
            default:
                reward = reward / RaceEventConfigs.Instance.CurrencyDividerAnyOtherPlace;
                break;

        }
        // Truncates to whole hundreds; for example, 8000/3 = 2666.67 gives 26 hundreds, so 2600.
        return (int)(reward / 100) * 100;
    }

    /// <summary>
    /// Gold pays the full first-place amount, Silver and Bronze use the second- and third-place
    /// dividers, and any other goal pays 0.
    /// </summary>
    public int GetCurrencyRewardForTimeTrialGoalAchieved(TimeTrialGoal goal)
    {
        float reward = _CurrencyReward1stPlace;

        switch (goal)
        {
            case TimeTrialGoal.Gold:
                reward=reward;
                break;
            case TimeTrialGoal.Silver:
                reward = reward / RaceEventConfigs.Instance.CurrencyDivider2ndPlace;
                break;
            case TimeTrialGoal.Bronze:
                reward = reward / RaceEventConfigs.Instance.CurrencyDivider3rdPlace;
                break;
            default:
                reward = 0;
                break;

        } 
        return (int)(reward / 100) * 100;
    }

    public void UpdateSavedGoalTimesFromRecordings()
    {
        // Starts from a zeroed array, so a goal without a recording keeps 0 and GetGoalAchieved
        // skips it.
        _timeTrialGoalTimes = new float[3];

        for (int i = (int)TimeTrialGoal.Bronze; i <= (int)TimeTrialGoal.Gold; i++)
        {
            var goal = (TimeTrialGoal)i;
            var goalInternalName = goal.GetInternalName();

            // A recording in persistent data takes precedence over the bundled Resources asset for
            // the same goal.
            var persistentPath = Application.persistentDataPath + "/GhostRecordings/" + InternalName + "/" + goalInternalName + ".bytes";
            VehicleRecording recording = null;
            if (File.Exists(persistentPath))
            {
                Debug.LogWarning("USING " + goalInternalName + " GHOST FROM PERSISTENT DATA");
                recording = new VehicleRecording(persistentPath);
            }
            else
            {
                // The Resources path has no extension.
                string path = "GhostRecordings/" + InternalName + "/" + goalInternalName;
                TextAsset textAsset = Resources.Load<TextAsset>(path);
                if (textAsset != null)
                    recording = new VehicleRecording(textAsset.bytes);
            }
            if (recording == null)
                continue;
            _timeTrialGoalTimes[i - 1] = recording.TotalRaceTime;
        }
    }

    public override string ToString()
    {
        return InternalName;
    }

    /// <summary>
    /// Checks slots in index order, skipping unset ones below 0.001, and returns the index cast to
    /// a goal for the first goal time that the given time exceeds; with times [40,35,30], a time of
    /// 36 returns (TimeTrialGoal)1, and a time under all of them returns Gold.
    /// </summary>
    public TimeTrialGoal GetGoalAchieved(float time)
    {
        for (int i = 0; i < _timeTrialGoalTimes.Length; ++i)
        {
            if (_timeTrialGoalTimes[i] < 0.001f)
                continue;

            Debug.Log("Comarping " + time + " against " + _timeTrialGoalTimes[i] + " " + (TimeTrialGoal)(i + 1));

            if (time > _timeTrialGoalTimes[i])
                return (TimeTrialGoal)i;
        }

        return TimeTrialGoal.Gold;
    }

    public string InternalName => _internalName;
}
