/*
 * Keeps each race event's points, best lap time, unlock-seen flag and play count in one
 * serializable list, and derives the player's total race points from it. Initialize sums saved
 * points and asks the leaderboard for each known event's rank, feeding the returned times back as
 * local bests. Award, lap-time and counter methods all edit the record from GetEventSaveData and
 * then save through SaveSystem. Unlock state is never stored; it is recomputed from
 * TotalRacePoints and each config's threshold.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Opencoding.CommandHandlerSystem;
using Opencoding.Shared;
using UnityEngine;

[Serializable]
class RaceResultsManagerSaveData
{
	[Serializable]
	internal class RacePointsManagerEventSaveData
	{
		public string _eventName;
		public int _points;
		/// <summary>
		/// Zero means no lap time recorded yet; both RegisterLapTime and
		/// UpdatePlayerBestTimeFromBackend treat 0 as having no best and replace it.
		/// </summary>
		public float _bestLapTime;
		public bool _seenUnlock;
		public int _numberOfTimesPlayed;
	}

	public List<RacePointsManagerEventSaveData> _eventResultsSaveData;

	/// <summary>
	/// Gives an empty event list, so Initialize's loop runs zero times and GetEventSaveData has a
	/// list to append to.
	/// </summary>
	public static RaceResultsManagerSaveData Default
	{
		get
		{
			var saveData = new RaceResultsManagerSaveData();
			saveData._eventResultsSaveData = new List<RacePointsManagerEventSaveData>();
			return saveData;
		}
	}
}

class RaceResultsManager : SingletonBehaviour<RaceResultsManager>, IObservableValue
{
	private RaceResultsManagerSaveData _saveData;

	public int TotalRacePoints { get; private set; }

	/// <summary>
	/// Must run before any other member, since every lookup reads _saveData. TotalRacePoints is
	/// added to rather than reset, so a second call would count the saved points twice. Saved
	/// events whose name matches no config still add their points but get no leaderboard query.
	/// </summary>
	public void Initialize(RaceResultsManagerSaveData saveData)
	{
		_saveData = saveData;

		foreach (var raceEventResult in saveData._eventResultsSaveData)
		{
			TotalRacePoints += raceEventResult._points;
			var raceEventConfig = Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.GetConfig(raceEventResult._eventName);
			if (raceEventConfig == null)
			{
				continue;
			}
			Leaderboard.GetCurrentRank(raceEventConfig).WhenHasResult(UpdatePlayerBestTimeFromBackend);
		}

		CommandHandlers.RegisterCommandHandlers(this);
	}

	/// <summary>
	/// Points replace the event's stored score rather than adding to it: with 3 stored and points
	/// 5, deltaPoints is 2 and the total rises by 2. Unlocks are found by comparing the set of
	/// unlocked events before and after the change, so one analytics event is sent for each race
	/// this award newly unlocked.
	/// </summary>
	public void AwardPoints(RaceEventConfig raceEventConfig, int points)
	{
		var oldUnlockedRaces = new HashSet<RaceEventConfig>(Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.Configs.Where(IsEventUnlocked));

		var raceEventSaveData = GetEventSaveData(raceEventConfig);

		if (raceEventSaveData._points > points)
		{
			Debug.LogWarning("Race points for " + raceEventConfig +
				" are going down (from " + raceEventSaveData._points + " to " + points + ")");
		}

		var deltaPoints = points - raceEventSaveData._points;
		raceEventSaveData._points = points;
		TotalRacePoints += deltaPoints;
		if (deltaPoints != 0)
		{
			OnValueChanged?.Invoke(TotalRacePoints);
		}

		var newlyUnlockedRaces = new HashSet<RaceEventConfig>(Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.Configs.Where(IsEventUnlocked));
		newlyUnlockedRaces.ExceptWith(oldUnlockedRaces);

		var totalAmountRacesPlayed = TotalAmountRacesPlayed();
		foreach (var raceEventConfigToShowUnlocked in newlyUnlockedRaces)
		{
			AnalyticsSystem.SendEvent("event_unlocked",
				new[] { new KeyValuePair<string, object>("event_name", raceEventConfigToShowUnlocked.InternalName) },
				totalAmountRacesPlayed);
		}

		SingletonBehaviour<SaveSystem>.Instance.Save();
	}

	private int TotalAmountRacesPlayed()
	{
		return _saveData._eventResultsSaveData.Sum(x => x._numberOfTimesPlayed);
	}

	public int GetPoints(RaceEventConfig raceEventConfig)
	{
		return GetEventSaveData(raceEventConfig)._points;
	}

	public bool HasSeenUnlock(RaceEventConfig raceEventConfig)
	{
		return GetEventSaveData(raceEventConfig)._seenUnlock;
	}

	public int GetNumberOfTimesPlayed(RaceEventConfig raceEventConfig)
	{
		return GetEventSaveData(raceEventConfig)._numberOfTimesPlayed;
	}

	public void IncrementNumberOfTimesPlayed(RaceEventConfig raceEventConfig)
	{
		GetEventSaveData(raceEventConfig)._numberOfTimesPlayed += 1;
		SingletonBehaviour<SaveSystem>.Instance.Save();
	}

	public void MarkUnlockSeen(RaceEventConfig raceEventConfig)
	{
		GetEventSaveData(raceEventConfig)._seenUnlock = true;
		SingletonBehaviour<SaveSystem>.Instance.Save();
	}

	public Leaderboard.RankAndTimePromise RegisterLapTime(RaceEventConfig raceEventConfig, float lapTime)
	{
		var raceEventSaveData = GetEventSaveData(raceEventConfig);

		// Only the first time or a faster one is stored and saved locally, but every time is sent
		// to the leaderboard.
		if (raceEventSaveData._bestLapTime == 0f || lapTime < raceEventSaveData._bestLapTime)
		{
			raceEventSaveData._bestLapTime = lapTime;
			SingletonBehaviour<SaveSystem>.Instance.Save();
		}

		return Leaderboard.RegisterRaceTime(raceEventConfig, lapTime);
	}

	/// <summary>
	/// Runs when a rank request made in Initialize has a result; the backend time replaces the
	/// local best only if none exists or it is faster, so a slower server time never overwrites a
	/// local record.
	/// </summary>
	private void UpdatePlayerBestTimeFromBackend(Leaderboard.RankAndTimePromise rankAndTimePromise)
	{
		Debug.Log("Player is now at rank " + rankAndTimePromise.Rank +
				  " with time " + rankAndTimePromise.Time +
				  " for event " + rankAndTimePromise.RaceEventConfig);

		var raceEventConfig = rankAndTimePromise.RaceEventConfig;
		var raceEventSaveData = GetEventSaveData(raceEventConfig);
		if (raceEventSaveData._bestLapTime == 0f || rankAndTimePromise.Time < raceEventSaveData._bestLapTime)
		{
			raceEventSaveData._bestLapTime = rankAndTimePromise.Time;
			SingletonBehaviour<SaveSystem>.Instance.Save();
		}
	}

	public float GetBestLapTime(RaceEventConfig raceEventConfig)
	{
		return GetEventSaveData(raceEventConfig)._bestLapTime;
	}

	/// <summary>
	/// Every event currently shares the same maximum of 6, whatever config is passed.
	/// </summary>
	public int GetMaximumNumberOfRacePoints(RaceEventConfig raceEventConfig)
	{
		return 6;
	}

	/// <summary>
	/// With the maximum of 6, position 1 gives 6 points and position 6 gives 1; any position past 6
	/// gives zero or less.
	/// </summary>
	public int GetNumberOfPointsForPosition(RaceEventConfig raceEventConfig, int position)
	{
		var maximumNumberOfRacePoints = GetMaximumNumberOfRacePoints(raceEventConfig);
		var points = maximumNumberOfRacePoints - position + 1;
		return points;
	}

	/// <summary>
	/// With the maximum of 6, Bronze gives 2, Silver gives 6 / 3 * 2 = 4 and Gold gives 6; the
	/// integer division happens before the multiply.
	/// </summary>
	public int GetNumberOfPointsForTimeTrialGoalAchieved(RaceEventConfig raceEventConfig, TimeTrialGoal timeTrialGoalAchieved)
	{
		var maximumNumberOfRacePoints = GetMaximumNumberOfRacePoints(raceEventConfig);
		switch (timeTrialGoalAchieved)
		{
			case TimeTrialGoal.None:
				return 0;
			case TimeTrialGoal.Bronze:
				return maximumNumberOfRacePoints / 3;
			case TimeTrialGoal.Silver:
				return maximumNumberOfRacePoints / 3 * 2;
			case TimeTrialGoal.Gold:
				return maximumNumberOfRacePoints;
			default:
				throw new ArgumentOutOfRangeException("TimeTrialGoal", timeTrialGoalAchieved, null);
		}
	}

	/// <summary>
	/// Linear search by InternalName that returns the first match. When none exists a blank record
	/// is appended, so even the read-only getters can add entries, which are written out on the
	/// next Save.
	/// </summary>
	private RaceResultsManagerSaveData.RacePointsManagerEventSaveData GetEventSaveData(RaceEventConfig raceEventConfig)
	{
		foreach (var raceEventSaveData in _saveData._eventResultsSaveData)
		{
			if (raceEventSaveData._eventName == raceEventConfig.InternalName)
			{
				return raceEventSaveData;
			}
		}

		var newEventSaveData = new RaceResultsManagerSaveData.RacePointsManagerEventSaveData();
		newEventSaveData._eventName = raceEventConfig.InternalName;
		_saveData._eventResultsSaveData.Add(newEventSaveData);
		return newEventSaveData;
	}

	[CommandHandler(Name = "AwardRacePoints",
		Description = "Award race points for a particular event")]
	private void AwardRacePointsCommandHandler(
		[Autocomplete(typeof(RaceEventConfigs), "Autocomplete")]
		string raceEventConfigName, int racePoints)
	{
		var raceEventConfig = Utils.ScriptableObjectSingleton<RaceEventConfigs>.Instance.GetConfig(raceEventConfigName);
		if (raceEventConfig == null)
		{
			Debug.LogError("No event called " + raceEventConfigName);
			return;
		}
		SingletonBehaviour<RaceResultsManager>.Instance.AwardPoints(raceEventConfig, racePoints);
		Debug.Log("Awarded " + racePoints + ". Total is now " +
				  SingletonBehaviour<RaceResultsManager>.Instance.TotalRacePoints);
		SingletonBehaviour<SaveSystem>.Instance.Save();
	}

	/// <summary>
	/// In the editor the build check on the track is skipped, so only the points threshold decides.
	/// </summary>
	public bool IsEventUnlocked(RaceEventConfig raceEventConfig)
	{
		var hasTrack = Application.isEditor || raceEventConfig.Track.IsTrackAvailableInBuild;
		var hasEnoughPoints = TotalRacePoints >= raceEventConfig.NumberOfRacePointsRequiredToUnlock;
		return hasTrack && hasEnoughPoints;
	}

	public int Value => TotalRacePoints;
	public event Action<int> OnValueChanged;
}
