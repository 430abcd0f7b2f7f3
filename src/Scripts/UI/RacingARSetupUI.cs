/*
 * Drives the AR placement screen. SetUp stores the ARManager, the starting scale and the start and
 * cancel callbacks, and must come before Show, because Update reads the manager every frame. Show
 * activates the screen and, unless it is a restart, registers a back action. Each frame, Update
 * copies the manager's scanning state into the canvas groups, buttons, tips and both animators.
 * Start and back both call Hide, which clears the animator flags and deactivates the screen 0.5 s
 * later.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

class RacingARSetupUI : MonoBehaviour
{
    [SerializeField] private Button _smallerButton;
    [SerializeField] private Button _largerButton;
    [SerializeField] private Button _startRaceButton;
    [SerializeField] private CanvasGroup _PlaceButtons;
    [SerializeField] private CanvasGroup _PlacedButtons;
    [SerializeField] private Animator _animator;
    [SerializeField] private Animator _sightsAnimator;
    [SerializeField] private ARTipsFading _tips;

    private bool _isHiding;
    private Action _startRace;
    private Action _onCancel;
    private ARManager _arManager;
    private float _initialARScale;
    private bool _isRestarting;

    /// <summary>
    /// This count, together with the increment, sets MaximumARWorldScale.
    /// </summary>
    [SerializeField]
    private int _maxAmountOfButtonPresses = 3;

    public float MaximumARWorldScale
    {
        // With a starting scale of 1, an increment of 2 and 3 presses, the maximum is 1 * 2^3 = 8.
        get { return _initialARScale * Mathf.Pow(ScaleChangeIncrement, _maxAmountOfButtonPresses); }
    }

    public float MinimumARWorldScale
    {
        get { return 1f; }
    }

    public float ScaleChangeIncrement { get; private set; }

    private void Awake()
    {
        gameObject.SetActive(false);
    }

    public void SetUp(ARManager arManager, float initialARScale, float scaleChangeIncrements, Action startRace, Action onCancel)
    {
        _initialARScale = initialARScale;
        ScaleChangeIncrement = scaleChangeIncrements;
        _arManager = arManager;
        _onCancel = onCancel;
        _isHiding = false;
        _startRace = startRace;
    }

    public void Show(bool isRestarting)
    {
        _isRestarting = isRestarting;
        gameObject.SetActive(true);

        if (!_isRestarting)
        {
            // The back action is only pushed when not restarting, and StartRace pops it under the
            // same condition, so the push and pop stay paired.
            BackButtonUI.Instance.PushBackButtonAction("RacingARSetupUI", BackButtonPressed, BackButtonUI.SpriteType.Back, true);
        }
    }

    private void BackButtonPressed()
    {
        _onCancel();
        Hide();
    }

    public void IncreaseScale()
    {
        // Multiplying and dividing by the same increment keeps the scale on the steps starting
        // scale * increment^k, apart from float rounding.
        _arManager.ArToWorldScale *= ScaleChangeIncrement;
    }

    public void DecreaseScale()
    {
        _arManager.ArToWorldScale /= ScaleChangeIncrement;
    }

    private void Update()
    {
        ARManager.ScanningState currentState = _arManager.CurrentState;
        _PlaceButtons.interactable = (currentState == ARManager.ScanningState.PlacingObject);
        _PlacedButtons.interactable = (currentState == ARManager.ScanningState.ObjectPlaced);
        _startRaceButton.interactable = (currentState == ARManager.ScanningState.ObjectPlaced);
        float currentScale = _arManager.ArToWorldScale;

        // The state enum is sent to the animators and tips as an int, so their parameter values
        // follow the enum's order.
        _animator.SetInteger("State", (int)currentState);
        _tips._moveTips((int)currentState);
        // The minimum is fixed at 1, while the maximum depends on the starting scale. With a start
        // of 1 and an increment of 2, the range runs from 1 to 8.
        _smallerButton.interactable = currentState == ARManager.ScanningState.PlacingObject
                                      && currentScale < MaximumARWorldScale;
        _largerButton.interactable = currentState == ARManager.ScanningState.PlacingObject
                                     && currentScale > MinimumARWorldScale;
        _sightsAnimator.SetInteger("ScanningState", (int)currentState);
    }

    public void StartRace()
    {
        if (!_isRestarting)
        {
            BackButtonUI.Instance.PopBackButtonAction(BackButtonPressed);
        }

        // Hide runs before the start callback, and the screen actually deactivates 0.5 s later.
        Hide();
        _startRace();
    }

    public void PlaceTrack()
    {
        SingletonBehaviour<RaceController>.Instance.PlaceTrack();
        _animator.SetBool("ButtonsVisible", false);
    }

    private void Hide()
    {
        _animator.SetBool("InstructionsVisible", false);
        _animator.SetBool("ButtonsVisible", false);
        StartCoroutine(DisableAfterDelay());
    }

    private IEnumerator DisableAfterDelay()
    {
        // This coroutine runs on this object, so it stops if the object is deactivated before the
        // delay ends.
        yield return new WaitForSeconds(0.5f);
        gameObject.SetActive(false);
    }

    public void Rescan()
    {
        // The vehicles are unloaded first, and then the placed object is unlocked so the ARManager
        // can place it again.
        SingletonBehaviour<RaceController>.Instance.UnloadVehicles();
        _arManager.IsObjectLockedInPosition = false;
    }
}
