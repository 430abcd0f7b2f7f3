/*
 * Checks the shop and the toy-box scanner by driving the game through a Player command script,
 * then asserting on the printed screen text and on the saved game. Each test builds a saved game
 * and runs a command list made by joining the shared sequences below. Afterwards it checks the
 * output lines and the coins and vehicle list in player.Save. Barcode writes a real EAN-13 image
 * that a "camera" command is given. Type sends digits to the manual entry pad.
 */
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;
using Xunit;

public class ShopTests
{
    /// <summary>
    /// Waits ten seconds after launch, presses and releases Shop, then waits three seconds.
    /// OpenShop.Skip(1) drops the launch wait so the same steps can reopen the shop later in a run.
    /// </summary>
    static readonly string[] OpenShop = { "wait 10", "down Shop", "up Shop", "wait 3" };
    /// <summary>
    /// Continues from the open shop into the scanner and ends by calling the tutorial's continue
    /// button. OpenScanner.Skip(OpenShop.Length) gives just these scanner steps, for a test whose
    /// shop is already open.
    /// </summary>
    static readonly string[] OpenScanner = OpenShop.Concat(new[] { "down Scan", "up Scan", "wait 1", "call TutorialUI.ContinueButton", "wait 1" }).ToArray();

    /// <summary>
    /// Gives the vehicle names in the order the save lists them, so Assert.Equal on the result
    /// checks both which vehicles are owned and their order.
    /// </summary>
    static string[] Vehicles(Player player) =>
        player.Save["_vehicleManagerSaveData"]["_vehicleSaveData"].Select(v => (string)v["_vehicleName"]).ToArray();

    /// <summary>
    /// Makes one "down" command per character, so "022" becomes "down 0", "down 2", "down 2".
    /// </summary>
    static string[] Type(string code) => code.Select(digit => "down " + digit).ToArray();

    // A toy box's barcode as the camera sees it: ZXing's EAN-13 writer, black bars on white, as a binary PPM.
    static string Barcode(Player player, string code)
    {
        // Gives a 600 by 200 bit matrix in which a true cell marks a bar.
        var bars = new ZXing.OneD.EAN13Writer().encode(code, ZXing.BarcodeFormat.EAN_13, 600, 200);
        var file = Path.Combine(player.Data, code + ".ppm");
        using var ppm = File.Create(file);
        // Writes the binary PPM header: P6, then width and height, then a maximum sample of 255.
        // After it come three bytes per pixel, row by row.
        ppm.Write(Encoding.ASCII.GetBytes("P6\n" + bars.Width + " " + bars.Height + "\n255\n"));
        for (int y = 0; y < bars.Height; y++)
            for (int x = 0; x < bars.Width; x++)
                ppm.Write(bars[x, y] ? new byte[3] : new byte[] { 255, 255, 255 });
        return file;
    }

    [Fact]
    public void BuyingTheLastVehicleTakesItsPriceAddsItAndHidesTheShopButton()
    {
        // The save already holds the M4, X6 M and R8 LMS, so the GT3 R is offered and LMS must not
        // be. The player has 20,000 coins against its 15,000 price.
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport", "BMW_X6_M", "Audi_R8_LMS" }, 20000);
        // The final "down Shop" is expected to fail with "no active object Shop", which is how the
        // test checks that the shop button is hidden after the last vehicle is bought.
        var output = player.Run(OpenShop.Concat(new[] { "screen", "down Buy", "up Buy", "wait 1", "screen", "down Primary", "up Primary", "wait 5", "screen", "down Shop" }).Concat(Player.PhotoThenCustomise).ToArray());

        Assert.Contains("ShopUI/VehicleList/Vehicle(Clone)/vehicleSubNameText: GT3 R", output);
        Assert.DoesNotContain("vehicleSubNameText: LMS", output);
        Assert.Contains("ShopUI/VehicleUI/Buy/Text: Buy 15,000", output);
        Assert.Contains("Stat(Clone)/valueText: 200", output);
        Assert.Contains("MessageBoxUI/messageText: Buy the Porsche 911 GT3 R?", output);
        Assert.Contains("GarageUI/VehicleLogo/vehicleSubName: GT3 R", output);
        Assert.Contains("down: no active object Shop", output);
        Assert.DoesNotContain("Exception", output);
        // 20,000 minus the 15,000 price leaves 5,000.
        Assert.Equal(5000, (int)player.Save["_currencyManagerSaveData"]["_currencyAmount"]);
        Assert.Contains("Porsche_911_GT3_R", Vehicles(player));
        player.AssertPhotoAndColourOf(output, "Porsche_911_GT3_R", "Porsche 911 GT3 R");
        // Exactly one notification, about the 911, must be written; comparing the whole sequence
        // fails on any extra message.
        var notifications = JArray.Parse(File.ReadAllText(Path.Combine(player.Data, "notifications.json")));
        Assert.Equal(new[] { "The Porsche 911 is now available in the shop!" }, notifications.Select(n => (string)n["message"]));
    }

