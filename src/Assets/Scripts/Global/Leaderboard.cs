/*
 * Posts race times to PlayFab player statistics and reads the player's rank back, returning a
 * promise that is filled once the server replies. Every public call first goes through
 * LoginAndExecute, which queues work until a single device-ID login finishes and then runs the
 * queue. Registering a time updates the statistic and then fetches the rank, so both public paths
 * end in InternalGetCurrentRank setting the promise. Times are stored as negated, scaled integers.
 */
using System;
using System.Collections.Generic;
using PlayFab;
using PlayFab.ClientModels;
using UnityEngine;

internal static class Leaderboard
{
    /// <summary>
    /// True while a login request is in flight, so later calls only queue their work and do not
    /// start a second login.
    /// </summary>
    private static bool _isLoggingIn;
    /// <summary>
    /// Success and failure actions waiting on the login: Key runs on success, Value on failure.
    /// </summary>
    private static List<KeyValuePair<Action, Action>> _onLoginActions = new List<KeyValuePair<Action, Action>>();

    /// <summary>
    /// One-shot holder for a rank and time that arrive later. Readers register with WhenHasResult
    /// instead of reading Time or Rank, which throw until a result is set.
    /// </summary>
    internal class RankAndTimePromise
    {
        public RankAndTimePromise(RaceEventConfig raceEventConfig)
        {
            RaceEventConfig = raceEventConfig;
        }

        public RaceEventConfig RaceEventConfig { get; private set; }

        public float Time
        {
            get
            {
                if (_time == null)
                {
                    throw new InvalidOperationException("No value");
                }

                return _time.Value;
            }
        }

        public int Rank
        {
            get
            {
                if (_rank == null)
                {
                    throw new InvalidOperationException("No value");
                }

                return _rank.Value;
            }
        }

        /// <summary>
        /// Accepts a single result, and a second call throws because _rank is already set.
        /// Subscribers run right after both values are stored.
        /// </summary>
        public void SetRankAndTime(int rank, float time)
        {
            if (_rank != null)
            {
                throw new InvalidOperationException("Promise has already been used");
            }

            _rank = rank;
            _time = time;

            _onRankReceived(this);
        }

        /// <summary>
        /// Starts with an empty delegate so raising it with no subscribers needs no null check.
        /// </summary>
        private event Action<RankAndTimePromise> _onRankReceived = delegate { };

        /// <summary>
        /// If the result is already in, the callback runs at once; otherwise it waits for
        /// SetRankAndTime, so a caller gets the result whether it registers before or after it
        /// arrives.
        /// </summary>
        public void WhenHasResult(Action<RankAndTimePromise> callback)
        {
            if (_rank != null)
            {
                callback(this);
            }
            else
            {
                _onRankReceived += callback;
            }
        }

        private int? _rank;
        private float? _time;
    }

    public static string PlayFabId { get; private set; }

    /// <summary>
    /// Returns the promise at once; it is filled only after the login, the statistic update and the
    /// rank lookup all succeed.
    /// </summary>
    public static RankAndTimePromise RegisterRaceTime(RaceEventConfig raceEventConfig, float time)
    {
        RankAndTimePromise promise = new RankAndTimePromise(raceEventConfig);
        LoginAndExecute(() =>
        {
            InternalRegisterRaceTime(raceEventConfig, time, (int rank, float newTime) => { promise.SetRankAndTime(rank, newTime); }, null);
        }, null);

        return promise;
    }

    private static void InternalRegisterRaceTime(RaceEventConfig raceEvent, float time, OnRankAndTimeRecieved onSuccess, Action onFailure)
    {
        var request = new UpdatePlayerStatisticsRequest
        {
            Statistics = new List<StatisticUpdate>
            {
                new StatisticUpdate
                {
                    StatisticName = raceEvent.InternalName,
                    Value = RaceTimeToLeaderboardValue(time)
                }
            }
        };
        // The rank is fetched only after the update succeeds, so the rank read back reflects the
        // new time.
        PlayFabClientAPI.UpdatePlayerStatistics(request,
            (UpdatePlayerStatisticsResult result) => { InternalGetCurrentRank(raceEvent, onSuccess); },
            (PlayFabError error) => { Debug.LogError("Failed to update stats: " + error.ErrorMessage); });
    }

