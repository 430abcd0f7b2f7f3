/*
 * While time scale is below 0.01, steps this particle system and its children by unscaled time
 * without restarting, so it keeps animating when paused.
 */
using UnityEngine;

public class UnscaledTimeParticleSystem : MonoBehaviour
{
	ParticleSystem _particleSystem;

	void Start()
	{
		_particleSystem = GetComponent<ParticleSystem>();
	}
	
	void Update()
	{
		if (Time.timeScale < 0.01f && _particleSystem != null)
		{
			_particleSystem.Simulate(Time.unscaledDeltaTime, true, false);
		}
	}
}
