// Stand-in for the Google Play expansion-file downloader plugin: the expansion folder is <data>/obb, and a fetch
// "downloads" the main expansion file by creating it.
using System.IO;
using UnityEngine;

public static class GooglePlayDownloader
{
    const string MainFileName = "main.obb";

    public static string GetExpansionFilePath() => Directory.CreateDirectory(Path.Combine(Application.DataPath, "obb")).FullName;

    public static string GetMainOBBPath(string expansionFilePath)
    {
        var path = Path.Combine(expansionFilePath, MainFileName);
        return File.Exists(path) ? path : null;
    }

    public static void FetchOBB() => File.WriteAllBytes(Path.Combine(GetExpansionFilePath(), MainFileName), new byte[0]);
}
