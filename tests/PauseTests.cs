/*
 * Pauses a race with the back key and also exits through the pause screen, using RaceTests.ToRace
 * to get there. The lap-time text read from each screen shows the clock frozen while paused and
 * through the resume countdown, then moving again.
 */
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

public class PauseTests
{
    /// <summary>
    /// Takes the first lapTimeText value in a screen, or an empty string when there is none.
    /// </summary>
    static string LapTime(string screen) => Regex.Match(screen, @"lapTimeText: (\S+)").Groups[1].Value;

    [Fact]
    public void TheBackKeyPausesTheRaceAndResumesItAfterACountdown()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" });
        var toRace = RaceTests.ToRace("Park Sprint");
        var commands = toRace.Concat(new[] { "key Escape", "wait 1", "screen", "wait 3", "screen", "key Escape", "wait 1", "screen", "wait 5", "screen", "key Escape", "wait 1", "down Exit", "up Exit" });
        var output = player.Run(commands.ToArray());
        var screens = output.Split("--\n");

        Assert.Contains("PauseUI/Music/Label: Music", screens[2]);
        Assert.Contains("PauseUI/SoundEffects/Label: Sound effects", screens[2]);
        Assert.Equal(LapTime(screens[2]), LapTime(screens[3]));
        Assert.Contains("CountdownUI/numberText: 3", screens[4]);
        Assert.Equal(LapTime(screens[2]), LapTime(screens[4]));
        Assert.DoesNotContain("PauseUI", screens[5]);
        Assert.NotEqual(LapTime(screens[2]), LapTime(screens[5]));
        // The race's start (event_quit's value) stays the game time it began at, before its first screen.
        var start = float.Parse(Regex.Match(output, @"event_quit:\S+ (\S+)").Groups[1].Value, System.Globalization.CultureInfo.InvariantCulture);
        // The upper bound is the sum of ToRace's waits, 8+2+2+3+2+10 = 27 s. c[5..] drops the
        // "wait " prefix.
        Assert.InRange(start, 0, toRace.Where(c => c.StartsWith("wait")).Sum(c => float.Parse(c[5..])));
    }

    [Fact]
    public void ExitFromThePauseScreenReturnsToTheGarageWithNothingAwarded()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, 1000);
        var output = player.Run(RaceTests.ToRace("Park Sprint").Concat(new[] { "key Escape", "wait 1", "down Exit", "up Exit", "wait 5", "screen" }).ToArray());

        Assert.Contains("event_quit:event_name=Park_Race_Forwards", output);
        // The third chunk is the screen taken after exiting, because ToRace supplies the two
        // before it.
        Assert.Contains("GarageUI/VehicleLogo/vehicleSubName: Motorsport", output.Split("--\n")[2]);
        var save = player.Save;
        Assert.Equal(1000, (int)save["_currencyManagerSaveData"]["_currencyAmount"]);
        // Points plus plays must be 0 for every kept result. With SavedGame's empty list, this
        // also passes when no result was written.
        Assert.All(save["_raceResultsManagerSaveData"]["_eventResultsSaveData"], result => Assert.Equal(0, (int)result["_points"] + (int)result["_numberOfTimesPlayed"]));
        Assert.DoesNotContain("Exception", output);
    }
}
