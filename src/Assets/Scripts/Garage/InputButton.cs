/*
 * Sends a fixed direction value to a steering callback when a UI pointer presses or releases the
 * button, or every frame while it is held, depending on the serialized press mode. Setup supplies
 * the callback, the pointer events track IsDown, and the Interactable flag gates every call.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

internal class InputButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    /// <summary>
    /// Setup must set this before any press reaches CallCallback.
    /// </summary>
    private Action<float> _steerCallback;

    [SerializeField] private float _direction = 1f;
    [SerializeField] private PressOption _option = PressOption.OnUp;
    private bool _interactable = true;

    /// <summary>
    /// OnDown fires once on press, OnUp fires once on release, and WhenDown fires every frame in
    /// Update while the button is held.
    /// </summary>
    enum PressOption
    {
        OnDown,
        OnUp,
        WhenDown
    }

    public bool Interactable
    {
        get { return _interactable; }
        set { _interactable = value; }
    }

    public bool IsDown { get; private set; }

    public void Setup(Action<float> steerCallback)
    {
        _steerCallback = steerCallback;
    }

    private void Update()
    {
        if (_option == PressOption.WhenDown && IsDown)
            CallCallback();
    }

    public void SetOnDown()
    {
        _option = PressOption.OnDown;
    }

    public void OnPointerDown(PointerEventData eventData)
    {
        IsDown = true;
        if (_option == PressOption.OnDown)
            CallCallback();
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        IsDown = false;
        if (_option == PressOption.OnUp)
            CallCallback();
    }

    private void CallCallback()
    {
        if (_interactable)
            _steerCallback(_direction);
    }

    /// <summary>
    /// Clearing IsDown stops WhenDown calls from resuming when the object is enabled again.
    /// </summary>
    public void OnDisable()
    {
        IsDown = false;
    }
}
