/*
 * Serialized AI tuning: a curve maps a value to a speed multiplier, and a table holds distance
 * offsets per rank.
 */
using UnityEngine;

class AIAbilityConfig : Utils.ScriptableObjectSingleton<AIAbilityConfig>
{
    [SerializeField]
    float[] _rankOffsets;

    [SerializeField]
    AnimationCurve _distanceAheadToSpeedMultiplier = AnimationCurve.Linear(-100.0f, 1.1f, 100.0f, 0.9f);

    public float GetSpeedMultiplier(float ability)
    {
        return _distanceAheadToSpeedMultiplier.Evaluate(ability);
    }

    public float GetDistanceOffsetForRank(int rank, int numberOfVehicles)
    {
        // The table is read from the end: rank 0 of 8 vehicles reads index 7, and rank 7 reads
        // index 0.
        return _rankOffsets[numberOfVehicles - rank - 1];
    }

    public float GetMaxRankOffset(int numberOfVehicles)
    {
        return _rankOffsets[numberOfVehicles - 1];
    }
}
