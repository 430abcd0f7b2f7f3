/*
 * A singleton tutorial card. Show fills the title and body, stores the name and callback and
 * animates the card in; ContinueButton marks the card seen, animates it out and runs the callback.
 */
using System;
using UnityEngine;
using TMPro;

class TutorialUI : SingletonBehaviour<TutorialUI>
{
    [SerializeField]
    private TextMeshProUGUI _titleText;
    [SerializeField]
    private TextMeshProUGUI _bodyText;
    [SerializeField]
    private Animator _animator;

    private Action _onCompleteCallback;
    private string _tutorialName;

    protected override void Awake()
    {
        base.Awake();
        gameObject.SetActive(false);
    }

    public void Show(string tutorialName, string title, string tutorialText, Action onCompleteCallback)
    {
        gameObject.SetActive(true);
        _animator.SetBool("Visible", true);
        _titleText.text = title;
        _tutorialName = tutorialName;
        _onCompleteCallback = onCompleteCallback;
        _bodyText.text = tutorialText;
    }
    public void ContinueButton()
    {
        // The stored name gets a "Tutorial_" prefix, so a HasTutorialBeenSeen check for this card
        // must use the prefixed form.
        TutorialManager.Instance.MarkTutorialAsSeen("Tutorial_" + _tutorialName);
        _animator.SetBool("Visible", false);
        _onCompleteCallback();
    }
}
