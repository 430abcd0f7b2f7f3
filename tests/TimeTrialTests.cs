/*
 * Tests time trials in two ways: scripted Player runs that race against goal ghosts or record a
 * new gold ghost, and direct checks of goal selection, prizes and points, shipped goal times, and
 * the recording format and playback. The scripted runs share ToGoals and a save built by Player().
 * The direct tests create Unity objects, or change Application.DataPath, and undo each change in a
 * finally block.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit runs tests in the same collection one at a time, which matters because these tests change
/// static state such as Application.DataPath.
/// </summary>
[Collection("Engine")]
public class TimeTrialTests
{
    /// <summary>
    /// Ghost looks up the ghost car by name; when it is absent the output line starts with NoGhost,
    /// so counting those lines counts the checks that found no ghost.
    /// </summary>
    const string Ghost = "point BMW_M4_Motorsport_InGame(Clone)", NoGhost = "point: no active object BMW_M4_Motorsport_InGame(Clone)";

    // From the garage to the park time trial's goals, with race points enough to unlock it.
    static string[] ToGoals(params string[] then) => new[]
    {
        "wait 10", "down Race", "up Race", "wait 3", "down Button Park Lap", "up Button Park Lap", "wait 2", "down Info/Race",
        "up Info/Race", "wait 2", "down VehicleSelection/Race", "up VehicleSelection/Race", "wait 10",
    }.Concat(then).ToArray();

    static Player Player() => new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, points: "Park_Race_Forwards=6");

    [Fact]
    public void ATimeTrialAgainstGoldFinishedLateShowsSilverThenGivesItsMedalPrizeAndPoints()
    {
        var player = Player();
        // The Gold run holds accelerate for 6 s, lifts for 1 s, then accelerates again. The Bronze
        // rerun after Restart lifts for 6 s instead.
        var output = player.Run(ToGoals("screen", "down Gold", "up Gold", Ghost, "down Accelerate", "wait 6", "up Accelerate", "wait 1",
            "down Accelerate", "wait 9.5", "screen", Ghost, "wait 20", "screen", "down RaceFinishedUI/Restart", "up RaceFinishedUI/Restart", "wait 1",
            "down Bronze", "up Bronze", "down Accelerate", "wait 3", "up Accelerate", "wait 6", "down Accelerate", "wait 11.5", "screen", "wait 20", "screen"));
        var screens = output.Split("--\n");

        foreach (var goal in new[] { "goalName: Bronze", "targetTime: 0:15.999", "targetTime: 0:14.483", "goalName: Gold", "targetTime: 0:12.249", "goalName: No goal" })
            Assert.Contains("TimeTrialGoalSelectUI/Goal(Clone)/" + goal, output);
        Assert.Contains("TimeTrialUI/goalArea/goalNameText: Silver", output);
        Assert.Contains("TimeTrialUI/goalArea/goalLapTimeText: 0:14.483", output);
        // Exactly one of the Ghost checks may find no ghost car.
        Assert.Single(output.Split('\n'), line => line.StartsWith(NoGhost));
        // 0:14.233 is under the 0:14.483 Silver time shown in the bar, so Silver is the goal
        // achieved. It is worth the 1,500 coins and 4 points asserted below.
        Assert.Contains("RaceFinishedUI/timeText: 0:14.233", output);
        Assert.Contains("RaceFinishedUI/timeTrialGoalAchievedArea/timeTrialGoalAchievedName: Silver", output);
        Assert.Contains("currencyUIElement/valueText: 1,500", output);
        // In the Bronze rerun, screens[3] shows a lap time of 0:16 with no goal name. The finish
        // in screens[4] at 0:17 names no goal achieved.
        Assert.DoesNotContain("goalNameText", screens[3]);
        Assert.Contains("TimeTrialUI/lapTimeText: 0:16.", screens[3]);
        Assert.Contains("RaceFinishedUI/timeText: 0:17.", screens[4]);
        Assert.DoesNotContain("timeTrialGoalAchieved", screens[4]);
        Assert.DoesNotContain("Exception", output);
        var save = player.Save;
        Assert.Equal(1500, (int)save["_currencyManagerSaveData"]["_currencyAmount"]);
        // The points are read from the time trial event's own results entry; Single also fails if
        // that entry appears twice.
        Assert.Equal(4, (int)save["_raceResultsManagerSaveData"]["_eventResultsSaveData"].Single(e => (string)e["_eventName"] == "Park_TimeTrial_Forwards")["_points"]);
    }

    [Fact]
    public void ARecordedRunIsSavedAsGoldAndItsGhostRacesInsteadOfTheShippedOne()
    {
        var player = Player();
        var output = player.Run(ToGoals("console RecordVehicle", "down Recorder/Record", "up Recorder/Record", "down No goal", "up No goal",
            "down Accelerate", "wait 6", "up Accelerate", "wait 3", "down Accelerate", "wait 30", "down Recorder/Save", "up Recorder/Save",
            "down Recorder/Close", "up Recorder/Close", "down RaceFinishedUI/Restart", "up RaceFinishedUI/Restart", "wait 1",
            "down Gold", "up Gold", "down Accelerate", "wait 18", Ghost, "screen", "wait 5", Ghost));

        // The saved recording is written as gold.bytes in a folder named for the event, under
        // GhostRecordings in the player's data folder.
        var file = Path.Combine(player.Data, "GhostRecordings", "Park_TimeTrial_Forwards", "gold.bytes");
        var recording = new VehicleRecording(File.ReadAllBytes(file));
        Assert.Equal("BMW_M4_Motorsport", recording.VehicleName);
        Assert.InRange(recording.TotalRaceTime, 15f, 18f);
        var lines = output.Split('\n');
        Assert.Single(lines, line => line.StartsWith(NoGhost));
        // The only missing-ghost line must come after the first "--" line. So the check before
        // "screen" found the ghost and only the later check did not.
        Assert.True(Array.FindIndex(lines, line => line.StartsWith(NoGhost)) > Array.FindIndex(lines, line => line.StartsWith("--")));
        Assert.Contains("RaceFinishedUI/timeTrialGoalAchievedArea/timeTrialGoalAchievedName: Gold", output);
        Assert.DoesNotContain("Exception", output);
    }

    /// <summary>
    /// Builds a config with only its goal times set. By the cases below they are given slowest
    /// first: 50 is Bronze, 45 Silver and 40 Gold.
    /// </summary>
    static RaceEventConfig Config(params float[] goalTimes) => Build.Set(new RaceEventConfig(), "_timeTrialGoalTimes", goalTimes);

    /// <summary>
    /// A time at or under a goal time meets it. 40 is still Gold, while 40.01 misses Gold but meets
    /// Silver's 45. 45.5 meets only Bronze's 50, and 50.5 meets none.
    /// </summary>
    [Theory]
    [InlineData(12f, "Gold")]
    [InlineData(40f, "Gold")]
    [InlineData(40.01f, "Silver")]
    [InlineData(45.5f, "Bronze")]
    [InlineData(50.5f, "None")]
    public void TheGoalAchievedIsTheFastestWhoseTimeWasMet(float time, string goal) =>
        Assert.Equal(Enum.Parse<TimeTrialGoal>(goal), Config(50, 45, 40).GetGoalAchieved(time));

    [Theory]
    [InlineData("Gold", 3000, 6)]
    [InlineData("Silver", 1500, 4)]
    [InlineData("Bronze", 700, 2)]
    [InlineData("None", 0, 0)]
    public void EachGoalHasItsPrizeInWholeHundredsAndItsShareOfThePoints(string name, int prize, int points)
    {
        var goal = Enum.Parse<TimeTrialGoal>(name);
        var config = RaceEventConfigs.Instance.GetConfig("Park_TimeTrial_Forwards");
        // RaceResultsManager is a component, so it goes on a temporary GameObject that is
        // destroyed in finally even when an assertion fails.
        var results = new GameObject("Results").AddComponent<RaceResultsManager>();
        try
        {
            // The prizes come from the shipped Park_TimeTrial_Forwards config, so these rows pin
            // that event's data.
            Assert.Equal(prize, config.GetCurrencyRewardForTimeTrialGoalAchieved(goal));
            Assert.Equal(points, results.GetNumberOfPointsForTimeTrialGoalAchieved(config, goal));
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(results.gameObject);
        }
    }

    [Fact]
    public void TheShippedGhostsFinishInTheirEventsGoalTimes()
    {
        var data = Application.DataPath;
        // Points the static DataPath at a new, empty temporary folder for the whole loop; the
        // finally block restores it for other tests.
        Application.DataPath = Directory.CreateTempSubdirectory("racer-").FullName;
        try
        {
            foreach (var config in RaceEventConfigs.Instance.Configs.Where(c => c.EventType == EventType.TimeTrial))
            {
                var times = config.TimeTrialGoalTimes;
                // Rebuilding the goal times from recordings must give back exactly the stored
                // times, and every time must be positive.
                config.UpdateSavedGoalTimesFromRecordings();
                Assert.Equal(times, config.TimeTrialGoalTimes);
                Assert.All(times, time => Assert.True(time > 0));
            }
        }
        finally
        {
            Application.DataPath = data;
        }
    }

    /// <summary>
    /// Writes an int version and the name (BinaryWriter adds a length prefix), then every frame's
    /// floats back to back.
    /// </summary>
    static byte[] Recording(int version, params float[][] frames)
    {
        var stream = new MemoryStream();
        var writer = new BinaryWriter(stream);
        writer.Write(version);
        writer.Write("Audi_R8_LMS");
        foreach (var value in frames.SelectMany(frame => frame)) writer.Write(value);
        return stream.ToArray();
    }

    [Fact]
    public void ARecordingSavesAndLoadsItsFramesAndPlacesTheGhostBetweenThemRelativeToTheTrack()
    {
        // The expected results fit each nine-float frame being: time, local x y z, a rotation
        // quaternion, and steer. Frame one is at 1 s at the origin, unrotated, steering -1. Frame
        // two is at 3 s at (10,0,20), turned 90° about y, steering 1.
        var bytes = Recording(1001, new[] { 1f, 0, 0, 0, 0, 0, 0, 1, -1 }, new[] { 3f, 10, 0, 20, 0, 0.7071068f, 0, 0.7071068f, 1 });
        var file = Path.GetTempFileName();
        new VehicleRecording(bytes).Save(file);
        var recording = new VehicleRecording(file);
        // Saving must write back exactly the bytes that were loaded.
        Assert.Equal(bytes, File.ReadAllBytes(file));
        File.Delete(file);
        // Length counts the two frames, and the total race time equals the last frame's time, 3.
        Assert.Equal(("Audi_R8_LMS", 2, 3f), (recording.VehicleName, recording.Length, recording.TotalRaceTime));

        var track = new GameObject("Track");
        track.transform.position = new Vector3(100, 0, 0);
        track.transform.rotation = Quaternion.Euler(0, 90, 0);
        var car = new GameObject("Car");
        // The object is inactive while the component is added, so Unity holds back Vehicle's Awake
        // and OnEnable until _humanIndicator is set.
        car.SetActive(false);
        var vehicle = Build.Set(car.AddComponent<Vehicle>(), "_humanIndicator", new GameObject("Indicator"));
        car.SetActive(true);
        try
        {
            // The track's 90° turn maps local (x, z) to (z, -x), then adds 100 to x. Time 0 holds
            // the first frame: (100,0,0), yaw 90, steer -1. Time 2 is halfway: local (5,0,10)
            // becomes (110,0,-5), with yaw 45+90=135 and steer 0. Time 9 holds the last frame:
            // (120,0,-10), yaw 180, steer 1.
            foreach (var (time, x, z, yaw, steer) in new[] { (0f, 100f, 0f, 90f, -1f), (2f, 110f, -5f, 135f, 0f), (9f, 120f, -10f, 180f, 1f) })
            {
                recording.ApplyToVehicle(track.transform, vehicle, time);
                // Vector3 equality in Unity is approximate, so small rounding from the rotation
                // still matches.
                Assert.True(new Vector3(x, 0, z) == car.transform.position);
                Assert.Equal(yaw, car.transform.rotation.eulerAngles.y, 3);
                Assert.Equal(steer, vehicle.SteerInput, 3);
            }
        }
        finally
        {
            UnityEngine.Object.DestroyImmediate(track);
            UnityEngine.Object.DestroyImmediate(car);
        }
        // A recording with version 1000, a name and no frames must be refused with
        // InvalidOperationException.
        Assert.Throws<InvalidOperationException>(() => new VehicleRecording(Recording(1000)));
    }
}