    [Fact]
    public void BuyingWithoutEnoughCoinsSaysSoAndBuysNothing()
    {
        // 7,999 coins is one short of the 8,000 price asserted on the Buy button, so every
        // purchase attempt must be refused.
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, 7999);
        // Tries Buy, closes the box, selects LMS and tries again, then leaves with Escape. It
        // reopens the shop, selects GT3 R and leaves again. Finally it reopens the shop once more
        // before the garage photo steps.
        var output = player.Run(OpenShop.Concat(new[] { "down Buy", "up Buy", "wait 1", "screen", "down Primary", "up Primary", "wait 3", "screen",
            "down LMS", "up LMS", "down Buy", "up Buy", "wait 2", "key Escape", "wait 3" }).Concat(OpenShop.Skip(1))
            .Concat(new[] { "down GT3 R", "up GT3 R", "key Escape", "wait 3" }).Concat(OpenShop.Skip(1)).Concat(new[] { "screen", "key Escape", "wait 3" })
            .Concat(Player.PhotoThenCustomise).ToArray());

        Assert.Contains("MessageBoxUI/titleText: Not enough coins", output);
        Assert.DoesNotContain("vehicle_acquired", output);
        // Output split on "--" is indexed here; the second section must still show the 8,000
        // price.
        Assert.Contains("ShopUI/VehicleUI/Buy/Text: Buy 8,000", output.Split("--")[1]);
        Assert.Equal(new[] { "BMW_M4_Motorsport" }, Vehicles(player));
        // A refusal leaves the coins at exactly 7,999.
        Assert.Equal(7999, (int)player.Save["_currencyManagerSaveData"]["_currencyAmount"]);
        Assert.Contains("down: no active object Buy", output);
        Assert.Contains("ShopUI/VehicleUI/Buy/Text: Buy 8,000", output.Split("--")[2]); // reopened after leaving mid-turn
        player.AssertPhotoAndColourOf(output, "BMW_M4_Motorsport", "BMW M4 Motorsport");
    }

    [Fact]
    public void ScanningAToyBoxAddsItsVehicle()
    {
        // Camera permission starts as "ask", and the test asserts that CameraPermissionMessage
        // never appears.
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }, 12000).Device("cameraPermission", "ask");
        var save = player.Save; // the R8, affordable, was seen in the shop since it became so
        // Sets the R8's flag in the save JSON and writes it to save.dat before Run, so the game
        // loads it. The final assertion checks that adding a different vehicle leaves the flag
        // true.
        save["_vehicleManagerSaveData"]["_hasViewedSinceBeingAbleToAfford"]["Audi_R8_LMS"] = true;
        File.WriteAllText(Path.Combine(player.Data, "save.dat"), save.ToString());
        // Closed with back before the camera is set up (its tutorial shows), then opened again.
        var output = player.Run(OpenShop.Concat(new[] { "down Scan", "up Scan", "key Escape", "wait 1" }).Concat(OpenScanner.Skip(OpenShop.Length)).Concat(new[] { "wait 2", "screen", "camera " + Barcode(player, "5012345000022"), "wait 5", "screen" }).Concat(Player.PhotoThenCustomise).ToArray());

        Assert.DoesNotContain("CameraPermissionMessage", output);
        // The generated barcode for 5012345000022 is expected to add BMW_X6_M by the scanned
        // method, and the garage should then show its sub-name M.
        Assert.Contains("vehicle_acquired:method=scanned:vehicle=BMW_X6_M", output);
        Assert.Contains("GarageUI/VehicleLogo/vehicleSubName: M", output);
        // This split includes the newline, so index 1 is the section after the first "--" line,
        // where the Settings label must appear.
        Assert.Contains("GarageUI/TopBar/Settings/Label: Settings", output.Split("--\n")[1]);
        Assert.Equal(new[] { "BMW_M4_Motorsport", "BMW_X6_M" }, Vehicles(player));
        Assert.True((bool)player.Save["_vehicleManagerSaveData"]["_hasViewedSinceBeingAbleToAfford"]["Audi_R8_LMS"]);
        player.AssertPhotoAndColourOf(output, "BMW_X6_M", "BMW X6 M");
    }

    // An owned vehicle's code says so, an unknown code is ignored, a refused camera shows its message.
    [Theory]
    [InlineData("5012345000015", "granted", "MessageBoxUI/messageText: You already own the BMW M4 Motorsport.")]
    [InlineData("4006381333931", "granted", null)]
    [InlineData("5012345000022", "deny", "CameraPermissionMessage/Label: Allow camera access in your settings to scan.")]
    public void ScanningAddsNothingElse(string code, string permission, string shown)
    {
        // Only the M4 is owned; each row varies just the code and the permission.
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }).Device("cameraPermission", permission);
        var output = player.Run(OpenScanner.Concat(new[] { "camera " + Barcode(player, code), "wait 5", "screen" }).ToArray());

        // A null expected text means no MessageBoxUI message may appear at all, which is how the
        // unknown-code row is checked.
        if (shown != null) Assert.Contains(shown, output);
        else Assert.DoesNotContain("MessageBoxUI/messageText", output);
        Assert.DoesNotContain("Exception", output);
        // In every row nothing is acquired and the vehicle list stays the M4 alone.
        Assert.DoesNotContain("vehicle_acquired", output);
        Assert.Equal(new[] { "BMW_M4_Motorsport" }, Vehicles(player));
    }

    [Fact]
    public void TypingAVehiclesCodeAddsItAndOtherCodesSaySo()
    {
        // The camera is denied, so codes are typed through ManualEntry. After each wrong code,
        // Primary closes its box before the next code is typed.
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }).Device("cameraPermission", "deny");
        // The third attempt types eleven digits and one Delete, then "022" to complete
        // 5012345000022. No Primary press follows, so the code must be taken once the last digit
        // is typed.
        var output = player.Run(OpenScanner.Concat(new[] { "wait 5", "down ManualEntry", "up ManualEntry", "wait 1" })
            .Concat(Type("5012345000016")).Concat(new[] { "wait 1", "screen", "down Primary", "up Primary" })
            .Concat(Type("5012345000015")).Concat(new[] { "wait 1", "screen", "down Primary", "up Primary" })
            .Concat(Type("50123450000")).Concat(new[] { "down Delete", "screen" }).Concat(Type("022")).Concat(new[] { "wait 3", "screen" }).Concat(Player.PhotoThenCustomise).ToArray());

        Assert.Contains("MessageBoxUI/messageText: No vehicle has the code 5012345000016.", output);
        Assert.Contains("MessageBoxUI/messageText: You already own the BMW M4 Motorsport.", output);
        // The trailing newline pins the shown code to exactly ten digits: 50123450000 with its
        // last digit deleted.
        Assert.Contains("BarcodeEntry/codeText: 5012345000\n", output);
        Assert.Contains("vehicle_acquired:method=scanned:vehicle=BMW_X6_M", output);
        Assert.Equal(new[] { "BMW_M4_Motorsport", "BMW_X6_M" }, Vehicles(player));
        player.AssertPhotoAndColourOf(output, "BMW_X6_M", "BMW X6 M");
    }
}
