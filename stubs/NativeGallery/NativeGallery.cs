// Stand-in for the NativeGallery plugin: the phone's photo gallery is <data>/gallery/<album>/, its permission follows
// the device setting "galleryPermission" (granted, ask, denied, denied-no-settings, save-fails).
using System;
using System.IO;
using Stubs;
using UnityEngine;

public static class NativeGallery
{
    public enum Permission
    {
        Denied,
        Granted,
        ShouldAsk
    }

    static string Setting => Device.Get("galleryPermission", "ask");

    public static Permission CheckPermission() => Setting switch
    {
        "granted" or "save-fails" => Permission.Granted,
        "ask" => Permission.ShouldAsk,
        _ => Permission.Denied
    };

    public static Permission RequestPermission()
    {
        if (Setting == "ask") Device.Set("galleryPermission", "granted");
        return CheckPermission();
    }

    public static bool CanOpenSettings() => Setting != "denied-no-settings";

    /// <summary>
    /// Only prints in this stub, whereas NativeGallery opens the app's settings page on the device.
    /// </summary>
    public static void OpenSettings() => Console.WriteLine("NativeGallery: OpenSettings");

    public static Permission SaveImageToGallery(string existingMediaPath, string album, string filename)
    {
        if (RequestPermission() != Permission.Granted || Setting == "save-fails") return Permission.Denied;
        var folder = Directory.CreateDirectory(Path.Combine(Application.DataPath, "gallery", album)).FullName;
        File.Copy(existingMediaPath, Path.Combine(folder, filename), true);
        return Permission.Granted;
    }
}
