/*
 * Restores a stored benchmark score at startup and lets a command handler set and persist a new
 * one; devices with 1024 MB of RAM or less report as benchmarked with a score of 15, whatever is
 * stored.
 */
using Opencoding.CommandHandlerSystem;
using UnityEngine;

internal class QualityManager : SingletonBehaviour<QualityManager>
{
    private const string _playerPrefsKey = "IXVIVANRacer/BenchmarkResult";

    public bool HasRunBenchmark { get; private set; }
    public float BenchmarkScore { get; private set; }

    protected override void Awake()
    {
        base.Awake();

        HasRunBenchmark = PlayerPrefs.HasKey(_playerPrefsKey);
        // When the key is absent, GetFloat returns 0, so the score reads 0 with HasRunBenchmark
        // false.
        BenchmarkScore = PlayerPrefs.GetFloat(_playerPrefsKey);

        Debug.Log("Quality manager started: benchmark result: " + BenchmarkScore);

        CommandHandlers.RegisterCommandHandlers(this);

        if (IsDefinitelyLowEndDevice())
        {
            // This override is held in memory only; PlayerPrefs keeps whatever score was last
            // saved.
            HasRunBenchmark = true;
            BenchmarkScore = 15f;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        CommandHandlers.UnregisterCommandHandlers(this);
    }

    public bool IsDefinitelyLowEndDevice()
    {
        // systemMemorySize is in megabytes, so a 1024 MB device counts as low end and a 1536 MB
        // one does not.
        if (SystemInfo.systemMemorySize <= 1024)
        {
            Debug.Log("Device has under 1GB of RAM, failing benchmark with a score of 15");
            return true;
        }

        return false;
    }

    [CommandHandler]
    public void SetBenchmarkScore(float value)
    {
        BenchmarkScore = value;
        HasRunBenchmark = true;
        PlayerPrefs.SetFloat(_playerPrefsKey, BenchmarkScore);
    }
}
