/*
 * Shows an integer from an observable value and, each frame, counts the displayed number toward
 * the latest value instead of jumping to it; it can also launch particles from a given point to
 * the value text through the doober controller.
 */
using System;
using TMPro;
using UnityEngine;

internal class ProfileUIElement : MonoBehaviour
{
    [SerializeField]
    private TextMeshProUGUI _valueText;

    [SerializeField]
    private ParticleSystem _doobersParticles;

    private int _showingAmount;
    private int _currentValue;

    [SerializeField]
    private float _speed = 3f;

    public void Setup(IObservableValue observableValue)
    {
        _currentValue = _showingAmount = observableValue.Value;
        observableValue.OnValueChanged += OnValueChanged;

        UpdateUI();

        _doobersParticles.gameObject.SetActive(false);
    }

    private void UpdateUI()
    {
        _valueText.text = String.Format("{0:n0}", _showingAmount);
    }

    private void Update()
    {
        if (_currentValue == _showingAmount) return;
        
        if (_currentValue > _showingAmount)
        {
            // Rounding toward the target guarantees at least one unit of progress per frame:
            // showing 100 with a target of 200, speed 3 and a 0.016 s frame, MoveTowards gives
            // 100.048, which CeilToInt makes 101; when falling, FloorToInt turns 99.952 into 99.
            _showingAmount = Mathf.CeilToInt(Mathf.MoveTowards(_showingAmount, _currentValue, Time.deltaTime * _speed));
        }
        else
        {
            _showingAmount = Mathf.FloorToInt(Mathf.MoveTowards(_showingAmount, _currentValue, Time.deltaTime * _speed));
        }

        UpdateUI();
    }


    private void OnValueChanged(int newNumber)
    {
        _currentValue = newNumber;
    }

    public void ShowDoobers(Vector3 transformPosition, Action awardAction)
    {
        SingletonBehaviour<DooberController>.Instance.SpawnDoobers(_doobersParticles, transformPosition, _valueText.transform.position, Vector3.up, Vector3.down, awardAction);
    }
}
