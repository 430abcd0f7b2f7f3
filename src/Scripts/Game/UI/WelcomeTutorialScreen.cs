/*
 * Shows a list of localized speech lines in a bubble and types each one out character by
 * character, with the newest characters fading in. Show stores the list and the callback,
 * activates the object and fires the Show animation, whose callback starts the typing coroutine.
 * Update reads taps. While typing, a tap sets _stopTextRun so the whole text appears at once.
 * Afterwards, a tap advances _speechIndex, which either swaps the bubble through the HideBubble
 * and ShowBubble animations or, after the last line, calls Hide. _triggerText is the shared flag
 * that tells Update which of these phases is active.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using FluffyUnderware.DevTools.Extensions;
using UnityEngine;
using TMPro;

public class WelcomeTutorialScreen : SingletonBehaviour<WelcomeTutorialScreen>
{
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private TextMeshProUGUI _welcomeTextMesh;
    [SerializeField]
    private float _timeBetweenCharacters = 0.01f;
    [SerializeField]
    private int _fadedCharacters = 5;
    [SerializeField]
    private Color _normalColor;
    [SerializeField]
    private Color _newCharacterColor;
    [SerializeField]
    private GameObject _tapToContinueText;

    private bool _triggerText;
    private int _speechIndex;
    private string _tutorialId;
    private bool _stopTextRun;
    private List<I2.Loc.LocalizedString> _speechList;
    private System.Action _callback;

    protected override void Awake()
    {
        base.Awake();
        // Starts hidden; Show activates it again.
        gameObject.SetActive(false);
        _triggerText = false;
    }

    public void Show(List<I2.Loc.LocalizedString> speechList, string tutorialId, System.Action callback = null)
    {
        _tapToContinueText.gameObject.SetActive(false);
        _welcomeTextMesh.SetText(string.Empty);
        _tutorialId = tutorialId;
        _triggerText = true;
        _speechIndex = 0;
        _speechList = speechList;
        _callback = callback;
        gameObject.SetActive(true);

        // Typing is handed to the AnimationCallback instead of starting here, so its timing
        // follows the Show animation that is triggered below.
        _animator.GetComponent<AnimationCallback>().SetAnimationCallback(() =>
        {
            StartCoroutine(ShowTextGradually(_speechList[_speechIndex]));
        });

        _animator.SetTrigger("Show");
    }

    private IEnumerator ShowTextGradually(I2.Loc.LocalizedString speech)
    {
        SingletonBehaviour<AudioManager>.Instance.PlayPopUpSound();
        string text = speech.ToString();
        // Resetting the flag here discards any taps made during the bubble transition.
        _stopTextRun = false;

        // Wrapping is fixed up front and explicit newlines are added, so a partly typed word
        // already sits on the line it will end on.
        var lines = this.CalculateWordWrapping(text);
        string gradual = string.Empty;
        foreach (var line in lines)
        {
            for (int i = 0; i < line.Length; ++i)
            {
                char character = line[i];
                gradual += character;
                _welcomeTextMesh.SetText(this.GenerateLiveText(gradual));
                // A tap breaks only the inner loop, so each remaining line still adds one
                // character without waiting before the full text replaces it.
                if (_stopTextRun)
                {
                    break;
                }
                // A realtime wait keeps typing going even when timeScale is 0.
                yield return new WaitForSecondsRealtime(_timeBetweenCharacters);
            }
            gradual += '\n';
        }
        StartCoroutine(this.ShowTapToContinueAfterDelay());
        _welcomeTextMesh.SetText(text);
        // Clearing the flag makes the next tap in Update advance to the next speech.
        _triggerText = false;
    }

    private IEnumerator ShowTapToContinueAfterDelay()
    {
        yield return new WaitForSeconds(0.5f);
        _tapToContinueText.gameObject.SetActive(true);
    }

    /// <summary>
    /// Leaves all but the last _fadedCharacters characters plain and wraps each of those in a color
    /// tag lerped toward _normalColor. For example, with 10 characters and 5 faded, indices 5 to 9
    /// get interpolators 0.8 down to 0, so the newest character has the full _newCharacterColor.
    /// </summary>
    private string GenerateLiveText(string text)
    {
        if (text == string.Empty)
        {
            return text;
        }

        StringBuilder worker = new StringBuilder();

        worker.Append(text.Substring(0, Mathf.Max(text.Length - _fadedCharacters, 0)));

        for (int i = worker.Length; i < text.Length; ++i)
        {
            float interpolater = (float)((text.Length - 1) - i) / _fadedCharacters;
            Color currentColor = Color.Lerp(_newCharacterColor, _normalColor, interpolater);
            worker.Append("<color=" + currentColor.ToHtml() + ">" + text[i] + "</color>");
        }

        return worker.ToString();
    }

    /// <summary>
    /// Measures each growing prefix of the current line with TMP's preferred width. When it exceeds
    /// the rect width, the line is cut at the last space seen, or one character back if there is
    /// none. The next line skips the space only when the cut point is a space. Whatever remains
    /// after the loop becomes the last line.
    /// </summary>
    private List<string> CalculateWordWrapping(string text)
    {
        List<string> lines = new List<string>();
        int start = 0;
        int lastSpace = -1;
        for (int i = 0; i < text.Length; ++i)
        {
            char c = text[i];
            string substring = text.Substring(start, i - start);
            float width = _welcomeTextMesh.GetPreferredValues(substring).x;
            if (width > _welcomeTextMesh.rectTransform.rect.width)
            {
                if (lastSpace == -1)
                {
                    lastSpace = (i - 1);
                }
                lines.Add(text.Substring(start, lastSpace - start));

                start = text[lastSpace] == ' ' ? lastSpace + 1 : lastSpace;
                lastSpace = -1;
            }
            else if (c == ' ')
            {
                lastSpace = i;
            }
        }

        if (start < text.Length)
        {
            lines.Add(text.Substring(start));
        }
        return lines;
    }

    /// <summary>
    /// Runs as the HideBubble animation's callback. It registers typing of the speech at the new
    /// index to start once ShowBubble plays.
    /// </summary>
    private void ShowBubble()
    {
        _welcomeTextMesh.SetText(string.Empty);

        _animator.GetComponent<AnimationCallback>().SetAnimationCallback(() =>
        {
            StartCoroutine(ShowTextGradually(_speechList[_speechIndex]));
        });

        _animator.SetTrigger("ShowBubble");
    }

    private void Hide()
    {
        _animator.GetComponent<AnimationCallback>().SetAnimationCallback(() =>
        {
            gameObject.SetActive(false);
        });
        _animator.SetTrigger("Hide");
        if (_callback != null)
        {
            // The callback is cleared before it is invoked, so it runs at most once even if it
            // calls back into this screen.
            System.Action copy = _callback;
            _callback = null;
            copy();
        }
        TutorialManager.Instance.MarkTutorialAsSeen(_tutorialId);
    }

    private void Update()
    {
        if (_triggerText && Input.GetMouseButtonDown(0))
        {
            _stopTextRun = true;
        }
        else if (!_triggerText && Input.GetMouseButtonDown(0))
        {
            _tapToContinueText.gameObject.SetActive(false);
            // Set at once so that taps during the transition only set _stopTextRun, which
            // ShowTextGradually then resets.
            _triggerText = true;
            ++_speechIndex;
            if (_speechIndex == _speechList.Count)
            {
                Hide();
            }
            else
            {
                _animator.GetComponent<AnimationCallback>().SetAnimationCallback(ShowBubble);
                _animator.SetTrigger("HideBubble");
            }
        }
    }
}
