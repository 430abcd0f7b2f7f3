/*
 * Starts the garage scene: global setup, loading vehicles into the pool and the controller, UI
 * setup, and, once vehicles load, hiding the loading screen before the intro camera.
 */
using UnityEngine;

public class GarageStartup : MonoBehaviour
{
    private void Start()
    {
        GlobalStartup.Initialise();
        // Scores of 25 and up load Garage prefabs; 24 or below load Tutorial prefabs.
        if (QualityManager.Instance.BenchmarkScore > 24)
        {
            GarageVehiclePool.Instance.LoadVehicles(VehicleConfig.PrefabType.Garage);
        }
        else
        {
            GarageVehiclePool.Instance.LoadVehicles(VehicleConfig.PrefabType.Tutorial);
        }
        GarageController.Instance.LoadVehicles(OnVehiclesLoaded);

        GarageUI.Instance.Setup();
        ProfileUI.Instance.Setup();
    }

    private void OnVehiclesLoaded()
    {
        LoadingScreen.Instance.HideThen(() =>
        {
            GarageController.Instance.ShowIntroCamera();
        });
    }
}
