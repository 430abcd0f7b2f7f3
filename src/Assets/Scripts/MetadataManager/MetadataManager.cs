/*
 * Holds a small set of feature flags that start from built-in defaults and are replaced, once, by
 * a JSON file downloaded for the current territory. Initialize must run before the Metadata
 * property is read, since the property reads through the save data it is given. A download is
 * attempted only while nothing has been stored; a successful parse replaces the flags, marks them
 * downloaded and saves, so later launches reuse the cached copy. A failed request, a non-JSON
 * reply or a parse error leaves the existing flags and the unset flag in place, so the next launch
 * tries again.
 */
using System;
using System.Collections;
using System.IO;
using Pathfinding.Serialization.JsonFx;
using UnityEngine;
using Utils;

[Serializable]
internal class Metadata
{
    public bool allowInstallForVehicle;
    public bool requireInstallForVehicle;

    public bool showShellAppNotification;
    public bool showIncentivisedShellAppNotification;

    public bool showExploreMoreButton;
}

[Serializable]
internal class MetadataManagerSaveData
{
    public Metadata _metadata;
    public bool _hasDownloaded;

    /// <summary>
    /// Only the install and explore-more flags start true; the other flags keep the bool default of
    /// false until a download replaces them.
    /// </summary>
    public static MetadataManagerSaveData Default
    {
        get
        {
            var showWasabiDownload = true;
            var showExploreMoreButton = true;

            var metadata = new Metadata
            {
                allowInstallForVehicle = showWasabiDownload,
                showExploreMoreButton = showExploreMoreButton
            };

            return new MetadataManagerSaveData
            {
                _hasDownloaded = false,
                _metadata = metadata
            };
        }
    }
}

/// <summary>
///     Downloads metadata from my server after the game starts
///     Manages the downloaded data, persits it through app restarts
/// </summary>
internal class MetadataManager : SingletonBehaviour<MetadataManager>
{
    private MetadataManagerSaveData _saveData;

    public Metadata Metadata => _saveData._metadata;

    public void Initialize(MetadataManagerSaveData saveData)
    {
        _saveData = saveData;

        // If we have no metadata, download it now
        if (!saveData._hasDownloaded)
            DownloadMetadata();
        else
            Debug.Log("Has cached metadata");
    }

    private void DownloadMetadata()
    {
        var platform = "android";

        var downloadSource = "http://www.metadata.example/racer/metadata_" +
                             ScriptableObjectSingleton<TerritoryConfigs>.Instance.CurrentTerritoryName + "_" + platform +
                             ".json";
        Debug.Log("Downloading metadata from " + downloadSource);
        var www = new WWW(downloadSource);

        StartCoroutine(WaitForResponse(www));
    }

    /// <summary>
    /// Yielding the request suspends this coroutine until the download ends, whether or not it
    /// succeeded.
    /// </summary>
    private IEnumerator WaitForResponse(WWW www)
    {
        // Wait for download to complete
        yield return www;

        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.Log("Failed to download metadata: " + www.error);
            yield break;
        }

        Debug.Log("Received metadata: " + www.text);

        // A reply must begin with an opening brace to be parsed; an empty body or an HTML error
        // page is rejected here.
        if (string.IsNullOrEmpty(www.text) || www.text[0] != '{')
        {
            Debug.Log("Invalid metadata - not json");
            yield break;
        }

        try
        {
            var reader = new JsonReader(new StringReader(www.text));
            var metadata = (Metadata) reader.Deserialize(typeof(Metadata));

            _saveData._metadata = metadata;
            _saveData._hasDownloaded = true;
            SaveSystem.Instance.Save();
        }
        catch (Exception e)
        {
            Debug.LogError("Received error while parsing json metadata: " + e);
        }
    }
}
