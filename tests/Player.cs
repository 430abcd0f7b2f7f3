/*
 * Each test builds a Player, can seed its data folder with SavedGame and Device, then calls Run
 * one or more times on that same folder, so saves and preferences carry from one run to the next.
 * Save and Prefs parse the files the player left behind for the tests to inspect. The command
 * arrays are shared scripts for the tutorial and the garage.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

// Starts the built player (host) as its own process on a fresh data folder, feeds it commands, and hands back what it
// printed and what it saved.
sealed class Player
{
    /// <summary>
    /// A new temporary folder per instance, so tests never share a save.
    /// </summary>
    public readonly string Data = Directory.CreateTempSubdirectory("racer-").FullName;
    /// <summary>
    /// These variables are copied into the child process on every Run.
    /// </summary>
    public readonly Dictionary<string, string> Environment = new Dictionary<string, string>();

    /// <summary>
    /// The accelerator is pressed and never released through the tutorial race, and the tutorial
    /// popups are dismissed by calling their handlers directly.
    /// </summary>
    public static readonly string[] Tutorial =
    {
        "wait 3", "down English", "up English", "wait 20", "down Tap", "up Tap", "wait 5", "down Accelerate", "wait 40",
        "down Quit", "up Quit", "wait 15", "call InGameTutorialUI.ButtonPressed", "wait 3", "call InGameTutorialUI.ButtonPressed",
        "wait 5", "down Shop", "up Shop", "wait 3", "down Buy", "up Buy", "wait 1", "down Primary", "up Primary", "wait 5",
        "call InGameTutorialUI.ScreenTapped", "wait 3",
    };

    // In the garage: Photo, back, Customise, another colour, back.
    public static readonly string[] PhotoThenCustomise =
    {
        "wait 2", "down PhotoMode", "up PhotoMode", "wait 2", "screen", "key Escape", "wait 2", "down Customise", "up Customise", "wait 2",
        "drag ColourPicker 20 0", "wait 2", "key Escape", "wait 2",
    };

    // What PhotoThenCustomise shows when the garage's camera is on this vehicle: its photo, and its new colour kept.
    public void AssertPhotoAndColourOf(string output, string vehicle, string fullName)
    {
        Assert.Contains("PhotoCapture/marketingText: My " + fullName, output);
        var colour = Regex.Match(output, "vehicle_customised=" + vehicle + ":colour_name=(\\w+)").Groups[1].Value;
        Assert.Equal(colour, (string)Save["_vehicleManagerSaveData"]["_vehicleSaveData"].Single(v => (string)v["_vehicleName"] == vehicle)["_exteriorColor"]);
        Assert.DoesNotContain("Exception", output);
    }

    // A game saved after the tutorial, with these vehicles, coins and race points (per event), in English.
    public Player SavedGame(string[] vehicles, int currency = 0, string points = "", bool toyPromoSeen = true)
    {
        // Points come as "event=points" pairs split on commas. "" gives no results, and
        // "Park_Race_Forwards=6,Park_TimeTrial_Forwards=4" gives two, each marked as already seen
        // unlocked. A pair without '=' or without a number throws.
        var events = points.Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => p.Split('='))
            .Select(p => new JObject { ["_eventName"] = p[0], ["_points"] = int.Parse(p[1]), ["_seenUnlock"] = true });
        var save = new JObject
        {
            ["_version"] = 5,
            ["_vehicleManagerSaveData"] = new JObject
            {
                ["_vehicleSaveData"] = new JArray(vehicles.Select(v => new JObject { ["_vehicleName"] = v })),
                ["_hasViewedSinceBeingAbleToAfford"] = new JObject(),
            },
            ["_localNotificationManagerSaveData"] = new JObject { ["_timeToAwardFreeVehicle"] = "2030-01-01T00:00:00Z" },
            ["_metadataManagerSaveData"] = new JObject { ["_metadata"] = new JObject(), ["_hasDownloaded"] = true },
            ["_currencyManagerSaveData"] = new JObject { ["_currencyAmount"] = currency },
            ["_raceResultsManagerSaveData"] = new JObject { ["_eventResultsSaveData"] = new JArray(events) },
            ["_tutorialManagerSaveData"] = new JObject { ["_seenTutorials"] = new JArray(new[] { "Startup", "ToyPromo", "Event Select" }.Where(t => toyPromoSeen || t != "ToyPromo")) },
        };
        File.WriteAllText(Path.Combine(Data, "save.dat"), save.ToString());
        // The language override and benchmark result are preset, which are values a first launch
        // otherwise records. The empty expansion file sits where a first launch without one
        // reports downloading it.
        File.WriteAllText(Path.Combine(Data, "PlayerPrefs.json"), "{\"IXVIVANRacer/LanguageOverride\":\"English\",\"IXVIVANRacer/BenchmarkResult\":40.0}");
        Directory.CreateDirectory(Path.Combine(Data, "obb"));
        File.WriteAllText(Path.Combine(Data, "obb", "main.obb"), "");
        return this;
    }

    public Player Device(string key, string value)
    {
        var file = Path.Combine(Data, "device.json");
        // Earlier keys are kept, so Device calls can be chained for several settings.
        var settings = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
        settings[key] = value;
        File.WriteAllText(file, settings.ToString());
        return this;
    }

    public string Run(params string[] commands)
    {
        var script = Path.Combine(Data, "script.txt");
        // A closing "quit" is appended so every script ends the host.
        File.WriteAllLines(script, commands.Append("quit"));
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
            RedirectStandardInput = true,
        };
        // ArgumentList passes each path as a single argument, whatever characters it holds.
        foreach (var arg in new[] { Path.Combine(AppContext.BaseDirectory, "Host.dll"), "--data", Data, "--script", script }) start.ArgumentList.Add(arg);
        foreach (var (key, value) in Environment) start.Environment[key] = value;
        using var process = Process.Start(start);
        // Standard input is closed at once so the host never waits on it. Standard error is
        // drained in the background while standard output is read, so neither full pipe can stall
        // the child. The returned text has the output first, then the errors.
        process.StandardInput.Close();
        var error = process.StandardError.ReadToEndAsync();
        var output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return output + error.Result;
    }

    /// <summary>
    /// The save is read again on each access, so it reflects the last run; it throws if the player
    /// never wrote a save.
    /// </summary>
    public JObject Save => JObject.Parse(File.ReadAllText(Path.Combine(Data, "save.dat")));

    public JObject Prefs => JObject.Parse(File.ReadAllText(Path.Combine(Data, "PlayerPrefs.json")));
}
