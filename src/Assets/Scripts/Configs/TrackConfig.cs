/*
 * Serializable per-track data that loads the track's images from Resources by asset name.
 */
using I2.Loc;
using UnityEngine;

[System.Serializable]
internal class TrackConfig
{
    public enum TrackDifficulty
    {
        Easy,
        Medium,
        Hard
    }

    [SerializeField] string _assetName;
    [SerializeField] LocalizedString _name;
    [SerializeField] TrackDifficulty _difficulty;
    [SerializeField] int _numberOfCorners;
    /// <summary>
    /// Stored as negatives so that an unset flag, which defaults to false, means available and
    /// AR-capable.
    /// </summary>
    [SerializeField] bool _trackNotAvailableInBuild;
    [SerializeField] bool _trackDoesntSupportAR;

    public string Name => _name.ToString();

    public string AssetName => _assetName;

    public TrackDifficulty Difficulty => _difficulty;

    public int NumberOfCorners => _numberOfCorners;

    public bool IsTrackAvailableInBuild => !_trackNotAvailableInBuild;

    public bool DoesTrackSupportAR => !_trackDoesntSupportAR;

    public Sprite LoadTrackImage()
    {
        return Resources.Load<Sprite>("TrackImages/" + AssetName);
    }

    public Sprite LoadTrackMapImage(RaceDirection raceDirection)
    {
        // The direction's string form ends the path, giving TrackMapImages/<asset>_<direction>;
        // Resources.Load returns null when nothing is there.
        return Resources.Load<Sprite>("TrackMapImages/" + AssetName + "_" + raceDirection);
    }
}
