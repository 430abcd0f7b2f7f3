/*
 * Keeps the stack as a list whose last entry is current. A press runs that entry, popping it first
 * when PopOnPress is set. Each frame the on-screen image shows only while an entry exists and the
 * button isn't hidden, and the entry chooses its sprite.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// The phone's back button and its button on screen: both run the action on top of a stack that screens push and pop.
class BackButtonUI : SingletonBehaviour<BackButtonUI>
{
    public enum SpriteType
    {
        Back,
        Pause
    }

    class BackButtonAction
    {
        public string Name;
        public Action Action;
        public SpriteType SpriteType;
        public bool PopOnPress;
    }

    [SerializeField]
    private Image _buttonImage;

    private readonly List<BackButtonAction> _actions = new List<BackButtonAction>();
    /// <summary>
    /// Hides the button and ignores presses without touching the stack.
    /// </summary>
    private bool _isHidden;

    public bool IsVisible => CurrentAction != null && !_isHidden;

    private BackButtonAction CurrentAction
    {
        get
        {
            // The actions of objects destroyed with their scene no longer apply.
            _actions.RemoveAll(action => action.Action.Target is UnityEngine.Object target && target == null);
            return _actions.Count > 0 ? _actions[_actions.Count - 1] : null;
        }
    }

    public void PushBackButtonAction(string name, Action action, SpriteType spriteType = SpriteType.Back, bool popOnPress = true)
    {
        _actions.Add(new BackButtonAction { Name = name, Action = action, SpriteType = spriteType, PopOnPress = popOnPress });
    }

    public void PopBackButtonAction(Action action)
    {
        // Delegates compare by target and method, so passing the same instance's method again, as
        // the screens do, finds its entry. The most recent match is removed, and no match does
        // nothing.
        int index = _actions.FindLastIndex(backButtonAction => backButtonAction.Action == action);
        if (index >= 0)
        {
            _actions.RemoveAt(index);
        }
    }

    public void PopBackButtonOnlyIfCurrentAction(Action action)
    {
        if (CurrentAction != null && CurrentAction.Action == action)
        {
            PopBackButtonAction(action);
        }
    }

    public void SetBackButtonVisibility(bool visible)
    {
        _isHidden = !visible;
    }

    // The button on screen calls this.
    public void BackButtonPressed()
    {
        if (!IsVisible)
        {
            return;
        }

        var currentAction = CurrentAction;
        // The entry is taken off before its action runs, so anything the action pushes sits on top
        // afterwards.
        if (currentAction.PopOnPress)
        {
            _actions.Remove(currentAction);
        }
        currentAction.Action();
    }

    private void Update()
    {
        // Escape is also what Unity reports for the Android back key.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            BackButtonPressed();
        }
        UpdateButton();
    }

    private void UpdateButton()
    {
        _buttonImage.gameObject.SetActive(IsVisible);
        if (IsVisible)
        {
            // Builds the resource path from the enum name, for example BackButtonImages/Pause.
            _buttonImage.sprite = Resources.Load<Sprite>("BackButtonImages/" + CurrentAction.SpriteType);
        }
    }
}
