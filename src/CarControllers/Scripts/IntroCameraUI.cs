/*
 * Shows a skip prompt over the intro camera that takes two presses to act. The first SkipIntro
 * call raises the prompt for _maxShowTextTime seconds, and the second asks the track controller to
 * interrupt the intro camera and hides the panel. Show resets the count, so a reshown panel again
 * needs two presses.
 */
using UnityEngine;

public class IntroCameraUI : MonoBehaviour
{
    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private float _maxShowTextTime = 3f;

    private int _amountOfPresses;
    private bool _isPressed;
    private float _timeToHide;
    
    private TrackController _trackController;

    public void Show()
    {
        gameObject.SetActive(true);
        _amountOfPresses = 0;
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void Awake()
    {
        gameObject.SetActive(false);
        _trackController = TrackController.Instance;
    }

    private void Update()
    {
        // _timeToHide starts at zero, so the prompt is forced hidden every frame until a first
        // press pushes the deadline into the future.
        if (_timeToHide <= Time.time)
        {
            _animator.SetBool("Visible", false);
        }
    }

    public void SkipIntro()
    {
        _amountOfPresses++;
        // Presses beyond the second match no case and do nothing.
        switch (_amountOfPresses)
        {
            case 1:
                _animator.SetBool("Visible", true);
                _timeToHide = Time.time + _maxShowTextTime;
                break;
            case 2:
                _trackController.InterruptIntroCamera();
                Hide();
                break;
        }
    }
}
