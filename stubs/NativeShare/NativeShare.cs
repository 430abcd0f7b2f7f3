// Stand-in for the NativeShare plugin: the share sheet copies each file into <data>/shared/ and prints their names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

public class NativeShare
{
    readonly List<string> _files = new List<string>();

    public NativeShare AddFile(string filePath)
    {
        _files.Add(filePath);
        return this;
    }

    public void Share()
    {
        var folder = Directory.CreateDirectory(Path.Combine(Application.DataPath, "shared")).FullName;
        foreach (var file in _files) File.Copy(file, Path.Combine(folder, Path.GetFileName(file)), true);
        Console.WriteLine("NativeShare: " + string.Join(" ", _files.Select(Path.GetFileName)));
    }
}
