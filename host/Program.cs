// The player: stands where Unity stands around the game's scripts. It builds each scene and prefab out of the game's
// own classes, runs the frame loop, takes the user's commands and shows the screen as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static int Main(string[] args)
    {
        string data = Path.Combine(Environment.CurrentDirectory, "data"), script = null;
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--data") data = args[i + 1];
            else if (args[i] == "--script") script = args[i + 1];
        }
        Application.DataPath = data;
        Scenes.Register();
        Prefabs.Register();
        foreach (var method in typeof(GameController).Assembly.GetTypes().SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                     .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute))))
            method.Invoke(null, null);
        SceneManager.LoadScene("Startup");
        Engine.Step();
        var lines = script == null ? Enumerable.Empty<string>() : File.ReadLines(script);
        foreach (var line in lines.Concat(StandardInput()))
        {
            if (Engine.QuitRequested || !Commands.Run(line.Trim())) break;
        }
        Commands.Quit();
        Environment.Exit(0); // as the phone ends the app: its threads (the barcode scanner's) end with it
        return 0;
    }

    static IEnumerable<string> StandardInput()
    {
        string line;
        while ((line = Console.ReadLine()) != null) yield return line;
    }
}
