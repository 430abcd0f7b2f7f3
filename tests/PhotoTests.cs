/*
 * Opens photo mode in the garage and saves or shares the capture, with the gallery's answer set
 * through Device in device.json. The checks count the files the player writes under the gallery
 * and shared folders of its data folder and read their headers.
 */
using System.IO;
using System.Linq;
using Xunit;

public class PhotoTests
{
    static readonly string[] OpenPhotoMode = { "wait 10", "down PhotoMode", "up PhotoMode", "wait 2", "screen" };

    /// <summary>
    /// A folder the player never created counts as no files instead of throwing.
    /// </summary>
    static string[] Files(Player player, string folder) =>
        Directory.Exists(Path.Combine(player.Data, folder)) ? Directory.GetFiles(Path.Combine(player.Data, folder), "*", SearchOption.AllDirectories) : new string[0];

    [Fact]
    public void SavingWithPermissionPutsTheScreenshotInTheGallery()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }).Device("galleryPermission", "granted");
        var output = player.Run(OpenPhotoMode.Concat(new[] { "down Save", "up Save", "wait 1", "screen" }).ToArray());

        Assert.Contains("PhotoCapture/marketingText: My BMW M4 Motorsport", output);
        Assert.Contains("PhotoCapture/VehicleLogo/vehicleSubName: Motorsport", output);
        Assert.Contains("MessageBoxUI/titleText: Photo saved", output);
        Assert.DoesNotContain("Exception", output);
        var photo = Assert.Single(Files(player, "gallery"));
        // Saved photos go in a ToyRacer subfolder, with names starting "ToyRacer_".
        Assert.StartsWith(Path.Combine(player.Data, "gallery", "ToyRacer", "ToyRacer_"), photo);
        // P6 is the binary PPM header, followed here by the capture's width and height.
        Assert.StartsWith("P6\n1920 1080\n", File.ReadAllText(photo));
    }

    // Each answer of the gallery, and what the message box's first button then does.
    [Theory]
    [InlineData("ask", "Allow access to your photos to save this picture.", "Photo saved", 1)]
    [InlineData("denied", "Allow photo access in your settings to save pictures.", "NativeGallery: OpenSettings", 0)]
    [InlineData("denied-no-settings", "The photo cannot be saved without access to your photos.", null, 0)]
    [InlineData("save-fails", "Allow photo access in your settings to save pictures.", "NativeGallery: OpenSettings", 0)]
    public void SavingWithoutPermissionShowsItsMessage(string permission, string message, string then, int saved)
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" }).Device("galleryPermission", permission);
        // Primary is the message box's first button. Only the "ask" case saves after it, which
        // gives one file.
        var output = player.Run(OpenPhotoMode.Concat(new[] { "down Save", "up Save", "wait 1", "screen", "down Primary", "up Primary", "wait 1", "screen" }).ToArray());

        Assert.Contains("MessageBoxUI/messageText: " + message, output);
        // A null follow-up, used for the device that cannot open settings, means nothing further
        // is checked.
        if (then != null) Assert.Contains(then, output);
        Assert.Equal(saved, Files(player, "gallery").Length);
    }

    [Fact]
    public void SharingHandsTheScreenshotToTheShareSheet()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" });
        var output = player.Run(OpenPhotoMode.Concat(new[] { "down Share", "up Share", "wait 1" }).ToArray());

        Assert.Contains("NativeShare: IXVIVAN M Racers.jpg", output);
        Assert.DoesNotContain("Exception", output);
        // The shared copy is written under the shared folder in the same PPM format as a saved
        // photo.
        Assert.StartsWith("P6\n", File.ReadAllText(Assert.Single(Files(player, "shared"))));
    }
}
