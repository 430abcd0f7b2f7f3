// The user's commands to the player (see README): waits, taps, drags, keys, the camera, the console, scenes, the screen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Opencoding.CommandHandlerSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Pointer = UnityEngine.EventSystems.Pointer;

/// <summary>
/// Stateful between commands: only _pointer survives from one command to the next, so a script's
/// taps and drags continue from wherever the previous pointer command left off.
/// </summary>
static class Commands
{
    /// <summary>
    /// The last screen position a command put the pointer at; down, up, point and drag write it,
    /// and PointerOn and a drag without an object read it, so it starts at (0, 0) until one of
    /// those runs.
    /// </summary>
    static Vector2 _pointer;

    /// <summary>
    /// Returns true to go on reading commands and false to stop; blank lines and lines starting
    /// with # do nothing and return true.
    /// </summary>
    public static bool Run(string line)
    {
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0 || words[0].StartsWith("#")) return true;
        string Arg(int i) => i < words.Length ? words[i] : null;
        string Rest() => string.Join(" ", words.Skip(1));
        // Parsed with the invariant culture so "0.5" means half a second under any locale; a
        // missing word gives the fallback, while a word that is not a number throws and is
        // reported by the catch below.
        float Number(int i, float fallback) => i < words.Length ? float.Parse(words[i], CultureInfo.InvariantCulture) : fallback;
        try
        {
            switch (words[0])
            {
                case "wait":
                    Wait(Number(1, 0));
                    break;
                case "call":
                    Call(Arg(1), words.Skip(2).ToArray());
                    break;
                case "down":
                    // The object is looked up twice with the same name; the position is where the
                    // pointer already is if that lies on the object, else its centre, and it is
                    // kept in _pointer for the following commands.
                    Pointer.Down(Find(Rest()), _pointer = PointerOn(Find(Rest())));
                    Frames(1);
                    break;
                case "up":
                    Pointer.Up(Find(Rest()), _pointer = PointerOn(Find(Rest())));
                    Frames(1);
                    break;
                case "point":
                    // Only moves the mouse, with no press, so a later down or up on the same
                    // object lands at this spot rather than at its centre.
                    Input.SetMouse(_pointer = ScreenPosition(Find(Rest())), false);
                    Frames(1);
                    break;
                case "drag":
                    // The last two words are the offset and everything between the command and
                    // them is the object name: "drag Slider Handle 100 0" has 5 words, so the name
                    // is "Slider Handle" and the offset (100, 0); "drag 100 0" has no name and
                    // drags from _pointer.
                    var target = words.Length > 3 ? Find(string.Join(" ", words.Skip(1).Take(words.Length - 3))) : null;
                    Drag(target, new Vector2(Number(words.Length - 2, 0), Number(words.Length - 1, 0)));
                    break;
                case "scroll":
                    Input.Scroll(Number(1, 0));
                    Frames(1);
                    break;
                case "key":
                    var key = (KeyCode)Enum.Parse(typeof(KeyCode), Arg(1));
                    Input.SetKey(key, true);
                    // The key is held at least one frame step: "key Space" waits max(0,
                    // FrameStep), which Wait rounds to exactly one frame.
                    Wait(Math.Max(Number(2, 0), Time.FrameStep));
                    Input.SetKey(key, false);
                    Frames(1);
                    break;
                case "camera":
                    WebCamTexture.Hold(Arg(1));
                    break;
                case "console":
                    CommandHandlers.Execute(string.Join(" ", words.Skip(1)));
                    break;
                case "scene":
                    SceneManager.LoadScene(Arg(1));
                    Frames(1);
                    break;
                case "screen":
                    PrintScreen();
                    break;
                case "quit":
                    // Ends the session at once, without the QuitRequested check at the bottom.
                    return false;
                default:
                    Console.WriteLine("Unknown command: " + words[0]);
                    break;
            }
        }
        catch (Exception e) when (!(e is OutOfMemoryException))
        {
            Console.WriteLine(words[0] + ": " + e.Message);
        }
        // Once the engine has asked to quit, the caller stops reading commands.
        return !Engine.QuitRequested;
    }

    /// <summary>
    /// Sends OnApplicationPause(true) to each MonoBehaviour that Engine.AllComponents(false)
    /// returns, before the process exits.
    /// </summary>
    public static void Quit()
    {
        foreach (var behaviour in Engine.AllComponents(false).OfType<MonoBehaviour>()) Engine.Send(behaviour, "OnApplicationPause", true);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count && !Engine.QuitRequested; i++) Engine.Step();
    }

    /// <summary>
    /// Seconds become whole frames by rounding: with a FrameStep of 0.02, "wait 0.5" runs 25 frames
    /// and anything under half a step runs none.
    /// </summary>
    static void Wait(float seconds) => Frames((int)Math.Round(seconds / Time.FrameStep));

    /// <summary>
    /// Presses at the object's centre, or at _pointer when there is no object, moves in ten equal
    /// steps of one frame each and releases at the end point, taking 12 frames in all; an offset of
    /// (100, 0) moves by 10, 20, … 100.
    /// </summary>
    static void Drag(GameObject target, Vector2 by)
    {
        var start = target != null ? ScreenPosition(target) : _pointer;
        Pointer.Down(target, start);
        Frames(1);
        for (int i = 1; i <= 10; i++)
        {
            Pointer.Move(_pointer = start + by * (i / 10f));
            Frames(1);
        }
        Pointer.Up(target, _pointer);
        Frames(1);
    }

    static void Call(string typeAndMethod, string[] args)
    {
        // Splits at the last dot, so "Ns.Type.Method" looks for a type whose FullName is
        // "Ns.Type", while "Type.Method" matches the short Name.
        int dot = typeAndMethod.LastIndexOf('.');
        var typeName = typeAndMethod.Substring(0, dot);
        var methodName = typeAndMethod.Substring(dot + 1);
        // Every matching component gets the call, not just the first one found.
        var instances = Engine.AllComponents(false).Where(c => c.GetType().Name == typeName || c.GetType().FullName == typeName).ToArray();
        if (instances.Length == 0) throw new InvalidOperationException("no active " + typeName);
        foreach (var instance in instances)
        {
            // Takes the first method of that name that accepts this many arguments when its
            // remaining parameters are optional; if none fits, First throws and Run prints the
            // message.
            var method = instance.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .First(m => m.Name == methodName && m.GetParameters().Length >= args.Length && m.GetParameters().Skip(args.Length).All(p => p.IsOptional));
            var parameters = method.GetParameters();
            // Parameters the command line does not supply get their declared default values.
            var values = parameters.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
            try
            {
                method.Invoke(instance, values);
            }
            catch (TargetInvocationException e)
            {
                // An exception thrown inside the called method is logged, and the loop still calls
                // the remaining instances.
                Debug.LogException(e.InnerException);
            }
        }
    }

    /// <summary>
    /// Enums are parsed by member name and everything else through ChangeType, so "3" becomes an
    /// int and "true" a bool.
    /// </summary>
    static object Convert(string text, Type type) =>
        type.IsEnum ? Enum.Parse(type, text) : System.Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

    static GameObject Find(string name)
    {
        var all = Engine.AllComponents(false);
        // Objects whose own name matches, or whose path ends in "/" plus the name, come first;
        // only if none is shown does a TextMeshPro text with exactly that text count.
        return all.OfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => (go.name == name || Path(go.transform).EndsWith("/" + name)) && Shown(go.transform))
               ?? all.OfType<TMP_Text>().FirstOrDefault(text => text.text == name && Shown(text.transform))?.gameObject
               ?? throw new InvalidOperationException("no active object " + name);
    }

    // A tap on an object lands where the pointer already is when that is on the object (after `point`), else on its centre.
    static Vector2 PointerOn(GameObject go)
    {
        if (go.transform is RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // GetWorldCorners gives the bottom-left corner first and the top-right third, so these
            // two bound the rectangle.
            if (_pointer.x >= corners[0].x && _pointer.x <= corners[2].x && _pointer.y >= corners[0].y && _pointer.y <= corners[2].y) return _pointer;
        }
        return ScreenPosition(go);
    }

    static Vector2 ScreenPosition(GameObject go)
    {
        if (go.transform is RectTransform rect)
        {
            var corners = new Vector3[4];
            rect.GetWorldCorners(corners);
            // The centre of a UI element is the midpoint of its bottom-left and top-right corners.
            return (corners[0] + corners[2]) / 2;
        }
        // Other objects are projected through the last enabled camera; a disabled camera, such as
        // the startup scene's UICamera, is never picked.
        var camera = Engine.AllComponents(false).OfType<Camera>().Last(c => c.enabled);
        return camera.WorldToScreenPoint(go.transform.position);
    }

    /// <summary>
    /// The slash-joined names from the root down, such as "Global/Canvas/Fader".
    /// </summary>
    static string Path(Transform t) => t.parent == null ? t.name : Path(t.parent) + "/" + t.name;

    static void PrintScreen()
    {
        // Each enabled, non-empty, shown text is printed as its path and text, with line breaks
        // written as " / ", and a line "--" ends the screen.
        foreach (var text in Engine.AllComponents(false).OfType<TMP_Text>())
            if (text.enabled && !string.IsNullOrEmpty(text.text) && Shown(text.transform))
                Console.WriteLine(Path(text.transform) + ": " + text.text.Replace("\n", " / "));
        Console.WriteLine("--");
    }

    // What an animator has faded away (its Visible or Showing parameter set false, or <Part>Visible for its child <Part>)
    // or a canvas group hides isn't on screen, nor can it be tapped.
    static bool Shown(Transform t)
    {
        // Walks from the object up to its root: any ancestor hidden by a canvas group or by its
        // own animator hides it, and so does a parent whose animator has "<Name>Visible" hidden
        // for that child.
        for (; t != null; t = t.parent)
        {
            var group = t.GetComponent<CanvasGroup>();
            if (group != null && group.alpha < 0.01f) return false;
            var animator = t.GetComponent<Animator>();
            if (animator != null && (animator.IsHidden("Visible") || animator.IsHidden("Showing"))) return false;
            var screen = t.parent == null ? null : t.parent.GetComponent<Animator>();
            if (screen != null && screen.IsHidden(t.name + "Visible")) return false;
        }
        return true;
    }
}
