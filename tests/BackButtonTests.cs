/*
 * Drives the back button through a stack of two actions, pressed by the Escape key and directly,
 * checking which action runs and which ones leave the stack. While the button is hidden, a press
 * runs nothing.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game's classes run in this process on the engine stand-in, whose state is global: one at a time.
[CollectionDefinition("Engine", DisableParallelization = true)]
public class EngineCollection { }

[Collection("Engine")]
public class BackButtonTests
{
    [Fact]
    public void TheBackKeyRunsTheTopActionPoppingOnlyThoseThatAskAndNothingWhileHidden()
    {
        var back = new GameObject("Back").AddComponent<BackButtonUI>();
        // The component needs an Image in its _buttonImage field, filled here by name through
        // Build.Set.
        Build.Set(back, "_buttonImage", new GameObject("Image").AddComponent<Image>());
        var ran = new List<string>();
        System.Action screen = () => ran.Add("screen"), pause = () => ran.Add("pause");
        try
        {
            back.PushBackButtonAction("Screen", screen);
            back.PushBackButtonAction("Pause", pause, BackButtonUI.SpriteType.Pause, false);
            back.PopBackButtonOnlyIfCurrentAction(screen);
            // The key is held for one step and released on the next, so the press is seen as a
            // single down edge.
            Input.SetKey(KeyCode.Escape, true);
            Engine.Step();
            Input.SetKey(KeyCode.Escape, false);
            Engine.Step();
            // Pause is on top, so the pop of screen above does nothing. Pause was pushed with
            // false as its last argument and stays on the stack after running, which gives the two
            // pause entries.
            back.BackButtonPressed();
            Assert.Equal(new[] { "pause", "pause" }, ran);

            back.PopBackButtonAction(pause);
            back.SetBackButtonVisibility(false);
            back.BackButtonPressed();
            Assert.False(back.IsVisible);
            back.SetBackButtonVisibility(true);
            // Screen was pushed with the defaults, so it runs once and leaves the stack. The next
            // press finds nothing to run, and the button ends hidden.
            back.BackButtonPressed();
            back.BackButtonPressed();
            Assert.Equal(new[] { "pause", "pause", "screen" }, ran);
            Assert.False(back.IsVisible);
        }
        finally
        {
            Object.DestroyImmediate(back.gameObject);
        }
    }
}
