/*
 * Deactivates its object at start only if a benchmark has run and scored below 30.
 */
using UnityEngine;

internal class DisableGameObjectOnLowEndDevices : MonoBehaviour
{
    private void Start()
    {
        if (!QualityManager.Instance.HasRunBenchmark || QualityManager.Instance.BenchmarkScore >= 30f) return;
        gameObject.SetActive(false);
    }
}
