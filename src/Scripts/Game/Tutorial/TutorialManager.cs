/*
 * Keeps the set of tutorial names the player has seen, inside a save data object handed over by
 * Initialise, and asks the save system to save after every change. Initialise must run before the
 * query and marking methods, since they read _saveData without a null check. ResetTutorials is
 * registered with CommandHandlers in Awake and unregistered in OnDestroy.
 */
using System.Collections.Generic;
using Opencoding.CommandHandlerSystem;
using UnityEngine;

class TutorialManagerSaveData
{
    public HashSet<string> _seenTutorials;

    /// <summary>
    /// Each read builds a new instance with its own empty set, so callers never share one.
    /// </summary>
    public static TutorialManagerSaveData Default
    {
        get
        {
            TutorialManagerSaveData data = new TutorialManagerSaveData();
            data._seenTutorials = new HashSet<string>();

            return data;
        }
    }
}

class TutorialManager : SingletonBehaviour<TutorialManager>
{
    private TutorialManagerSaveData _saveData; 

    protected override void Awake()
    {
        base.Awake();
        CommandHandlers.RegisterCommandHandlers(this);
    }
    
    protected override void OnDestroy()
    {
        base.OnDestroy();
        CommandHandlers.UnregisterCommandHandlers(this);
    }

    public void Initialise(TutorialManagerSaveData saveData)
    {
        _saveData = saveData;
        Debug.Log("Seen tutorials: " + _saveData._seenTutorials.ToCommaSeparatedString());
    }

    public bool HasTutorialBeenSeen(string name)
    {
        return _saveData._seenTutorials.Contains(name);
    }

    public void MarkTutorialAsSeen(string name)
    {
        // Adding a name that is already present leaves the set unchanged but still triggers a
        // save.
        _saveData._seenTutorials.Add(name);
        SaveSystem.Instance.Save();
    }

    [CommandHandler]
    private void ResetTutorials()
    {
        _saveData._seenTutorials.Clear();
        SaveSystem.Instance.Save();
    }
}
