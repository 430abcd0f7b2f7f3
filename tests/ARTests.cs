/*
 * End-to-end checks of the AR garage and the AR race set-up. Most tests drive a scripted Player
 * with text commands (wait, down and up on named objects, key, point, screen) and search the text
 * it returns. ARPhone gives that player a saved game owning Cars and an ARCore availability, and
 * each test adds device settings such as permissions or the kind of floor. Two tests skip the
 * player: one reaches ARManager's private ToSupportState by reflection, the other wires a
 * RacingARSetupUI by hand and sends it Update. The "Engine" collection keeps these tests from
 * running in parallel with the others in it.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[Collection("Engine")]
public class ARTests
{
    /// <summary>
    /// The only car in the saved game; its id is the one the saved-photo event must name.
    /// </summary>
    static readonly string[] Cars = { "BMW_M4_Motorsport" };

    /// <summary>
    /// Script from the main menu to the vehicle selection of a Park Sprint race, with waits for
    /// loading; when it is replayed from the garage, Skip(1) drops its opening "wait 10".
    /// </summary>
    static readonly string[] ToRace =
    {
        "wait 10", "down Race", "up Race", "wait 3", "down Button Park Sprint", "up Button Park Sprint", "wait 2",
        "down Info/Race", "up Info/Race", "wait 3", "down VehicleSelection/Race", "up VehicleSelection/Race", "wait 3",
    };

    static Player ARPhone() => new Player().SavedGame(Cars).Device("arcore", "SupportedInstalled");

    [Fact]
    public void TheARGaragePlacesTheCarOnATexturedFloorTakesAToySizedPhotoAndGoesBack()
    {
        // Camera and gallery permission plus a textured floor; the theory below shows that a
        // denied camera or no floor stops placement.
        var player = ARPhone().Device("cameraPermission", "granted").Device("galleryPermission", "granted").Device("arFloor", "textured");
        // Four screen commands: after AR mode opens, after Place, after Escape from the photo, and
        // after the second Escape back to the garage.
        var output = player.Run("wait 10", "down ArMode", "up ArMode", "wait 3", "screen", "down Scale", "up Scale",
            "down Place", "up Place", "wait 2", "screen", "down Save", "up Save", "wait 1", "down Primary", "up Primary",
            "key Escape", "wait 2", "screen", "key Escape", "wait 3", "screen");

        // The assertions take the chunks between "--\n" separators to be the screen dumps in
        // command order.
        var screens = output.Split("--\n");
        Assert.Contains("ARGarage/Tips/Tip2: Move your phone to choose the spot, then tap Place.", screens[0]);
        Assert.Contains("PhotoCapture/marketingText: My BMW M4 Motorsport", screens[1]);
        // Scale was pressed before Place, and the save event is expected to carry scale=scaled.
        Assert.Contains("argarage_image_saved:vehicle=BMW_M4_Motorsport:scale=scaled", output);
        // Exactly one JPEG, searched for in every subfolder of the player's gallery folder.
        Assert.Single(Directory.GetFiles(Path.Combine(player.Data, "gallery"), "*.jpg", SearchOption.AllDirectories));
        Assert.Contains("ARGarage/Tips/Tip2", screens[2]);
        Assert.Contains("GarageUI/VehicleLogo/vehicleSubName: Motorsport", screens[3]);
        Assert.DoesNotContain("ARGarage", screens[3]);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void AnARRaceIsPlacedRescannedAndRacedWithTheOffScreenIndicatorAndBackWhilePlacingCancels()
    {
        // First pass opens AR placing and presses Escape, which must lead back to the garage;
        // second pass resizes, places, rescans, places again, starts the race and accelerates for
        // 50 waits.
        var commands = ToRace.Concat(new[] { "down AR", "up AR", "wait 3", "key Escape", "wait 8", "screen" })
            .Concat(ToRace.Skip(1)).Concat(new[]
            {
                "down AR", "up AR", "wait 3", "screen", "down Smaller", "up Smaller", "down Larger", "up Larger",
                "down Place", "up Place", "wait 1", "screen", "down Rescan", "up Rescan", "wait 1", "screen",
                "down Place", "up Place", "wait 1", "down StartRace", "up StartRace", "wait 6", "point OffScreenVehicleIndicator",
                "down Accelerate", "wait 50", "screen", "point OffScreenVehicleIndicator",
            });
        var output = ARPhone().Run(commands.ToArray());

        var screens = output.Split("--\n");
        Assert.Contains("GarageUI/VehicleLogo/vehicleSubName", screens[0]);
        Assert.DoesNotContain("RaceCanvas", screens[0]);
        Assert.Contains("RacingARSetupUI/Instructions/Tips/Tip2: Move your phone to choose the spot, then tap Place.", screens[1]);
        Assert.Contains("RacingARSetupUI/Instructions/Tips/Tip3: Placed! Tap Rescan to move it.", screens[2]);
        Assert.Contains("RacingARSetupUI/Instructions/Tips/Tip2", screens[3]);
        Assert.Contains("RaceFinishedUI/positionArea/positionText", screens[4]);
        // Splitting on the phrase gives one more piece than it has occurrences, so of the two
        // point commands exactly one finds the indicator inactive.
        Assert.Equal(1, output.Split("no active object").Length - 1);
        Assert.Contains("point: no active object OffScreenVehicleIndicator", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Fact]
    public void WithoutARSupportTheARButtonIsHiddenAndRacesStartInNormalMode()
    {
        // This player gets no arcore setting; "down ArMode" goes first, so its failure shows the
        // AR button is not active.
        var output = new Player().SavedGame(Cars).Run(ToRace.Prepend("down ArMode").Append("wait 5").Append("screen").ToArray());

        Assert.Contains("down: no active object ArMode", output);
        Assert.Contains("RaceCanvas/RaceUI/lapTimeText", output);
        Assert.DoesNotContain("RacingARSetupUI", output);
        Assert.DoesNotContain("Exception", output);
    }

    [Theory]
    [InlineData("cameraPermission", "deny", "Tip0: Starting AR...")]
    [InlineData("arFloor", "none", "Tip1: Point your phone at the floor and move it slowly.")]
    public void WithoutTrackingOrAFloorTheCarCannotBePlaced(string setting, string value, string tip)
    {
        // Place is pressed anyway; the tip left on screen shows at which stage AR start-up
        // stopped.
        var output = ARPhone().Device(setting, value).Run("wait 10", "down ArMode", "up ArMode", "wait 3", "down Place", "up Place", "wait 2", "screen");

        Assert.Contains("ARGarage/Tips/" + tip, output);
        Assert.DoesNotContain("PhotoCapture", output);
    }

    [Theory]
    [InlineData("SupportedInstalled", "Supported")]
    [InlineData("SupportedNotInstalled", "SupportedButNotInstalled")]
    [InlineData("SupportedApkTooOld", "SupportedButNotInstalled")]
    [InlineData("UnsupportedDeviceNotCapable", "NotSupported")]
    [InlineData("UnknownTimedOut", "Unknown")]
    public void ARSupportFollowsARCoreAvailability(string availability, string support)
    {
        // The private static method is reached by reflection, and its result is compared by name;
        // both the not-installed and the too-old statuses give SupportedButNotInstalled.
        var toSupportState = typeof(ARManager).GetMethod("ToSupportState", BindingFlags.NonPublic | BindingFlags.Static);
        Assert.Equal(support, toSupportState.Invoke(null, new object[] { Enum.Parse<GoogleARCore.ApkAvailabilityStatus>(availability) }).ToString());
    }

    [Fact]
    public void TheTrackGetsSmallerThreeStepsAtMostLargerUntilLifeSizeAndNeitherOncePlaced()
    {
        var root = new GameObject("ARSetup");
        var manager = root.AddComponent<ARManager>();
        var setup = root.AddComponent<RacingARSetupUI>();
        // Each private component field of RacingARSetupUI gets a child object carrying a component
        // of that field's type.
        foreach (var field in typeof(RacingARSetupUI).GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(f => typeof(Component).IsAssignableFrom(f.FieldType)))
        {
            var child = new GameObject(field.Name);
            child.transform.SetParent(root.transform);
            field.SetValue(setup, child.AddComponent(field.FieldType));
        }
        var tips = (ARTipsFading)typeof(RacingARSetupUI).GetField("_tips", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(setup);
        // Gives the tips component an empty array of CanvasGroups in place of tip objects from a
        // scene.
        typeof(ARTipsFading).GetField("_tips", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(tips, new CanvasGroup[0]);
        Button Button(string name) => (Button)typeof(RacingARSetupUI).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(setup);
        void InState(ARManager.ScanningState state)
        {
            // CurrentState is set through reflection, then Update is sent so the UI can react to
            // the new state.
            typeof(ARManager).GetProperty("CurrentState").SetValue(manager, state);
            Engine.Send(setup, "Update");
        }
        int Presses(Action press, Button button)
        {
            int presses = 0;
            // Presses while the button stays interactable, re-setting PlacingObject and re-sending
            // Update after each press; the cap of 100 ends the loop if the button never disables.
            for (InState(ARManager.ScanningState.PlacingObject); button.interactable && presses < 100; InState(ARManager.ScanningState.PlacingObject), presses++) press();
            return presses;
        }

        // Going by the asserts below, 350 acts as the starting scale and 1.25 as the factor of one
        // step.
        setup.SetUp(manager, 350f, 1.25f, null, null);
        manager.ArToWorldScale = 350f;
        Assert.Equal(3, Presses(setup.IncreaseScale, Button("_smallerButton")));
        // Three IncreaseScale presses: 350 × 1.25³ ≈ 683.6, after which the smaller button is
        // disabled.
        Assert.Equal(350f * 1.25f * 1.25f * 1.25f, manager.ArToWorldScale);
        Presses(setup.DecreaseScale, Button("_largerButton"));
        // Each DecreaseScale press divides by 1.25, and pressing must stop once the scale is
        // between 0.8 and 1.
        Assert.InRange(manager.ArToWorldScale, 1f / 1.25f, 1f);
        InState(ARManager.ScanningState.ObjectPlaced);
        // Once placed, neither size button may be used, and Start Race is enabled.
        Assert.False(Button("_smallerButton").interactable || Button("_largerButton").interactable);
        Assert.True(Button("_startRaceButton").interactable);
        UnityEngine.Object.DestroyImmediate(root);
    }
}
