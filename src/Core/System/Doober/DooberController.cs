/*
 * Starts a doober effect by creating a container GameObject under this single instance, adding a
 * Doobers component, and passing all arguments to it. That component flies the particles and
 * destroys the container when finished.
 */
using System;
using FluffyUnderware.Curvy;
using UnityEngine;

public class DooberController : SingletonBehaviour<DooberController>
{
	public void SpawnDoobers(ParticleSystem particlePrefab, Vector2 from, Vector2 to, Vector2 initialDirection, Vector2 finalDirection, Action onComplete, float curvyness = 0.5f)
	{
		var containerGo = new GameObject("Doober <" + particlePrefab.name +">");
		// The zeroed local transform keeps the container in this controller's space. Doobers also
		// copies this object's layer onto the particles.
		containerGo.transform.SetParent(transform);
		containerGo.transform.localPosition = Vector3.zero;
		containerGo.transform.localRotation = Quaternion.identity;
		containerGo.transform.localScale = Vector3.one;
		
		var doobers = containerGo.AddComponent<Doobers>();
		doobers.Setup(particlePrefab, from, to, initialDirection, finalDirection, onComplete, curvyness);
	}
}
