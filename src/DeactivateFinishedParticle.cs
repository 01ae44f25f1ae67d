/*
 * Switches its GameObject off once its particle system has stopped playing, checked each frame.
 */
using UnityEngine;

public class DeactivateFinishedParticle : MonoBehaviour
{
	ParticleSystem thisParticleSystem;

	void Start()
	{
		thisParticleSystem = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (!thisParticleSystem.isPlaying)
		{
			gameObject.SetActive(false);
		}
	}
}
