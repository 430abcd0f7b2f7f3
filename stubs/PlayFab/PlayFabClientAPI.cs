// Stand-in for the PlayFab client SDK (PlayFab, PlayFab.ClientModels): the leaderboard server is leaderboard.json in
// the data folder (player id -> statistic name -> value; higher is better); every answer comes on a later frame.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using PlayFab.ClientModels;
using UnityEngine;

namespace PlayFab
{
    public class PlayFabError
    {
        public string ErrorMessage;
    }

    public static class PlayFabClientAPI
    {
        static string _playFabId;

        static string FilePath => Path.Combine(Application.DataPath, "leaderboard.json");

        public static bool IsClientLoggedIn() => _playFabId != null;

        /// <summary>
        /// Every login succeeds: CreateAccount is ignored and errorCallback is never called.
        /// PlayFab reports an error when CreateAccount is false and no account exists.
        /// </summary>
        public static void LoginWithAndroidDeviceID(LoginWithAndroidDeviceIDRequest request, Action<LoginResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            Later(() =>
            {
                _playFabId = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(request.AndroidDeviceId ?? ""))).Substring(0, 16);
                resultCallback(new LoginResult { PlayFabId = _playFabId });
            });
        }

        /// <summary>
        /// Keeps the higher of the old and new values and never calls errorCallback. On PlayFab,
        /// aggregation is set per statistic on the server.
        /// </summary>
        public static void UpdatePlayerStatistics(UpdatePlayerStatisticsRequest request, Action<UpdatePlayerStatisticsResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var player = LoggedInPlayer();
            Later(() =>
            {
                var players = Load();
                if (!players.TryGetValue(player, out var stats)) players[player] = stats = new Dictionary<string, int>();
                foreach (var update in request.Statistics)
                    stats[update.StatisticName] = stats.TryGetValue(update.StatisticName, out var old) ? Math.Max(old, update.Value) : update.Value;
                File.WriteAllText(FilePath, JsonConvert.SerializeObject(players, Formatting.Indented));
                resultCallback(new UpdatePlayerStatisticsResult());
            });
        }

        /// <summary>
        /// Returns only the caller's own entry, or an empty list if it has none, and ignores
        /// MaxResultsCount. PlayFab returns up to that many neighbouring players.
        /// </summary>
        public static void GetLeaderboardAroundPlayer(GetLeaderboardAroundPlayerRequest request, Action<GetLeaderboardAroundPlayerResult> resultCallback, Action<PlayFabError> errorCallback)
        {
            var player = LoggedInPlayer();
            Later(() =>
            {
                var players = Load();
                var result = new GetLeaderboardAroundPlayerResult { Leaderboard = new List<PlayerLeaderboardEntry>() };
                if (players.TryGetValue(player, out var stats) && stats.TryGetValue(request.StatisticName, out var value))
                    result.Leaderboard.Add(new PlayerLeaderboardEntry
                    {
                        Position = players.Values.Count(s => s.TryGetValue(request.StatisticName, out var other) && other > value),
                        StatValue = value
                    });
                resultCallback(result);
            });
        }

        static string LoggedInPlayer() => _playFabId ?? throw new InvalidOperationException("Must be logged in to call this method");

        static Dictionary<string, Dictionary<string, int>> Load() => File.Exists(FilePath)
            ? JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, int>>>(File.ReadAllText(FilePath))
            : new Dictionary<string, Dictionary<string, int>>();

        static void Later(Action answer)
        {
            int frame = Time.frameCount;
            Action tick = null;
            tick = () =>
            {
                if (Time.frameCount == frame) return;
                Engine.OnUpdate -= tick;
                answer();
            };
            Engine.OnUpdate += tick;
        }
    }
}

namespace PlayFab.ClientModels
{
    public class LoginWithAndroidDeviceIDRequest
    {
        public bool? CreateAccount;
        public string AndroidDeviceId;
        public string AndroidDevice;
        public string OS;
    }

    public class LoginResult
    {
        public string PlayFabId;
    }

    public class StatisticUpdate
    {
        public string StatisticName;
        public int Value;
    }

    public class UpdatePlayerStatisticsRequest
    {
        public List<StatisticUpdate> Statistics;
    }

    public class UpdatePlayerStatisticsResult { }

    public class GetLeaderboardAroundPlayerRequest
    {
        public string StatisticName;
        public int? MaxResultsCount;
    }

    public class GetLeaderboardAroundPlayerResult
    {
        public List<PlayerLeaderboardEntry> Leaderboard;
    }

    public class PlayerLeaderboardEntry
    {
        public int Position;
        public int StatValue;
    }
}
