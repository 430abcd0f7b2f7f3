using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base class for singleton MonoBehaviours
/// Provide developer with a static Instance property and an event of when the instance is available.
/// </summary>
/// <typeparam name="T">Type of the drived child class</typeparam>
public class SingletonBehaviour<T> : MonoBehaviour where T : UnityEngine.Component
{
	private static T _instance;
	public static T Instance
	{
		get
		{
			return _instance;
		}
	}

	private static List<Action> _whenReadyCallbacks = new List<Action>();
	protected static bool _ignoreDuplicationError = false;

	public static void WhenReady(Action whenReadyCallback)
	{
		if (Instance != null)
		{
			whenReadyCallback();
		}
		else
		{
			_whenReadyCallbacks.Add(whenReadyCallback);
		}
	}

	protected virtual void Awake()
	{
		if (_instance != null)
		{
			if (!_ignoreDuplicationError)
			{
			}
			Destroy(gameObject);
		}
		else
		{
			_instance = GetComponent<T>();

			foreach (var callback in _whenReadyCallbacks)
			{
				callback();
			}
		}

		_whenReadyCallbacks.Clear();
	}

	protected virtual void OnDestroy()
	{
		if (_instance == this)
		{
			_instance = null;
			_whenReadyCallbacks.Clear();
		}
	}
}
