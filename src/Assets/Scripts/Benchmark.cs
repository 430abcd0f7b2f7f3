using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Adds objects in steps and counts how many steps hold at least 30 fps. The score goes to
/// QualityManager.
/// </summary>
class Benchmark : SingletonBehaviour<Benchmark>
{
    [SerializeField]
    Transform _benchmarkObjectParent = null;

    [SerializeField]
    GameObject _treePrefab = null;


    protected override void Awake()
    {
        base.Awake();

        gameObject.SetActive(false);
        // Stays alive across scene loads so it can be run from any scene.
        DontDestroyOnLoad(gameObject);
    }

    public void RunBenchmark(System.Action callback)
    {
        gameObject.SetActive(true);
        StartCoroutine(BenchmarkCoroutine(callback));
    }

    IEnumerator BenchmarkCoroutine(System.Action callback)
    {
        int initialTargetFrameRate = Application.targetFrameRate;
        // Frame rate is capped at 60 during the run so scores compare against a fixed ceiling. The
        // previous value is restored at the end.
        Application.targetFrameRate = 60;

        VehicleConfig vehicleConfig = VehicleConfigs.Instance.GetVehicleConfig("BMW_M4_Motorsport");
        GameObject vehiclePrefab = vehicleConfig.Load(VehicleConfig.PrefabType.Garage); // picked because it's one of the more complicated models

        //await first 2 seconds to make sure everything is ready, also theorically the user v fast tapped on this screen, so give it a chance to finish off any loading
        yield return new WaitForSecondsRealtime(2.0f);

        Debug.Log("Starting benchmark");

        float timeBetweenInstances = 1.2f;
        int numberOfInstances = 5;
        int benchmarkScore = 0;
        // Each step that holds 30 fps adds 8, so the score ranges from 0 to 40. If the first step
        // drops below 30, the score is 0.
        for (int i = 0; i < numberOfInstances; i++)
        {
            GameObject.Instantiate(vehiclePrefab, _benchmarkObjectParent, false);

            // "Trees" are just cubes.
            GameObject.Instantiate(_treePrefab, _benchmarkObjectParent, false);
            GameObject.Instantiate(_treePrefab, _benchmarkObjectParent, false);

            // Delay before we measure.
            if(i == 0)
                yield return new WaitForSeconds(0.5f);

            int initialFrameCount = Time.frameCount;
            float time = Time.realtimeSinceStartup;
            // Real time is used so timeScale does not skew the result. Example: 72 frames in 1.2 s
            // gives 60 fps.
            yield return new WaitForSecondsRealtime(timeBetweenInstances); // extra sec to make sure everything is ready to go
            float timeElapsed = Time.realtimeSinceStartup - time;
            int frames = Time.frameCount - initialFrameCount;
            float framerate = frames / timeElapsed;

            Debug.Log("Framerate during step " + i + " of benchmark: " + framerate);

            // A failing step adds nothing, and later steps are not run.
            if (framerate < 30) // user could feasibly play the game at this point
            {
                break;
            }

            benchmarkScore += (8); // we have 6 objects always, but you always have at least 8.... well not true, but we are judging TOTAL objects rendered
        }

        Debug.Log("Overall benchmark score: " + benchmarkScore);
        AnalyticsSystem.SendEvent("benchmark_result", new[] { new KeyValuePair<string, object>("device", SystemInfo.deviceModel), new KeyValuePair<string, object>("gpu", SystemInfo.graphicsDeviceID + " " + SystemInfo.graphicsDeviceVendorID) }, benchmarkScore);

        QualityManager.Instance.SetBenchmarkScore(benchmarkScore);

        foreach (Transform benchmarkObject in _benchmarkObjectParent)
        {
            // Destroy is deferred to the end of the frame, so removing children while iterating
            // them is fine.
            Destroy(benchmarkObject.gameObject);
        }

        gameObject.SetActive(false);
        Application.targetFrameRate = initialTargetFrameRate;
        // Called only after the frame rate is restored and the objects are cleared.
        callback();
    }
}
