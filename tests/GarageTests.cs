/*
 * Drives the garage from a saved game written by SavedGame. It covers the toy promo popup, photo
 * mode toggled by tapping the background, turning to another vehicle by dragging and tapping it,
 * the settings panel and the back key. Output is compared chunk by chunk after splitting on the
 * "--\n" separator that follows each screen dump, so each chunk also holds the events printed
 * since the previous one. The settings test runs twice on one data folder to check that the
 * language and sound toggles persist.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

public class GarageTests
{
    static readonly string[] TwoCars = { "BMW_M4_Motorsport", "BMW_X6_M" };

    [Fact]
    public void TheToyPromoShowsOnceThenDraggingAndTappingAnotherCarTurnsToItAndTheBackgroundTogglesPhotoMode()
    {
        // Leaving ToyPromo out of the seen tutorials makes the popup open by itself on arrival,
        // and the 1234 coins show as "1,234".
        var player = new Player().SavedGame(TwoCars, 1234, toyPromoSeen: false);
        var output = player.Run("wait 8", "screen", "down Website", "up Website", "wait 1", "down Background", "up Background", "wait 1", "screen",
            "down Race", "up Race", "down Background", "up Background", "drag Background -300 0", "wait 2", "point SpawnPoint2/Activator", "down Background", "up Background",
            "wait 0.5", "screen", "wait 2", "screen");
        var screens = output.Split("--\n");

        Assert.Contains("toy_promo_popup_shown:mode=automatic", screens[0]);
        Assert.Contains("currencyUIElement/valueText: 1,234", screens[0]);
        Assert.Contains("VehicleLogo/vehicleSubName: Motorsport", screens[0]);
        Assert.Contains("OpenURL https://www.example.com/en/collect", screens[1]);
        Assert.DoesNotContain("currencyUIElement", screens[1]);
        Assert.DoesNotContain("Bar/", screens[1]);
        Assert.Contains("GarageUI/PhotoModeButton/PhotoMode/Label: Photo", screens[1]);
        // The Race tap lands while photo mode hides that button. The next background tap leaves
        // photo mode and the drag turns the camera. Pointing at the second spawn point's activator
        // and tapping then selects the second vehicle, whose logo is still hidden mid-turn.
        Assert.Contains("down: no active object Race", screens[2]);
        Assert.Contains("vehicle_selected_in_garage:vehicle=2", screens[2]);
        Assert.DoesNotContain("vehicleSubName", screens[2]);
        // The newline stops "M" from also matching the first vehicle's "Motorsport".
        Assert.Contains("VehicleLogo/vehicleSubName: M\n", screens[3]);
        Assert.Contains("currencyUIElement", screens[3]);
        Assert.DoesNotContain("Exception", output);
        Assert.Contains("ToyPromo", player.Save["_tutorialManagerSaveData"]["_seenTutorials"].Select(t => (string)t));
    }

    [Fact]
    public void SettingsShowTheVersionChangeTheLanguageAndKeepItAndTheSoundTogglesAndOpenTheTerritorysPages()
    {
        var player = new Player().SavedGame(TwoCars);
        var output = player.Run("wait 8", "down Settings", "up Settings", "wait 1", "screen", "down Français", "up Français", "wait 1", "screen",
            "down Music", "up Music", "down SoundEffects", "up SoundEffects", "down TermsOfService", "up TermsOfService", "down PrivacyPolicy", "up PrivacyPolicy");
        // The version is read from the test's own output folder and trimmed so that a trailing
        // newline cannot break the match.
        var version = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Resources", "Version.txt")).Trim();

        Assert.Contains("Settings/versionNumberText: " + version, output);
        Assert.Contains("Language(Clone)/buttonText: Français", output);
        Assert.Contains("Settings/Music/Label: Music\n", output);
        Assert.Contains("Settings/Music/Label: Musique", output);
        Assert.Contains("OpenURL https://www.example.com/fr/terms", output);
        Assert.Contains("OpenURL https://www.example.com/fr/privacy", output);
        // Each sound toggle was pressed once from on, so both preferences end at 0.
        Assert.Equal(("Français", 0, 0), ((string)player.Prefs["IXVIVANRacer/LanguageOverride"], (int)player.Prefs["IXVIVANRacer/MusicEnabled"], (int)player.Prefs["IXVIVANRacer/SoundEffectsEnabled"]));

        // The second run keeps the French labels from the first, and one more Music press turns
        // only music back on.
        var second = player.Run("wait 8", "down Settings", "up Settings", "wait 1", "screen", "down Music", "up Music");
        Assert.Contains("Settings/SoundEffects/Label: Effets sonores", second);
        Assert.Equal((1, 0), ((int)player.Prefs["IXVIVANRacer/MusicEnabled"], (int)player.Prefs["IXVIVANRacer/SoundEffectsEnabled"]));
    }

    [Fact]
    public void TheBackKeyClosesTheToyPromoThenSettingsThenCustomisationAndDoesNothingInTheGarage()
    {
        // The lone "down Website" after Escape shows the promo is closed, because its button is no
        // longer active. The final Escape, pressed in the garage, must leave the garage screen
        // unchanged.
        var screens = new Player().SavedGame(TwoCars).Run("wait 8", "down ToyPromo", "up ToyPromo", "wait 1", "key Escape", "wait 1", "down Website",
            "down Settings", "up Settings", "wait 1", "screen", "key Escape", "wait 2", "screen", "down Customise", "up Customise", "wait 2",
            "key Escape", "wait 2", "key Escape", "wait 1", "screen").Split("--\n");

        Assert.Contains("toy_promo_popup_shown:mode=manual", screens[0]);
        Assert.Contains("down: no active object Website", screens[0]);
        Assert.Contains("Settings/Music/Label", screens[0]);
        Assert.DoesNotContain("GarageCanvas/Settings/", screens[1]);
        Assert.Contains("VehicleLogo/vehicleSubName: Motorsport", screens[1]);
        Assert.Contains("vehicle_customised:vehicle_customised=BMW_M4_Motorsport", screens[2]);
        Assert.Contains("VehicleLogo/vehicleSubName: Motorsport", screens[2]);
        Assert.DoesNotContain("Exception", string.Join("", screens));
    }
}
