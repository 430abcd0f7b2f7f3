/*
 * Runs the game with scripted input and console commands, then checks the printed screens, the
 * save file and the preferences. The garage test changes vehicles, currency, race points,
 * tutorials and a picker setting, then saves. DeleteSave must then remove the save and preferences
 * and quit. The race test records a ghost of the human's car in the tutorial race and finishes the
 * race in a chosen position.
 */
using System.IO;
using System.Linq;
using Xunit;

public class ConsoleTests
{
    [Fact]
    public void TheGarageCommandsChangeTheSavedGameAndDeleteSaveWipesItAndQuits()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" });
        // Commands run in order. The reset commands come after the screen dump, so the dump shows
        // 700 and 50 while the save shows the reset values.
        var output = player.Run("wait 8", "console AddVehicle BMW_X6_M", "wait 1", "point BMW_X6_M_Garage(Clone)", "console AddCurrency 700",
            "console AwardRacePoints Park_Race_Forwards 50", "wait 1", "screen", "console ResetCurrency", "console ResetTutorials",
            "down Customise", "up Customise", "wait 3", "console ColourPickerUpdateOnlyOnDragRelease true", "console ColourPickerUpdateOnlyOnDragRelease",
            "console Save", "wait 1");

        Assert.Contains("currencyUIElement/valueText: 700", output);
        Assert.Contains("racePointsUIElement/valueText: 50", output);
        // ColourPickerUpdateOnlyOnDragRelease with no value prints the value it has, which was set
        // to true just before.
        Assert.Contains("ColourPickerUpdateOnlyOnDragRelease = True", output);
        Assert.DoesNotContain("Exception", output);
        Assert.DoesNotContain("no active object", output);
        var save = player.Save;
        Assert.Equal(new[] { "BMW_M4_Motorsport", "BMW_X6_M" }, save["_vehicleManagerSaveData"]["_vehicleSaveData"].Select(v => (string)v["_vehicleName"]));
        Assert.Equal(0, (int)save["_currencyManagerSaveData"]["_currencyAmount"]);
        Assert.Equal(50, (int)save["_raceResultsManagerSaveData"]["_eventResultsSaveData"].Single(e => (string)e["_eventName"] == "Park_Race_Forwards")["_points"]);
        Assert.Empty(save["_tutorialManagerSaveData"]["_seenTutorials"]);

        // No "--" separator appears because DeleteSave quits before the screen command can print.
        Assert.DoesNotContain("--", player.Run("wait 1", "console DeleteSave", "screen"));
        Assert.False(File.Exists(Path.Combine(player.Data, "save.dat")));
        Assert.Empty(player.Prefs);
    }

    [Fact]
    public void TheRaceCommandsRecordTheCarAndCompleteTheRace()
    {
        var player = new Player();
        // The Record button starts recording the car, Save stores it as the gold ghost, and
        // CompleteRace 2 ends the race in second place.
        var output = player.Run("wait 3", "down English", "up English", "wait 20", "down Tap", "up Tap", "wait 5", "down Accelerate", "wait 3",
            "console RecordVehicle", "down Record", "up Record", "wait 2", "screen", "down Save", "up Save", "console CompleteRace 2", "wait 5", "screen");

        Assert.Contains("Recorder/recordButtonText: Stop", output);
        Assert.True(new FileInfo(Path.Combine(player.Data, "GhostRecordings", "Tutorial", "gold.bytes")).Length > 0);
        Assert.Contains("RaceFinishedUI/positionArea/positionText: 2nd", output);
        Assert.DoesNotContain("Exception", output);
    }
}