    public static RankAndTimePromise GetCurrentRank(RaceEventConfig raceEventConfig)
    {
        RankAndTimePromise promise = new RankAndTimePromise(raceEventConfig);

        LoginAndExecute(() =>
        {
            InternalGetCurrentRank(raceEventConfig,
                (int rank, float newTime) => { promise.SetRankAndTime(rank, newTime); });
        }, null);

        return promise;
    }

    private static void InternalGetCurrentRank(RaceEventConfig raceEvent, OnRankAndTimeRecieved onSuccess)
    {
        Debug.Log("Getting current rank for " + raceEvent.InternalName);

        var request = new GetLeaderboardAroundPlayerRequest
        {
            StatisticName = raceEvent.InternalName,
            MaxResultsCount = 1
        };

        PlayFabClientAPI.GetLeaderboardAroundPlayer(request, (GetLeaderboardAroundPlayerResult result) =>
            {
                // With no entry the success callback never runs, so the promise stays without a
                // result.
                if (result.Leaderboard.Count < 1)
                {
                    Debug.Log("Not ranked in leaderboard " + raceEvent.InternalName + ".");
                    return;
                }

                PlayerLeaderboardEntry entry = result.Leaderboard[0];
                Debug.Log("Got leaderboard entry for " + raceEvent.InternalName + ". At position " + (entry.Position + 1));
                // Position counts from zero, so position 0 becomes rank 1.
                onSuccess(entry.Position + 1, LeaderboardValueToRaceTime(entry.StatValue));
            }, (PlayFabError error) =>
            {
                Debug.LogError("Failed to get player rank for event " + raceEvent.InternalName + ". " + error.ErrorMessage);
            }
        );
    }

    public delegate void OnRankAndTimeRecieved(int newRank, float newTime);

    /// <summary>
    /// Negating makes shorter times larger values, and scaling by 10000 keeps four decimal places:
    /// 12.34567 s becomes -123456.7, which the cast truncates to -123456.
    /// </summary>
    private static int RaceTimeToLeaderboardValue(float raceTime)
    {
        return (int)(raceTime * -10000);
    }

    /// <summary>
    /// Reverses the conversion: -123456 / -10000 gives 12.3456 s.
    /// </summary>
    private static float LeaderboardValueToRaceTime(int leaderboardValue)
    {
        return leaderboardValue / -10000f;
    }

    private static void LoginAndExecute(Action onSuccess, Action onFailure)
    {
        // When already logged in, the action runs now and is not queued.
        if (PlayFabClientAPI.IsClientLoggedIn())
        {
            onSuccess();
            return;
        }

        // Queued before the in-flight check so that every caller waits on the same login.
        _onLoginActions.Add(new KeyValuePair<Action, Action>(onSuccess, onFailure));

        if (_isLoggingIn)
        {
            return;
        }

        _isLoggingIn = true;

        Debug.Log("Logging in to PlayFab");

        var request = new LoginWithAndroidDeviceIDRequest
        {
            CreateAccount = true,
            AndroidDeviceId = SystemInfo.deviceUniqueIdentifier,
            AndroidDevice = SystemInfo.deviceModel,
            OS = SystemInfo.operatingSystem,
        };

        PlayFabClientAPI.LoginWithAndroidDeviceID(request, LoginSuccess, LoginFailure);
    }

    private static void LoginFailure(PlayFabError playFabError)
    {
        _isLoggingIn = false;
        Debug.LogError("Failed to login in: " + playFabError.ErrorMessage);

        // Copy then clear before invoking, so any action that queues new work during the loop adds
        // it to a fresh list rather than the one being iterated.
        var actions = _onLoginActions.ToArray();
        _onLoginActions.Clear();

        foreach (var pair in actions)
        {
            pair.Value?.Invoke();
        }
    }

    private static void LoginSuccess(LoginResult loginResult)
    {
        _isLoggingIn = false;

        Debug.Log("Logged in to PlayFab");
        PlayFabId = loginResult.PlayFabId;

        // Same copy-then-clear as on failure; PlayFabId is set first so queued actions can read
        // it.
        var actions = _onLoginActions.ToArray();
        _onLoginActions.Clear();

        foreach (var pair in actions)
        {
            pair.Key?.Invoke();
        }
    }
}
