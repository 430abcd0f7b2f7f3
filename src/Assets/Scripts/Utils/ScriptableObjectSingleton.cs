using UnityEngine;

namespace Utils
{
	/// <summary>
	/// Singletons scriptable objects, just make sure it's a ScriptableObject in Resources/Config
	/// </summary>
	/// <typeparam name="T">The scriptable object class</typeparam>
	public class ScriptableObjectSingleton<T> : ScriptableObject where T : ScriptableObjectSingleton<T>
	{
		private static T _instance;
		public static T Instance
		{
			get
			{
				if (_instance == null)
				{
					_instance = Resources.Load<T>("Config/" + typeof(T).Name);
				}
				
				return _instance;
			}
		}
	}
}
