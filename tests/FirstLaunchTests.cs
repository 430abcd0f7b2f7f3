/*
 * Runs a fresh player with no save through the whole first launch, from the language choice and
 * tutorial race to buying a vehicle, then photo mode and customisation, and checks the printed
 * screens, the save file and the preferences. A second run on the same data folder must open
 * straight onto the garage. The theory writes an empty or cut-off save file first and expects a
 * new game that rewrites the save at version 5.
 */
using System.IO;
using System.Linq;
using Xunit;

public class FirstLaunchTests
{
    [Fact]
    public void FirstLaunchPlaysTheTutorialAndBuysAVehicleThenTheGarageOpensStraightAway()
    {
        var player = new Player();
        // IndexOf is looked up again after each insertion, so the shifting indices do no harm. The
        // last insert lands two commands past the final ButtonPressed, which is after its "wait 5"
        // and before "down Shop".
        var commands = Player.Tutorial.Concat(Player.PhotoThenCustomise).ToList();
        commands.Insert(1, "screen");
        commands.Insert(commands.IndexOf("down Tap"), "screen");
        commands.Insert(commands.IndexOf("down Quit"), "screen");
        commands.Insert(commands.LastIndexOf("call InGameTutorialUI.ButtonPressed") + 2, "screen");
        var output = player.Run(commands.ToArray());

        Assert.Contains("Downloading expansion file", output);
        Assert.Contains("Language(Clone)/buttonText: Français", output);
        Assert.Contains("benchmark_result", output);
        Assert.Contains("InGameTutorialUI/message: Welcome!", output);
        Assert.Contains("RaceFinishedUI/positionArea/positionText:", output);
        Assert.DoesNotContain("PrizeArea", output);
        Assert.Contains("currencyUIElement/valueText: 6,000", output);
        Assert.DoesNotContain("Exception", output);
        var save = player.Save;
        Assert.Equal("BMW_M4_Motorsport", (string)save["_vehicleManagerSaveData"]["_vehicleSaveData"][0]["_vehicleName"]);
        // The 6,000 shown before buying, less the 5,000 spent, leaves 1,000 in the save.
        Assert.Equal(6000 - 5000, (int)save["_currencyManagerSaveData"]["_currencyAmount"]);
        Assert.Contains("Startup", save["_tutorialManagerSaveData"]["_seenTutorials"].Select(t => (string)t));
        Assert.Equal(40, (float)player.Prefs["IXVIVANRacer/BenchmarkResult"]);
        player.AssertPhotoAndColourOf(output, "BMW_M4_Motorsport", "BMW M4 Motorsport");

        // This second run reuses the same data folder, so it starts from the save and preferences
        // the first run left.
        var second = player.Run("wait 10", "screen");
        Assert.DoesNotContain("tutorial_race_started", second);
        Assert.DoesNotContain("Language(Clone)", second);
        Assert.Contains("VehicleLogo/vehicleSubName: Motorsport", second);
    }

    [Theory]
    [InlineData("")]
    [InlineData("{\"_version\":")]
    public void AnEmptyOrBrokenSaveFileStartsANewGame(string saved)
    {
        var player = new Player();
        File.WriteAllText(Path.Combine(player.Data, "save.dat"), saved);
        var output = player.Run("wait 3", "screen");

        Assert.Contains("Language(Clone)/buttonText: English", output);
        Assert.DoesNotContain("Exception", output);
        Assert.Equal(5, (int)player.Save["_version"]);
    }
}
