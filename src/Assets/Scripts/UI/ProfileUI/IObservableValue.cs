/*
 * An integer that reports its changes through an int event.
 */
using System;

interface IObservableValue
{
    int Value { get; }
    event Action<int> OnValueChanged;
}
