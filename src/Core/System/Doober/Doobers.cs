/*
 * Flies a copy of a particle prefab along a two-point Bezier UI spline and calls a completion
 * action once when it arrives. Setup builds the spline and particles and must run before Update,
 * which reads both. Update advances the curve parameter, then stops emission at the end and
 * destroys the container after the last particles die.
 */
using System;
using FluffyUnderware.Curvy;
using UnityEngine;

public class Doobers : MonoBehaviour
{
	ParticleSystem _particles;
	CurvyUISpline _spline;
	float _tf;
	float _speed = 2.0f;
	Action _onComplete;
	
	public void Setup(ParticleSystem particlePrefab, Vector2 from, Vector2 to, Vector2 initialDirection, Vector2 finalDirection, Action onComplete, float curvyness = 0.5f)
	{
		_onComplete = onComplete;
		var container = Instantiate(particlePrefab.gameObject, transform);
		_particles = container.GetComponent<ParticleSystem>();
		_particles.gameObject.SetActive(true);
		_particles.Stop();
		// This gives the effect the spawning controller's layer.
		SetLayerRecursively(_particles.transform, transform.parent.gameObject.layer);

		var delta = to - from;
		
		_spline = CurvyUISpline.CreateUISpline();
		_spline.transform.SetParent(transform);
		_spline.UsePooling = false;
		_spline.Interpolation = CurvyInterpolation.Bezier;
		// Both points use the container's z so the curve stays in one plane.
		var segments = _spline.Add(new Vector3(from.x, from.y, transform.position.z), new Vector3(to.x, to.y, transform.position.z));
		_spline.SetDirtyAll(true, true);
		_spline.Refresh();
		
		SetupHandle(segments[0], initialDirection, delta, curvyness);
		SetupHandle(segments[1], finalDirection, delta, curvyness);
		
		// Refreshed again so length and interpolation reflect the manual handles.
		_spline.SetDirtyAll(true, true);
		_spline.Refresh();
	}

	void SetLayerRecursively(Transform transform, int layer)
	{
		transform.gameObject.layer = layer;
		foreach (Transform child in transform)
		{
			SetLayerRecursively(child, layer);
		}
	}

	/// <summary>
	/// The handle is the direction scaled by its projection onto from-to and by curvyness.
	/// Direction (0,1), offset (0,200) and curvyness 0.5 give (0,100). A perpendicular direction
	/// gives no bend.
	/// </summary>
	static void SetupHandle(CurvySplineSegment segment, Vector2 initialDirection, Vector2 offset, float curvyness)
	{
		segment.AutoHandles = false;
		var handle = initialDirection.ToVector3XY() * Vector3.Dot(initialDirection.ToVector3XY(), offset) * curvyness;
		segment.HandleIn = -handle;
		segment.HandleOut = handle;
	}

	public void Update()
	{
		// Nothing runs while the spline has no length.
		if (_spline.Length < 0.0001f)
		{
			return;
		}

		// The completion action fires once. Emission is then stopped each frame until no particles
		// remain.
		if (_tf > 0.99f)
		{
			if (_onComplete != null)
			{
				_onComplete();
				_onComplete = null;
			}
			_particles.Stop(true, ParticleSystemStopBehavior.StopEmitting);
			if (!_particles.IsAlive(true))
			{
				DooberComplete();
			}
			return;
		}

		if (!_particles.isPlaying)
		{
			_particles.Play(true);
		}
		
		// At speed 2 the trip takes about half a second of scaled time.
		_tf += Time.deltaTime * _speed;
		var position = _spline.Interpolate(_tf);
		_particles.transform.position = position;
	}

	void DooberComplete()
	{
		Destroy(gameObject);
	}
}
