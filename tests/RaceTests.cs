/*
 * Races events through the player and checks the event list, event info, race display, results
 * screen, save and leaderboard.json. It also checks in-process the prize, points and unlock rules
 * read from RaceEventConfigs. Leaderboard entries are keyed by a hash of the device identifier set
 * through Device, and each holds a lap time as a negative score.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

public class RaceTests
{
    // From the garage into a race: the event's button in the list, its info (on screen), its Race button, the vehicle
    // selection's Race, two taps on the intro cameras, the accelerator held through the countdown and 10 s of racing.
    internal static string[] ToRace(string eventName) => new[]
    {
        "wait 8", "down Race", "up Race", "wait 2", $"down Button {eventName}", $"up Button {eventName}", "wait 2", "screen",
        "down Info/Race", "up Info/Race", "wait 3", "down VehicleSelection/Race", "up VehicleSelection/Race", "wait 2",
        "down Skip", "up Skip", "down Skip", "up Skip", "down Accelerate", "wait 10", "screen",
    };

    [Fact]
    public void AnEventRacedToTheFinishKeepsItsPrizePointsAndBestLap()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, 1000).Device("deviceUniqueIdentifier", "phone");
        // The player's leaderboard key is the first 16 hex characters (8 bytes) of the SHA-256 of
        // the device identifier, in upper case as Convert.ToHexString writes it.
        var me = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes("phone"))).Substring(0, 16);
        // Raced once before, best lap 60 s; the leaderboard holds a 30 s lap of this player's and a rival's 20 s.
        var save = player.Save;
        save["_raceResultsManagerSaveData"]["_eventResultsSaveData"] =
            JArray.Parse("[{ '_eventName': 'Park_Race_Forwards', '_bestLapTime': 60, '_seenUnlock': true, '_numberOfTimesPlayed': 1 }]");
        File.WriteAllText(Path.Combine(player.Data, "save.dat"), save.ToString());
        var leaderboard = Path.Combine(player.Data, "leaderboard.json");
        // Scores are lap seconds times -10000, so 30 s is -300000 and 20 s is -200000. The rival's
        // higher score ranks first and puts this player second.
        File.WriteAllText(leaderboard, $"{{ '{me}': {{ 'Park_Race_Forwards': -300000 }}, 'rival': {{ 'Park_Race_Forwards': -200000 }} }}");

        var output = player.Run(ToRace("Park Sprint").Concat(new[] { "wait 40", "screen", "down Quit", "up Quit", "wait 6", "down Race", "up Race", "wait 2", "screen" }).ToArray());
        var screens = output.Split("--\n");

        // The best lap shown is the leaderboard's 30 s, not the 60 s kept in the save.
        Assert.Contains("Info/bestLapTimeText: Best lap: 0:30.000", screens[0]);
        Assert.Contains("Info/rankText: World rank: 2", screens[0]);
        // A four-car race of two laps shows three name tags.
        Assert.Matches(@"positionArea/positionText: \d/4", screens[1]);
        Assert.Contains("lapArea/lapText: 1/2", screens[1]);
        Assert.Equal(3, Regex.Matches(screens[1], "NameTag").Count);
        int place = int.Parse(Regex.Match(screens[2], @"RaceFinishedUI/positionArea/positionText: (\d)").Groups[1].Value);
        var lap = Regex.Match(screens[2], @"RaceFinishedUI/timeText: (\S+)").Groups[1].Value;
        Assert.Equal(4, Regex.Matches(screens[2], @"Row\(Clone\)/pointsText").Count);
        Assert.Contains($"Row(Clone)/playerNameText: You", screens[2]);
        Assert.Contains("worldRankUI/rankText: 1", screens[2]);
        save = player.Save;
        // The prize follows the place, so third place leaves 1000 + 500 = 1500 coins, and the
        // points are 7 minus the place, 4 for third.
        Assert.Equal(1000 + new[] { 2000, 1000, 500, 200 }[place - 1], (int)save["_currencyManagerSaveData"]["_currencyAmount"]);
        var result = save["_raceResultsManagerSaveData"]["_eventResultsSaveData"][0];
        Assert.Equal(7 - place, (int)result["_points"]);
        Assert.Equal(2, (int)result["_numberOfTimesPlayed"]);
        // The leaderboard entry is rewritten from the new best lap, so a 25.5 s lap would be
        // stored as -255000.
        Assert.Equal((int)((float)result["_bestLapTime"] * -10000), (int)JObject.Parse(File.ReadAllText(leaderboard))[me]["Park_Race_Forwards"]);
        Assert.Contains($"Button Park Sprint/EventInfo(Clone)/bestLapTimeText: Best lap: {lap}", screens[3]);
        // Winning is expected to unlock one more event than any other place.
        Assert.Contains($"unlockedEventCountText: {(place == 1 ? 3 : 2)}/6 unlocked", screens[3]);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void AnEventUnlockedByPointsOpensAndRacesBackwardsWithItsRacers()
    {
        // Six and four points make a total of 10, which the checks expect to open the reverse
        // event as the fourth of six.
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, 0, "Park_Race_Forwards=6,Park_TimeTrial_Forwards=4");
        var screens = player.Run(ToRace("Park Reverse")).Split("--\n");

        Assert.Contains("unlockedEventCountText: 4/6 unlocked", screens[0]);
        Assert.Contains("Info/eventTypeText: Reverse Race", screens[0]);
        Assert.Contains("Info/lapCountText: 3 laps", screens[0]);
        Assert.Matches(@"positionArea/positionText: \d/6", screens[1]);
        Assert.Contains("lapArea/lapText: 1/3", screens[1]);
        Assert.Equal(5, Regex.Matches(screens[1], "NameTag").Count);
    }

    [Fact]
    public void ALockedEventShowsThePointsItNeedsAndDoesNotOpenInAListReopenedAtOnce()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, 0, "Park_Race_Forwards=6,Park_TimeTrial_Forwards=4");
        // The list is closed and reopened after only half a second before the locked event is
        // tapped, and its info panel must not open.
        var output = player.Run("wait 8", "down Race", "up Race", "wait 2", "key Escape", "wait 0.5", "down Race", "up Race", "wait 2", "down Button Beach Championship", "up Button Beach Championship", "wait 2", "screen");

        Assert.Contains("Button Beach Championship/EventInfo(Clone)/racePointsText: 20 points to unlock", output);
        Assert.DoesNotContain("EventInfo/Info/", output);
    }

    [Theory]
    [InlineData(1, 2000, 6)]
    [InlineData(2, 1000, 5)]
    [InlineData(3, 500, 4)]
    [InlineData(4, 200, 3)]
    [InlineData(6, 200, 1)]
    public void ThePlaceGivesItsShareOfThePrizeInHundredsAndItsPoints(int place, int prize, int points)
    {
        // Runs in-process on the event config without starting the player.
        var config = RaceEventConfigs.Instance.GetConfig("Park_Race_Forwards");
        // Place 6 earns the same 200 as place 4, while the points keep falling as 7 minus the
        // place, down to 1.
        Assert.Equal(prize, config.GetCurrencyRewardForPlace(place));
        Assert.Equal(points, new UnityEngine.GameObject().AddComponent<RaceResultsManager>().GetNumberOfPointsForPosition(config, place));
    }

    [Theory]
    [InlineData(2, 1)]
    [InlineData(3, 2)]
    [InlineData(9, 3)]
    [InlineData(20, 6)]
    public void EventsUnlockOnceTheTotalOfTheirPointsIsReached(int points, int unlocked)
    {
        var results = new UnityEngine.GameObject().AddComponent<RaceResultsManager>();
        var saveData = RaceResultsManagerSaveData.Default;
        // The total is split over two events, with the odd point going to the second: 9 gives 4
        // and 5. This way only the total decides how many events unlock.
        foreach (var (eventName, share) in new[] { ("Park_Race_Forwards", points / 2), ("Park_TimeTrial_Forwards", points - points / 2) })
            saveData._eventResultsSaveData.Add(new RaceResultsManagerSaveData.RacePointsManagerEventSaveData { _eventName = eventName, _points = share });
        results.Initialize(saveData);

        // IsEventUnlocked is passed as the predicate, so the count is the number of configs it
        // accepts.
        Assert.Equal(unlocked, RaceEventConfigs.Instance.Configs.Count(results.IsEventUnlocked));
    }
}
