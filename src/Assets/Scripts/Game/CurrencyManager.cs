/*
 * Tracks currency as a persisted amount inside the save data plus an in-memory unsaved amount, and
 * Value is their sum. Initialise must supply the save data before any other call. Changes to the
 * persisted part call SaveSystem.Save, and adding, removing and adding unsaved currency raise
 * OnValueChanged with the new total.
 */
using System;
using UnityEngine;

[Serializable]
internal class CurrencyManagerSaveData
{
    public int _currencyAmount;

    public static CurrencyManagerSaveData Default
    {
        get
        {
            var data = new CurrencyManagerSaveData();
            data._currencyAmount = 0;
            return data;
        }
    }
}

internal class CurrencyManager : SingletonBehaviour<CurrencyManager>, IObservableValue
{
    CurrencyManagerSaveData _saveData;
    private int _unsavedCurrency;

    public event Action<int> OnValueChanged;

    public int Value => _saveData._currencyAmount + _unsavedCurrency;

    protected override void Awake()
    {
        DontDestroyOnLoad(gameObject);
        base.Awake();
        Opencoding.CommandHandlerSystem.CommandHandlers.RegisterCommandHandlers(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        Opencoding.CommandHandlerSystem.CommandHandlers.UnregisterCommandHandlers(this);
    }

    public void Initialise(CurrencyManagerSaveData saveData)
    {
        _saveData = saveData;
    }

    [Opencoding.CommandHandlerSystem.CommandHandler]
    public void AddCurrency(int addAmount)
    {
        _saveData._currencyAmount += addAmount;
        SaveSystem.Instance.Save();

        if (OnValueChanged != null)
        {
            OnValueChanged(Value);
        }
    }

    public void RemoveCurrency(int removeAmount)
    {
        // Unsaved currency is spent first: with 30 unsaved and 50 to remove, unsaved becomes 0 and
        // 20 comes off the saved amount. Nothing here keeps the saved amount from going below
        // zero.
        if (this._unsavedCurrency > 0)
        {
            if (removeAmount <= _unsavedCurrency)
            {
                // Only in-memory currency changes, so nothing is saved.
                _unsavedCurrency -= removeAmount;
            }
            else if (removeAmount > _unsavedCurrency)
            {
                removeAmount -= _unsavedCurrency;
                _unsavedCurrency = 0;
                _saveData._currencyAmount -= removeAmount;
                SaveSystem.Instance.Save();
            }
        }
        else
        {
            _saveData._currencyAmount -= removeAmount;
            SaveSystem.Instance.Save();
        }

        if (OnValueChanged != null)
        {
            OnValueChanged(Value);
        }
    }

    public void AddUnsavedCurrency(int amount)
    {
        _unsavedCurrency += amount;

        if (OnValueChanged != null)
        {
            OnValueChanged(Value);
        }
    }

    public void ConvertUnsavedCurrencyToSaved()
    {
        // The transfer leaves Value unchanged, so no OnValueChanged event is raised.
        _saveData._currencyAmount += _unsavedCurrency;
        SaveSystem.Instance.Save();
        _unsavedCurrency = 0;
    }

    public bool CanAfford(int value)
    {
        return Value >= value;
    }

    [Opencoding.CommandHandlerSystem.CommandHandler]
    void ResetCurrency()
    {
        // Clears only the saved amount; unsaved currency stays and no event is raised.
        _saveData._currencyAmount = 0;
        SaveSystem.Instance.Save();
    }
}
