/*
 * Checks the colour pickers both in a full game run and on the in-process engine. The game run
 * picks a colour in the garage and checks it is kept for each car across two launches.
 * ColourPickerTests builds a small garage scene for each picker style with Place, records every
 * pick in _picked and recolours the car, and Dispose loads an empty scene afterwards. The last
 * tests check the colourer's ghost mode and how a saved colour name is resolved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using VehicleColorPicker;
using Xunit;

public class CustomisationTests
{
    [Fact]
    public void APickedColourRecoloursTheCarTurnedToAndIsKeptForEachCarAtTheNextLaunch()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport", "BMW_X6_M" });
        // The drag on Background turns to the second car. The point check makes sure its activator
        // exists before the tap selects that car.
        var output = player.Run("wait 8", "down Customise", "up Customise", "wait 2", "drag ColourPicker 20 0", "wait 2",
            "drag Background -300 0", "wait 2", "point SpawnPoint2/Activator", "down Background", "up Background", "wait 3",
            "down Colour(Clone)", "up Colour(Clone)", "wait 2", "key Escape", "wait 2");

        Assert.Contains("vehicle_customised:vehicle_customised=BMW_X6_M:colour_name=Red", output);
        Assert.DoesNotContain("Exception", output);
        // Only the second car changes, so the first keeps Gold.
        Assert.Equal(new[] { "Gold", "Red" }, player.Save["_vehicleManagerSaveData"]["_vehicleSaveData"].Select(car => (string)car["_exteriorColor"]));
        // At the next launch, leaving customisation reports the M4 in its saved Gold.
        var second = player.Run("wait 8", "down Customise", "up Customise", "wait 2", "key Escape", "wait 1");
        Assert.Contains("vehicle_customised:vehicle_customised=BMW_M4_Motorsport:colour_name=Gold", second);
    }
}

// The other picker styles, and the rules under the colours, on the engine in this process.
[Collection("Engine")]
public class ColourPickerTests : IDisposable
{
    static readonly VehicleConfig M4 = VehicleConfigs.Instance.GetVehicleConfig("BMW_M4_Motorsport");
    /// <summary>
    /// Every colour that the picker reports is added here, in order, by the callback that Place
    /// passes in.
    /// </summary>
    readonly List<VehicleColor> _picked = new List<VehicleColor>();

    // The garage as a picker meets it: the controller and its orbit camera, the player's M4 in a saved colour (its body in
    // the vehicle's default material) and the picker on a canvas with its colour button template; the picker is set up on
    // the car and recolours it as the customisation screen does.
    T Place<T>(string colour) where T : Component
    {
        T picker = null;
        // The scene is built by this callback when it loads, so Place has to register it before
        // loading and then step once.
        SceneManager.Register("Colours", () =>
        {
            Build.Go("VehicleManager", null, typeof(VehicleManager));
            var camera = Build.Go("OrbitCamera", null, typeof(Camera), typeof(VehicleOrbitCamera)).GetComponent<VehicleOrbitCamera>();
            Build.Set(Build.Set(Build.Go("Garage", null, typeof(GarageController)).GetComponent<GarageController>(), "_spawnPoints", new GarageVehicleSpawnPoint[0]), "_vehicleOrbitCamera", camera);
            Build.Go("Car", null, typeof(MeshRenderer), typeof(VehicleColourer), typeof(GarageVehicle)).GetComponent<MeshRenderer>().sharedMaterials = new[] { M4.DefaultExteriorMaterial };
            var canvas = Build.Go("Canvas", null, typeof(Canvas));
            picker = Build.Add<T>(canvas.transform, "Picker");
            var button = Build.Go("Colour", picker.transform, typeof(CanvasGroup), typeof(SelectableColorButton)).GetComponent<SelectableColorButton>();
            // The button template's click is wired to SelectColor. Its active and inactive
            // colours, white and black, are what the scrolling test reads as the selection.
            Build.OnClick(button.gameObject, button, "SelectColor");
            Build.Set(Build.Set(button, "_activeColor", Color.white), "_inactiveColor", Color.black);
            Build.Set(picker, "_selectableColorButtonTemplate", button);
            Build.Wire(new[] { canvas });
        });
        SceneManager.LoadScene("Colours");
        Engine.Step();
        VehicleManager.Instance.Initialise(new VehicleManagerSaveData { _vehicleSaveData = new List<VehicleSaveData> { new VehicleSaveData { _vehicleName = M4.AssetName, _exteriorColor = colour } } });
        var car = UnityEngine.Object.FindObjectOfType<GarageVehicle>();
        car.Setup(M4);
        // The picker types share no Setup signature that can be shown here, so Setup is found by
        // name. It is given the car and a callback that records the pick and recolours the car.
        var setup = typeof(T).GetMethod("Setup");
        setup.Invoke(picker, new object[] { car, (Action<VehicleColor>)(picked => { _picked.Add(picked); car.Colourer.SetColor(picked); }) });
        return picker;
    }

    static SelectableColorButton[] Buttons() => UnityEngine.Object.FindObjectsOfType<SelectableColorButton>();

    static VehicleColor Shown(SelectableColorButton button) => Build.Get<VehicleColor>(button, "_color");

    static void AssertTheCarIs(VehicleColor colour)
    {
        // The car is the only MeshRenderer in the scene that Place builds. The sum of the channel
        // differences must stay within 0.01.
        Color shown = UnityEngine.Object.FindObjectOfType<MeshRenderer>().sharedMaterials[0].color, wanted = colour.Material.color;
        Assert.InRange(Mathf.Abs(shown.r - wanted.r) + Mathf.Abs(shown.g - wanted.g) + Mathf.Abs(shown.b - wanted.b), 0f, 0.01f);
    }

    static void Run(params string[] commands)
    {
        foreach (var command in commands) Commands.Run(command);
    }

    public void Dispose()
    {
        // Loading an empty scene removes everything that Place built before the next test.
        SceneManager.Register("Empty", () => { });
        SceneManager.LoadScene("Empty");
        Engine.Step();
    }

    [Fact]
    public void TheRadialPickerOpensFromTheCurrentColourTurnsWithADragAroundItAndPicksTheTappedColour()
    {
        Place<RadialVehicleColorPickerUI>("Black");
        Run("wait 1");
        // Before the picker is opened, every colour button is fully transparent.
        Assert.All(Buttons(), button => Assert.Equal(0f, button.GetComponent<CanvasGroup>().alpha));

        Run("down currentColorButton", "up currentColorButton", "wait 8");
        var first = Buttons()[0];
        Assert.InRange(first.GetComponent<CanvasGroup>().alpha, 0.9f, 1f);
        Assert.InRange(first.RectTransform.anchoredPosition.magnitude, 70f, 80f);

        var before = first.RectTransform.anchoredPosition;
        // The drag is (−y, x), the button's offset turned a quarter turn, so it moves round the
        // centre rather than away from it, and the ring turns by 30 to 45 degrees.
        Run(FormattableString.Invariant($"drag Colour(Clone) {-before.y} {before.x}"), "wait 3");
        Assert.InRange(Vector2.SignedAngle(before, first.RectTransform.anchoredPosition), 30f, 45f);

        var colour = Shown(first);
        Run("down Colour(Clone)", "up Colour(Clone)", "wait 3");
        Assert.Equal(colour, _picked.Last());
        // The current colour button shows the preview sprite of the picked colour.
        Assert.Same(colour.PreviewSprite, Build.Get<UnityEngine.UI.Image>(UnityEngine.Object.FindObjectOfType<CurrentColorButton>(), "_image").sprite);
        AssertTheCarIs(colour);
    }

    [Fact]
    public void TheScrollingPickerListsTheCarsColoursWithItsOwnSelectedAndMovesTheSelectionToTheTappedOne()
    {
        var picker = Place<ScrollingVehicleColorPickerUI>("Black");
        Run("wait 1");
        var buttons = Buttons();
        Color Background(string name) => Build.Get<UnityEngine.UI.Image>(buttons.Single(b => Shown(b).Name == name), "_backgroundImage").color;
        // The list holds the car's colours in this order. The saved colour, Black, has the white
        // selected background, and the others have black.
        Assert.Equal(new[] { "Red", "Blue", "Black", "White", "Silver", "Gold", "Livery" }, buttons.Select(b => Shown(b).Name));
        Assert.Equal((Color.white, Color.black), (Background("Black"), Background("Red")));

        // The first Colour(Clone) is Red, so the tap selects it and moves the white background
        // from Black to Red.
        Run("down Colour(Clone)", "up Colour(Clone)", "wait 3");
        Assert.Equal("Red", _picked.Single().Name);
        Assert.Equal((Color.black, Color.white), (Background("Black"), Background("Red")));
        AssertTheCarIs(_picked[0]);

        picker.Deactivate();
        Run("wait 1");
        Assert.Empty(Buttons());
        // Deactivate clears the buttons and takes its deadzone function back off the orbit camera.
        Assert.Null(GarageController.Instance.VehicleOrbitCamera.DeadzoneFunction);
    }

    [Theory]
    [InlineData(400, "Red")]
    [InlineData(-400, "Livery")]
    public void TheCurvedPickerStartsOnTheCarsColourAndADragPastAnEndSettlesOnTheEndColour(int drag, string end)
    {
        Place<CurvedColorPickerUI>("Black").Show();
        Run("wait 2");
        // Show picks the car's current colour once, as the first entry.
        Assert.Equal("Black", _picked.Single().Name);
        Run("drag Picker " + drag + " 0", "wait 2");
        Assert.Equal(end, _picked.Last().Name);
        // The colour that the picker settles on is drawn at about 1.5 times its normal size.
        Assert.InRange(Buttons().Single(button => Shown(button).Name == end).RectTransform.localScale.x, 1.49f, 1.5f);
    }

    [Fact]
    public void AGhostlyCarGetsBackEachPartsOwnMaterialsWithAHiddenPartBeforeTheBody()
    {
        var car = new GameObject("Car", typeof(VehicleColourer));
        var lights = Build.Go("Lights", car.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        // The lights are inactive, so restoring must also reach parts that are hidden.
        lights.gameObject.SetActive(false);
        Material glass = new Material(Shader.Find("Standard")), tyres = new Material(Shader.Find("Standard"));
        lights.sharedMaterials = new[] { glass };
        var body = Build.Go("Body", car.transform, typeof(MeshRenderer)).GetComponent<MeshRenderer>();
        body.sharedMaterials = new[] { M4.DefaultExteriorMaterial, tyres };
        var colourer = car.GetComponent<VehicleColourer>();
        colourer.Setup(M4, M4.DefaultExteriorColor, false);
        // Turning ghost mode on and then off must restore each renderer's own material objects,
        // the glass on the lights and the tyres in the body's second slot, not copies of them.
        colourer.MakeGhostly(true);
        colourer.MakeGhostly(false);
        Assert.Same(glass, lights.sharedMaterials[0]);
        Assert.Same(tyres, body.sharedMaterials[1]);
    }

    [Theory]
    [InlineData("Gold", "Gold")]
    [InlineData("Pink", "Livery")]
    public void ACarsSavedColourIsItsColourAndAnUnknownOneGivesItsDefault(string saved, string colour)
    {
        var manager = new GameObject("VehicleManager").AddComponent<VehicleManager>();
        // A saved name that the car doesn't offer falls back to the car's default colour, which
        // for the M4 is Livery.
        manager.Initialise(new VehicleManagerSaveData { _vehicleSaveData = new List<VehicleSaveData> { new VehicleSaveData { _vehicleName = M4.AssetName, _exteriorColor = saved } } });
        Assert.Equal(colour, manager.GetPlayerExteriorVehicleColor(M4).Name);
    }
}
