/*
 * Checks how a stored benchmark score and the device's memory choose cheaper content. One pair of
 * game runs shares a saved game and preferences: the first sets the score and the second starts
 * the garage under it. The other test sets the score and memory directly, then colours a race car
 * and reads back the shader it ends up with.
 */
using UnityEngine;
using Xunit;

[Collection("Engine")]
public class BenchmarkTests
{
    [Fact]
    public void ALowBenchmarkScoreGivesTheGarageTheTutorialCarsAndNoDecorations()
    {
        var player = new Player().SavedGame(new[] { "BMW_M4_Motorsport" });
        // In the first launch no score is stored yet, so the full garage car and the decorations
        // are present. The console then stores 20 in the preferences for the next launch.
        var fast = player.Run("wait 8", "point BMW_M4_Motorsport_Garage(Clone)", "point Decorations", "console SetBenchmarkScore 20");
        var slow = player.Run("wait 8", "point BMW_M4_Motorsport_Tutorial(Clone)", "point BMW_M4_Motorsport_Garage(Clone)", "point Decorations");

        Assert.DoesNotContain("no active object", fast);
        Assert.Equal(20, (float)player.Prefs["IXVIVANRacer/BenchmarkResult"]);
        // With 20 stored, the second launch shows the tutorial car in the garage and has no garage
        // car or decorations.
        Assert.DoesNotContain("no active object BMW_M4_Motorsport_Tutorial(Clone)", slow);
        Assert.Contains("no active object BMW_M4_Motorsport_Garage(Clone)", slow);
        Assert.Contains("no active object Decorations", slow);
    }

    [Theory]
    [InlineData(40f, "4096", "Standard")]
    [InlineData(20f, "4096", "Mobile/Diffuse")]
    [InlineData(null, "1024", "Mobile/Diffuse")]
    public void ARaceCarTakesTheLowEndMaterialUnder30OrUnder1GBOfMemory(float? score, string memory, string shader)
    {
        // Each case gets a fresh temporary data folder, so no saved state is carried over from an
        // earlier run.
        Application.DataPath = System.IO.Directory.CreateTempSubdirectory("racer-").FullName;
        if (score.HasValue) PlayerPrefs.SetFloat("IXVIVANRacer/BenchmarkResult", score.Value);
        else PlayerPrefs.DeleteKey("IXVIVANRacer/BenchmarkResult");
        Stubs.Device.Set("systemMemorySize", memory);
        var quality = new GameObject("QualityManager", typeof(QualityManager));
        var car = new GameObject("Car", typeof(MeshRenderer), typeof(VehicleColourer));
        try
        {
            var config = VehicleConfigs.Instance.GetVehicleConfig("BMW_X6_M");
            car.GetComponent<MeshRenderer>().sharedMaterials = new[] { config.DefaultExteriorMaterial };
            car.GetComponent<VehicleColourer>().Setup(config, config.DefaultExteriorColor, true);
            Assert.Equal(shader, car.GetComponent<MeshRenderer>().sharedMaterials[0].shader.name);
            // When the shader is swapped, the colour is still the configuration's default exterior
            // colour.
            Assert.Equal(config.DefaultExteriorColor.Material.color, car.GetComponent<MeshRenderer>().sharedMaterials[0].color);
        }
        finally
        {
            // Memory is reset to 4096, the value that the other tests expect.
            Stubs.Device.Set("systemMemorySize", "4096");
            Object.DestroyImmediate(quality);
            Object.DestroyImmediate(car);
        }
    }
}
